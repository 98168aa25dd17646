using UnityEngine.UI;
using UnityEngine;

public class Timer : MonoBehaviour
{
    public float time;
    private Text text;

    // Start is called before the first frame update
    void Start()
    {
        text = GetComponent<Text>();
    }

    // Update is called once per frame
    void Update()
    {
        //display the time with minutes, seconds, and sixtieths of a second
        time = LevelInfo.Instance.time;
        int minutes = (int)(time / 60);
        int seconds = (int)(time - minutes * 60);
        // Example: 125.5s gives 2 minutes, 5 seconds and 0.5 * 60 = 30, shown as 02:05:30.
        int sixtieths = (int)((time - minutes * 60 - seconds) * 60);
        text.text = minutes.ToString("00") + ":" + seconds.ToString("00") + ":" + sixtieths.ToString("00");
    }
}
