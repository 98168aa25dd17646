/*
 * Shows a status tip in a UI Text, fading it in over 0.3 seconds, holding it for dur seconds,
 * fading it out over one second, then deactivating the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TipText : MonoBehaviour
{

    Text text;
    void Start()
    {
        text = GetComponent<Text>();
    }


    public void updateText(string tip) {
        // Fetched again because this can be called before Start has run.
        text = GetComponent<Text>();
        text.text = tip;
        text.color = new Color(250,250,250,1);
        // Stops an earlier fade so it cannot hide the new tip early.
        StopAllCoroutines();
        StartCoroutine(fade(3));
    }



    IEnumerator fade(int dur){
        Color c = text.color;
        for (float i = 0; i < 0.3f; i += Time.deltaTime)
        {
            c.a = Mathf.Lerp(0, 1, i/0.3f);
            text.color = c;
            yield return null;
        }
        c.a = 1;
        text.color = c;
        yield return new WaitForSeconds(dur);
        for (float i = 0; i < 1; i += Time.deltaTime)
        {
            // Here i runs from 0 to 1, so it serves directly as the fade fraction.
            c.a = Mathf.Lerp(1,0, i);
            text.color = c;
            yield return null;
        }
        gameObject.SetActive(false);
    }
}
