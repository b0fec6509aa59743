/*
 * Holds the loading panel and publishes its instance through Instance.
 */
using UnityEngine;

public class LoadingHandler : MonoBehaviour
{
    public static LoadingHandler Instance;
    public CanvasGroup m_loadingPanel;

    private void Awake()
    {
        Instance = this;
    }
}
