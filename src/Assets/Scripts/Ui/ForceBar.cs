using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ForceBar : MonoBehaviour
{
    Slider slider;
    Image fill;
    Color fillColor;

    // Start is called before the first frame update
    void Start()
    {
        slider = GetComponent<Slider>();
        fill = transform.Find("Fill").GetComponent<Image>();
        fillColor = fill.color;
    }

    // Update is called once per frame
    void Update()
    {
        slider.maxValue = PlayerStats.Instance.PlayerForce;
        slider.value = LevelInfo.Instance.getForceBar();
    }

    // not enough force: the bar flashes red for a moment
    public void flashRed()
    {
        StopAllCoroutines();
        StartCoroutine(flash());
    }

    IEnumerator flash()
    {
        fill.color = Color.red;
        yield return new WaitForSecondsRealtime(.2f);
        fill.color = fillColor;
    }
}
