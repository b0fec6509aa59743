// The start: plays Unity's part for IPUG. Builds the scene, runs frames and takes typed commands from standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public static class Host
{
    /// <summary>
    /// The one IPUG component that Build creates, and the target of every "call", "touch",
    /// "release", "fling" and "show" command.
    /// </summary>
    public static IPUG ipug;
    /// <summary>
    /// Stands in for any CanvasGroup parameter when a "call" command invokes an IPUG method.
    /// </summary>
    public static CanvasGroup permission;
    /// <summary>
    /// Maps names to the objects Make created, so Build can hide objects by name and Show can list
    /// the active ones; Build clears it first.
    /// </summary>
    static Dictionary<string, GameObject> scene = new Dictionary<string, GameObject>();
    /// <summary>
    /// The list item picked by the last "press"; "fling" begins its drag, so a "fling" before any
    /// "press" throws NullReferenceException, which Main logs.
    /// </summary>
    static IPUGSelection pressed;

    /// <summary>
    /// Runs one command per input line until end of input; an exception from a command is logged by
    /// its base exception and the loop goes on with the next line.
    /// </summary>
    public static void Main(string[] args)
    {
        Build(args);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            try { Command(line); }
            catch (Exception e) { Debug.LogException(e.GetBaseException()); }
        }
    }

    /// <summary>
    /// Arguments take the form "back=path" or "front=path"; with no arguments both cameras get a
    /// blank 640x480 picture.
    /// </summary>
    public static void Build(params string[] args)
    {
        Screen.width = 720;
        Screen.height = 1280;
        scene.Clear();
        var devices = new List<WebCamDevice>();
        foreach (var side in new[] { "back", "front" })
        {
            string arg = args.FirstOrDefault(a => a.StartsWith(side + "="));
            // Once any argument is given, only the sides named get a device, e.g. ["front=a.png"]
            // yields a front camera alone.
            if (args.Length > 0 && arg == null) continue;
            var picture = new Texture2D(640, 480, TextureFormat.RGB24, false);
            // The Substring strips "back=" or "front="; LoadImage then resizes the texture to the
            // file's size.
            if (arg != null) picture.LoadImage(File.ReadAllBytes(arg.Substring(side.Length + 1)));
            devices.Add(new WebCamDevice { name = side, isFrontFacing = side == "front", picture = picture });
        }
        WebCamTexture.devices = devices.ToArray();
        // Made before IPUG: AddComponent runs Awake at once, so the Instance fields of these
        // components are set before IPUG's own Awake runs.
        var loading = new GameObject("LoadingHandler").AddComponent<LoadingHandler>();
        loading.m_loadingPanel = Make("loadingPanel").AddComponent<CanvasGroup>();
        new GameObject("CanvasFade").AddComponent<CanvasFade>();
        permission = Make("permission").AddComponent<CanvasGroup>();
        ipug = new GameObject("IPUG").AddComponent<IPUG>();
        // Fills every public instance field of IPUG by its type and registers the new object in
        // scene under the field's name; any array field gets a GameObject[] of three pugs.
        foreach (var f in typeof(IPUG).GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            Type t = f.FieldType;
            // Pug reads ipug.pugContainer, so that field must already be set by the time the array
            // field is reached.
            if (t == typeof(Sprite)) f.SetValue(ipug, new Sprite());
            else if (t.IsArray) f.SetValue(ipug, Enumerable.Range(0, 3).Select(Pug).ToArray());
            else if (t == typeof(GameObject)) f.SetValue(ipug, Make(f.Name));
            else if (t == typeof(Transform)) f.SetValue(ipug, Make(f.Name).transform);
            else f.SetValue(ipug, Make(f.Name).AddComponent(t));
        }
        // SetParent keeps world positions; the parenting makes hiding a panel also hide what it
        // holds, since activeInHierarchy checks parents.
        ipug._verticalselectionTransform.SetParent(ipug.verticalPanel.transform);
        ipug._horizontalselectionTransform.SetParent(ipug.horizontalPanel.transform);
        ipug.verticalcapturedImage.transform.SetParent(ipug._verticalFinishedRecordPanel.transform);
        ipug.horizontalcapturedImage.transform.SetParent(ipug._horizontalFinishedRecordPanel.transform);
        // Show prints an alpha for every object that has a CanvasGroup.
        foreach (var panel in new[] { ipug.verticalPanel, ipug.horizontalPanel, ipug._verticalFinishedRecordPanel, ipug._horizontalFinishedRecordPanel })
            panel.AddComponent<CanvasGroup>();
        ipug.hintPlane.gameObject.AddComponent<Renderer>().enabled = false;
        ipug.ARCamera.gameObject.AddComponent<Rigidbody>();
        // The stub Physics.Raycast hits only active objects with a Collider, so this gives touches
        // a plane to land on.
        ipug.placingPlane.gameObject.AddComponent<Collider>();
        ipug.tutorialPanel.alpha = 0;
        // The vertical list runs along x, with items 600 apart starting at the centre of a
        // 720-wide screen: x = 360, 960 and 1560.
        List(ipug._verticalselectionRect, ipug._verticalselectionTransform, new Vector3(360, 100, 0), new Vector3(600, 0, 0));
        // The horizontal list runs along y in the same way, starting at 360, the centre of a
        // 720-high landscape screen.
        List(ipug._horizontalselectionRect, ipug._horizontalselectionTransform, new Vector3(100, 360, 0), new Vector3(0, 600, 0));
        // Each name must already be a key in scene, or the indexer throws KeyNotFoundException.
        foreach (var name in new[] { "loadingPanel", "flashScreen", "startScreen", "horizontalPanel", "_horizontalFinishedRecordPanel", "_verticalFinishedRecordPanel",
            "recordIndicator", "stopRecordButton", "_horizontalCaptureTutorial", "_verticalCaptureTutorial", "_horizontalCaptureHint", "_verticalCaptureHint",
            "_horizontalRecordHint", "_verticalRecordHint" })
            scene[name].SetActive(false);
    }

    /// <summary>
    /// Registers the object under its name, replacing any earlier entry of the same name.
    /// </summary>
    static GameObject Make(string name) => scene[name] = new GameObject(name);

    /// <summary>
    /// Makes pug0 to pug2 inactive under pugContainer.
    /// </summary>
    static GameObject Pug(int i)
    {
        var pug = new GameObject("pug" + i);
        pug.transform.SetParent(ipug.pugContainer.transform);
        pug.SetActive(false);
        return pug;
    }

    /// <summary>
    /// Gives each of three items pugId i and local position spacing × i, with snapRange 300, so
    /// Deselecting snaps only within 300 units of the screen centre.
    /// </summary>
    static void List(ScrollRect rect, Transform content, Vector3 position, Vector3 spacing)
    {
        // The cast holds because every stub GameObject's transform is a RectTransform.
        rect.content = (RectTransform)content;
        content.position = position;
        for (int i = 0; i < 3; i++)
        {
            var item = new GameObject("item" + i).AddComponent<IPUGSelection>();
            item.transform.SetParent(content);
            item.transform.localPosition = spacing * i;
            item.pugId = i;
            item.preview = item.gameObject.AddComponent<Image>();
            item.normal = new Sprite();
            item.pressed = new Sprite();
            item.snapRange = 300;
        }
    }

    /// <summary>
    /// A malformed number throws FormatException, and a missing argument throws
    /// IndexOutOfRangeException; Main catches both.
    /// </summary>
    static float F(string s) => float.Parse(s);

    /// <summary>
    /// Every command except "wait" and a blank line ends with one Engine.Step, including a first
    /// word no case matches.
    /// </summary>
    public static void Command(string line)
    {
        var a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0) return;
        switch (a[0])
        {
            case "wait":
                // Runs round(seconds × 30) frames, e.g. "wait 0.5" gives 15, and returns without
                // the extra step.
                Engine.Run(F(a[1]));
                return;
            case "call":
                var method = typeof(IPUG).GetMethod(a[1]);
                // Arguments are built by parameter type: CanvasGroup gets permission, bool parses
                // a[2], and any other type gets a[2] parsed as a float. A missing method name
                // throws NullReferenceException.
                var p = method.GetParameters().Select(q => q.ParameterType == typeof(CanvasGroup) ? permission : q.ParameterType == typeof(bool) ? bool.Parse(a[2]) : (object)F(a[2]));
                method.Invoke(ipug, p.ToArray());
                break;
            case "touch":
                // Only the first touch after none turns placing on; later "touch" commands just
                // move the touch points.
                bool first = Input.touchCount == 0;
                Input.touches.Clear();
                for (int i = 1; i + 1 < a.Length; i += 2) Input.touches.Add(new Touch { position = new Vector2(F(a[i]), F(a[i + 1])) });
                if (first)
                {
                    ipug.PlacingToggle(true);
                    ipug.ShowPlacingPlane(true);
                }
                break;
            case "release":
                ipug.PlacingToggle(false);
                ipug.ShowPlacingPlane(false);
                // Emptying the touches makes the next Step report a mouse release.
                Input.touches.Clear();
                break;
            case "press":
                // FindObjectsOfType sees only active objects, so this picks the item with that id
                // in the list whose panel is shown; First throws if there is none.
                pressed = UnityEngine.Object.FindObjectsOfType<IPUGSelection>().First(s => s.pugId == int.Parse(a[1]));
                // The touch is added without clearing earlier ones, at the item's world position.
                Input.touches.Add(new Touch { position = new Vector2(pressed.transform.position.x, pressed.transform.position.y) });
                pressed.OnPointerDown(new PointerEventData());
                break;
            case "fling":
                pressed.OnBeginDrag(new PointerEventData());
                bool horizontal = ipug.horizontalPanel.activeSelf;
                (horizontal ? ipug._horizontalselectionRect : ipug._verticalselectionRect).velocity = horizontal ? new Vector2(0, F(a[1])) : new Vector2(F(a[1]), 0);
                break;
            case "orient":
                Input.deviceOrientation = Enum.Parse<DeviceOrientation>(a[1]);
                // FaceDown changes the orientation but keeps the screen size; names starting with
                // Landscape give 1280×720, all others 720×1280.
                if (a[1] != "FaceDown")
                {
                    bool landscape = a[1].StartsWith("Landscape");
                    Screen.width = landscape ? 1280 : 720;
                    Screen.height = landscape ? 720 : 1280;
                }
                break;
            case "gyro":
                Input.gyro.attitude = new Quaternion(F(a[1]), F(a[2]), F(a[3]), F(a[4]));
                break;
            case "show":
                Show();
                break;
        }
        Engine.Step();
    }

    /// <summary>
    /// Prints the active named objects with their alpha, then the active pugs' placement, the list
    /// items' positions, the capture state, and the camera in use.
    /// </summary>
    static void Show()
    {
        Console.WriteLine("Showing: " + string.Join(", ", scene.Values.Where(g => g.activeInHierarchy)
            .Select(g => g.name + (g.GetComponent<CanvasGroup>() is CanvasGroup c ? " (alpha " + c.alpha + ")" : ""))));
        foreach (var pug in ipug.pugs.Where(g => g.activeInHierarchy))
            Console.WriteLine(pug.name + ": position " + pug.transform.position + ", scale " + pug.transform.localScale.x + ", yaw " + pug.transform.rotation.eulerAngles.y);
        Console.WriteLine("List: " + string.Join(", ", UnityEngine.Object.FindObjectsOfType<IPUGSelection>().Select(i => i.gameObject.name + " " + i.transform.position)));
        var thumbnail = ipug.LastCapturedTexture;
        Console.WriteLine("Capture mode: " + ipug.CaptureMode + "; record length: " + ipug._verticalrecordLengthText.text + " | " + ipug._horizontalrecordLengthText.text
            + "; indicator: " + ipug.recordIndicatorText.text);
        Console.WriteLine("Thumbnail: " + (thumbnail == null ? "none" : thumbnail.width + "x" + thumbnail.height) + "; CapturedByte: " + (ipug.CapturedByte?.Length ?? 0)
            + " bytes; LastSavePath: " + ipug.LastSavePath);
        // Prints an empty name when the background's texture is not a WebCamTexture.
        Console.WriteLine("Camera: " + (ipug.background.texture as WebCamTexture)?.deviceName);
    }
}
