// Replacement for the NativeGallery plug-in: the gallery is the device folder's Gallery/album/ folders.
using System.IO;
using UnityEngine;

public static class NativeGallery
{
    public static string GetSavePath(string album, string fileName) => Path.Combine(Application.persistentDataPath, "Gallery", album, fileName);

    public static void SaveToGallery(Texture2D image, string album, string fileName)
    {
        string path = GetSavePath(album, fileName);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, Path.GetExtension(fileName).ToLower() == ".png" ? image.EncodeToPNG() : image.EncodeToJPG());
    }

    public static void DeleteFromGallery(string path, bool isImage) { File.Delete(path); }
}
