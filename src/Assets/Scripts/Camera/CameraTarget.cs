/*
 * Each frame, moves this object to the midpoint between the player and the mouse's world position,
 * clamped to within threshold of the player on x and y. While setMovement(false) is in effect, it
 * sits exactly on the player instead.
 */
using UnityEngine;

public class CameraTarget : MonoBehaviour
{
    public Camera cam;

    public Transform player;

    public float threshold;

    bool canMove = true;

    // Start is called before the first frame update
    void Start()
    {
        // The player is looked up by object name once, so the object must exist when Start runs.
        player = GameObject.Find("hero1").transform;
    }

    // Update is called once per frame
    void Update()
    {
        if (canMove == false) {
            transform.position = player.position;
            return;
        }
        Vector3 mousePos = cam.ScreenToWorldPoint(Input.mousePosition);
        Vector3 aimPos = (player.position + mousePos) / 2;
        // Example: player at x=0, mouse at x=10 and threshold 3 give a midpoint of 5, which is
        // clamped to 3.
        aimPos.x = Mathf.Clamp(aimPos.x, player.position.x - threshold, player.position.x + threshold);
        aimPos.y = Mathf.Clamp(aimPos.y, player.position.y - threshold, player.position.y + threshold);

        transform.position = aimPos;
    }

    public void setThreshold(float newThreshold)
    {
        threshold = newThreshold;
    }

    public void setMovement(bool move)
    {
        canMove = move;
    }
}
