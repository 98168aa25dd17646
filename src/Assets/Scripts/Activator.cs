/*
 * Manages the trigger area of a room or corridor, found through the parent's tag. When the player
 * enters, it wakes the parent; when the player leaves, it sends the parent to INACTIVE, and
 * projectiles leaving the area are switched off. changeState runs a coroutine that fades this
 * object's sprite overlay toward a target alpha. As it does, the parent's "Minimap" tilemap gets
 * the opposite alpha, so the map shows as the overlay clears.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class Activator : MonoBehaviour
{
    private GameObject[] doors;
    private RoomManager roomManager;
    private Corridor corridor;
    private Tilemap minimap;

    /// <summary>
    /// Holds the parent's tag. "Corridor" routes calls to the Corridor component, and any other tag
    /// routes them to RoomManager.
    /// </summary>
    private string type;

    private void Awake()
    {
        type = transform.parent.tag;
        if (type == "Corridor")
        {
            corridor = transform.parent.GetComponent<Corridor>();
        }
        else
        {
            roomManager = transform.parent.GetComponent<RoomManager>();
        }
        minimap = transform.parent.Find("Minimap").GetComponent<Tilemap>();
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.tag == "Player")
        {
            if (type == "Corridor")
            {
                corridor.changeState("IDLE");
            }
            else
            {
                // Only an INACTIVE room is woken here, so re-entering a room in another state
                // leaves that state unchanged.
                if (roomManager.getState() == "INACTIVE")
                {
                    roomManager.changeState("IDLE");
                }
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.gameObject.tag == "Player")
        {
            //fade out map
            if (type == "Corridor")
            {
                corridor.changeState("INACTIVE");
            }
            else
            {
                roomManager.changeState("INACTIVE");
            }
        }
        else if (collision.gameObject.tag == "Projectile")
        {
            collision.gameObject.SetActive(false);
        }
    }

    public void changeState(string newState)
    {
        // Cancels any fade still running so two coroutines never write the overlay and minimap
        // colors at once.
        StopAllCoroutines();
        if (newState == "ACTIVE" || newState == "IDLE")
        {
            StartCoroutine(fade(0, 2f));
        }
        else if (newState == "NEVER")
        {
            // NEVER makes the overlay fully opaque and the minimap fully transparent.
            StartCoroutine(fade(1f, 5f));
        }
        else if (newState == "INACTIVE")
        {
            StartCoroutine(fade(0.3f, 0.5f));
        }
    }

    /// <summary>
    /// Returns the top-left and bottom-right corners of the scaled area, each pushed one unit
    /// outward. For example, position (10,5) and scale (4,2) give (7,7) and (13,3).
    /// </summary>
    public Vector2[] getArea()
    {
        //get corners at max range
        Vector2 topLeft = new Vector2((transform.position.x - transform.localScale.x / 2) - 1, (transform.position.y + transform.localScale.y / 2) + 1);
        Vector2 bottomRight = new Vector2((transform.position.x + transform.localScale.x / 2) + 1, (transform.position.y - transform.localScale.y / 2) - 1);
        Vector2[] corners = { topLeft, bottomRight };
        return corners;
    }

    IEnumerator fade(float alpha, float fadeSpeed)
    {
        SpriteRenderer filter = GetComponent<SpriteRenderer>();
        Color newColor = filter.color;
        Color minimapColor = minimap.color;
        // Steps the alpha each frame by fadeSpeed times deltaTime until it is within 0.1 of the
        // target, then snaps to the target. For example, INACTIVE from 0 at speed 0.5 stops near
        // 0.2, then jumps to 0.3, which leaves the minimap at 0.7.
        while (Mathf.Abs(newColor.a - alpha) > 0.1f)
        {
            if (newColor.a >= alpha)
            {
                newColor.a -= fadeSpeed * Time.deltaTime;
                filter.color = newColor;
                minimapColor.a = (1 - newColor.a);
                minimap.color = minimapColor;
            }
            else
            {
                newColor.a += fadeSpeed * Time.deltaTime;
                filter.color = newColor;
                minimapColor.a = (1 - newColor.a);
                minimap.color = minimapColor;
            }
            yield return null;
        }
        newColor.a = alpha;
        minimapColor.a = 1 - alpha;
        filter.color = newColor;
        minimap.color = minimapColor;
    }
}
