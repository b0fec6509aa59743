// Stand-in for Unity's device side: input, screen, camera, raycasts, webcam, handheld, log and storage.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum DeviceOrientation { Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceDown }
    public enum ScreenOrientation { Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

    public struct Touch
    {
        public Vector2 position;
    }

    public class Gyroscope
    {
        public bool enabled;
        public Quaternion attitude = Quaternion.identity;
    }

    public static class Input
    {
        public static List<Touch> touches = new List<Touch>();
        public static DeviceOrientation deviceOrientation;
        public static Gyroscope gyro = new Gyroscope();
        internal static bool mouseDown, mouseUp;
        public static int touchCount => touches.Count;
        public static Touch GetTouch(int index) => touches[index];
        /// <summary>
        /// The button number is ignored here, and the press comes from touch count changes; Unity
        /// tracks each button.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => mouseDown;
        public static bool GetMouseButtonUp(int button) => mouseUp;
    }

    public static class Screen
    {
        public static int width, height;
        public static ScreenOrientation orientation;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Always true here; Unity reports the actual device.
        /// </summary>
        public static bool supportsGyroscope => true;
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction * (1 / direction.magnitude); }
    }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    public class Camera : Component
    {
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float t = (float)Math.Tan(Math.PI / 6);
            var d = new Vector3((pos.x / Screen.width * 2 - 1) * t * Screen.width / Screen.height, (pos.y / Screen.height * 2 - 1) * t, 1);
            return new Ray(transform.position, transform.rotation * d);
        }
    }

    public static class Physics
    {
        /// <summary>
        /// Treats each active collider as a horizontal plane at its y height; Unity tests the
        /// collider's real shape.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            bool hit = false;
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                float d = (c.transform.position.y - ray.origin.y) / ray.direction.y;
                if (d >= 0 && d <= maxDistance)
                {
                    maxDistance = d;
                    hit = true;
                    hitInfo.point = ray.origin + ray.direction * d;
                }
            }
            return hit;
        }
    }

    public struct WebCamDevice
    {
        public string name;
        public bool isFrontFacing;
        public Texture2D picture;
    }

    public class WebCamTexture : Texture
    {
        public static WebCamDevice[] devices = new WebCamDevice[0];
        public string deviceName;
        public int videoRotationAngle => 0;
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight) { this.deviceName = deviceName; }
        /// <summary>
        /// Play and Stop do nothing here; the image is always the device's fixed picture.
        /// </summary>
        public void Play() { }
        public void Stop() { }
        internal override Texture2D image => Array.Find(devices, d => d.name == deviceName).picture;
    }

    public static class Handheld
    {
        public static void Vibrate() { Debug.Log("Vibrate"); }
        public static void PlayFullScreenMovie(string path) { Debug.Log("Playing movie " + path); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine(message); }
        public static void LogException(Exception exception) { Console.WriteLine(exception.GetType().Name + ": " + exception.Message + " " + exception.StackTrace?.Split('\n')[0].Trim()); }
    }

    public static class Application
    {
        /// <summary>
        /// Comes from DEVICE_DIR or "device" here, not Unity's per-platform folder.
        /// </summary>
        public static string persistentDataPath => Environment.GetEnvironmentVariable("DEVICE_DIR") ?? "device";
    }

    public static class PlayerPrefs
    {
        static string file => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        static Dictionary<string, int> Read()
        {
            return File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1])) : new Dictionary<string, int>();
        }

        public static int GetInt(string key) => Read().TryGetValue(key, out int value) ? value : 0;

        public static void SetInt(string key, int value)
        {
            var prefs = Read();
            prefs[key] = value;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(file, prefs.Select(p => p.Key + "=" + p.Value));
        }
    }
}
