/*
 * Blocks or opens a doorway by turning its BoxCollider2D on for "ACTIVE" and off for "IDLE",
 * playing the close or open sound at the door. Any other state changes nothing.
 */
using UnityEngine;

public class Door : MonoBehaviour
{
    private BoxCollider2D doorCollider;

    private void Awake()
    {
        //a door is open while its collider is off
        doorCollider = GetComponent<BoxCollider2D>();
    }

    public void changeState(string newState)
    {
        if (newState == "ACTIVE")
        {
            doorCollider.enabled = true;
            SoundManager.Instance.playSound(SoundManager.Sound.doorClose, transform.position);
        }
        else if (newState == "IDLE")
        {
            doorCollider.enabled = false;
            SoundManager.Instance.playSound(SoundManager.Sound.doorOpen, transform.position);
        }
    }
}
