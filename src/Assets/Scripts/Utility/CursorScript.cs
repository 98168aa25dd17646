/*
 * Keeps a single instance that survives scene loads and destroys any later duplicates. It hides
 * the system cursor every frame. OnGUI draws the current texture as a 64 by 64 square on the
 * mouse, and changeCursor swaps which texture is drawn.
 */
using UnityEngine;

public class CursorScript : MonoBehaviour
{
    public static CursorScript Instance;

    [SerializeField] private Texture2D cursorTexture;

    float cursorX = 64;
    float cursorY = 64;


    void Awake()
    {
        if (Instance == null) {
            Instance = this;
            DontDestroyOnLoad(this);
        } else if (Instance != this) {
            Destroy(gameObject);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
    }

    void Update()
    {
        Cursor.visible = false;
    }

    public void changeCursor(Texture2D newCursor)
    {
        cursorTexture = newCursor;
    }

    void OnGUI()
    {
        // Subtracting half the size centres the square on the mouse position given in GUI
        // coordinates.
        GUI.DrawTexture(new Rect(Event.current.mousePosition.x - cursorX/2, Event.current.mousePosition.y - cursorY/2, cursorX, cursorY), cursorTexture);
    }
}
