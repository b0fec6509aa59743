// Replacement for the EveryplayLocalSave plug-in: copies the newest Everyplay recording to a path.
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;

public static class EveryplayLocalSave
{
    public static string SavedPath;

    public static IEnumerator SaveToAsync(string path)
    {
        var folder = new DirectoryInfo(Path.Combine(Application.persistentDataPath, "Everyplay"));
        var newest = folder.Exists ? folder.GetFiles().OrderBy(f => f.Name).LastOrDefault() : null;
        SavedPath = null;
        if (newest != null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            newest.CopyTo(path, true);
            SavedPath = path;
        }
        yield break;
    }
}
