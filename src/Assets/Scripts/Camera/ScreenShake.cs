/*
 * Moves its object's local position randomly around a rest point for a set time, then puts it
 * back. Timing uses unscaled time, so a shake runs on while the game is paused or slowed. The
 * offset is intensity / 20 per axis: an intensity of 2 moves it up to 0.1 either way.
 */
using System.Collections;
using UnityEngine;

public class ScreenShake : MonoBehaviour
{
    public static ScreenShake Instance;

    Vector3 origPos;
    bool shaking;

    void Awake()
    {
        Instance = this;
    }

    public void shake(float intensity, float duration)
    {
        // The rest point is taken only when no shake is running, because mid-shake the current
        // position is already offset.
        if (!shaking)
        {
            origPos = transform.localPosition;
        }
        StopAllCoroutines();
        StartCoroutine(shakeFor(intensity, duration));
    }

    IEnumerator shakeFor(float intensity, float duration)
    {
        shaking = true;
        float endTime = Time.unscaledTime + duration;
        while (Time.unscaledTime < endTime)
        {
            transform.localPosition = origPos + new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0) * intensity / 20;
            yield return null;
        }
        transform.localPosition = origPos;
        shaking = false;
    }
}
