/*
 * Fades a CanvasGroup's alpha toward 1 or 0 over fadeTime seconds in a coroutine; Awake publishes
 * the instance through the static Instance.
 */
using UnityEngine;
using System.Collections;

public class CanvasFade : MonoBehaviour
{
    public static CanvasFade Instance;
    [SerializeField]
    float fadeTime = 0.3f;

    private void Awake()
    {
        Instance = this;
    }

    public void CanvasFadeIn(CanvasGroup group)
    {
        StartCoroutine(Fade(group, 1f));
    }
    public void CanvasFadeOut(CanvasGroup group)
    {
        StartCoroutine(Fade(group, 0f));
    }

    IEnumerator Fade(CanvasGroup group, float target)
    {
        float from = group.alpha;
        float t = 0f;
        group.interactable = target > 0f;
        while (t < fadeTime)
        {
            t += Time.deltaTime;
            // Lerp clamps t/fadeTime, so the last frame sets alpha exactly to the target.
            group.alpha = Mathf.Lerp(from, target, t / fadeTime);
            yield return null;
        }
    }
}
