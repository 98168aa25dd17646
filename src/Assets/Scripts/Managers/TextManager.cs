using UnityEngine.UI;
using UnityEngine;

public class TextManager : MonoBehaviour
{
    public static TextManager Instance;
    public GameObject textBox; // text box game object
    private Text text;
    private string[] sentences;
    int currIndex;
    int letterIndex;
    public bool texting;
    float nextLetterTime;
    [SerializeField]
    public float newTextTime;
    [SerializeField]
    public float letterSpeed;
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }
    // Start is called before the first frame update
    void Start()
    {
        text = textBox.transform.Find("Text").GetComponent<Text>();
    }
    
    public void setSentences(string[] s)
    {
        sentences = s;
    }
    public void startText()
    {
        letterIndex = 0;
        currIndex = 0;
        text.text = "";
        texting = true;
        textBox.SetActive(true);
    }
    // Update is called once per frame
    void Update()
    {
        if (LevelInfo.Instance.getPaused())
        {
            textBox.SetActive(false);
            return;
        }
        textBox.SetActive(true);
        if (!texting)
        {
            textBox.SetActive(false);
            return;
        }
        //update the text - each new letter appears after
        if (Time.time > nextLetterTime && texting)
        {
            //if the sentence is over, then proceed to "click to continue", where there's a pause before new text is shown
            if (letterIndex == sentences[currIndex].Length)
            {
                letterIndex = -1;
                nextLetterTime = Time.time + newTextTime;
            }
            //new letter
            else if (letterIndex != -1)
            {
                nextLetterTime = Time.time + 1 / letterSpeed;
                text.text += sentences[currIndex][letterIndex];
                letterIndex += 1;
            }
            //if the aray of sentences is over, then stop texting
            if (currIndex == sentences.Length)
            {
                texting = false;
            }
        }
        //move to the next sentence
        if (Input.GetButtonDown("Fire1"))
        {
            //if there's a pause, skip to new text
            if (letterIndex == -1)
            {
                currIndex += 1;
                letterIndex = 0;
                text.text = "";
                nextLetterTime = 0;
            }
            //otherwise whole sentence is shown at once
            else
            {
                text.text = sentences[currIndex];
                letterIndex = sentences[currIndex].Length;
            }
            //if at the end of the array, then stop texting
            if (currIndex == sentences.Length)
            {
                texting = false;
            }
        }
    }
}
