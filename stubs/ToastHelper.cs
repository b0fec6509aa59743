// Replacement for the ToastPlugin plug-in: a toast is a printed line.
namespace ToastPlugin
{
    public static class ToastHelper
    {
        public static void ShowToast(string text, bool isLong) { UnityEngine.Debug.Log("Toast: " + text); }
    }
}
