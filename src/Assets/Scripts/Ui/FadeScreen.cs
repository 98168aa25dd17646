using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class FadeScreen : MonoBehaviour
{
    // fades the screen to alpha at speed (alpha per second), then takes the level step named by type
    public void fadeScreen(float alpha, float speed, string type)
    {
        StopAllCoroutines();
        StartCoroutine(fade(alpha, speed, type));
    }

    IEnumerator fade(float alpha, float speed, string type)
    {
        // the game is paused while the screen fades, so the fade runs in unscaled time
        Image image = GetComponent<Image>();
        Color color = image.color;
        do
        {
            yield return null;
            color.a = Mathf.MoveTowards(color.a, alpha, speed * Time.unscaledDeltaTime);
            image.color = color;
        } while (color.a != alpha);

        switch (type)
        {
            case "LOAD":
                LevelInfo.Instance.actuallyLoadFloor();
                break;
            case "NEXT":
                LevelInfo.Instance.actuallyNextFloor();
                break;
            case "MINIBOSS":
                LevelInfo.Instance.actuallyLoadMiniboss();
                break;
            case "FINALBOSS":
                LevelInfo.Instance.actuallyLoadFinalboss();
                break;
            case "DEATH":
                LevelInfo.Instance.actuallyDie();
                break;
        }
    }
}
