// Stand-in for the Everyplay screen-recording SDK: a recording is a small file in the device folder's Everyplay/ that says how many frames and seconds it spans.
using System;
using System.IO;
using UnityEngine;

public static class Everyplay
{
    public static event Action RecordingStopped;
    static int startFrame;

    /// <summary>
    /// Always true in this stub; the Everyplay SDK reports whether the device can actually record.
    /// </summary>
    public static bool IsSupported() => true;

    public static void StartRecording() { startFrame = Time.frameCount; }

    public static void StopRecording()
    {
        string folder = Path.Combine(Application.persistentDataPath, "Everyplay");
        Directory.CreateDirectory(folder);
        int frames = Time.frameCount - startFrame;
        File.WriteAllText(Path.Combine(folder, "recording_" + DateTime.Now.Ticks + ".mp4"), frames + " frames, " + frames * Time.deltaTime + " seconds");
        RecordingStopped?.Invoke();
    }
}
