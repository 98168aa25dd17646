/*
 * Each frame rewrites its Text with the current floor and the player's essence.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatusBar : MonoBehaviour
{
    Text text;
    void Start()
    {
        text = GetComponent<Text>();
    }
    void Update()
    {
        text.text = "Floor: " + LevelInfo.Instance.getFloor() + "\n\nEssence: " + PlayerStats.Instance.PlayerEssence;
    }
}
