/*
 * Drives the app through a host that takes text commands (waits, method calls, presses, touches,
 * flings, orientation and gyro changes) and checks the scene, the saved files and the console
 * after each step. Every test gets a new temporary device folder, announced through DEVICE_DIR,
 * plus a reset engine, a cleared IPUG singleton and a console redirected into a StringWriter.
 * Parallel runs are switched off because Engine, IPUG.Instance, the environment variable and
 * Console are process-wide state that the tests share. Start builds the host with picture files
 * for the cameras and then waits past the launch screens.
 */
using System;
using System.IO;
using System.Linq;
using StbImageSharp;
using StbImageWriteSharp;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class AppTests
{
    /// <summary>
    /// Receives everything written to Console; the assertions on "Toast: ..." lines and the
    /// missing-camera message rely on logged text landing here.
    /// </summary>
    StringWriter output = new StringWriter();
    /// <summary>
    /// xUnit makes a new instance per test, so each test writes into its own empty folder.
    /// </summary>
    string device = Directory.CreateTempSubdirectory().FullName;
    /// <summary>
    /// Reads Host.ipug on every use, so after a second build it returns the new instance, not the
    /// old one.
    /// </summary>
    IPUG ipug => Host.ipug;

    /// <summary>
    /// The engine reset and the cleared singleton must come before any build, or a scene left over
    /// from the previous test would leak into this one.
    /// </summary>
    public AppTests()
    {
        Engine.Reset();
        IPUG.Instance = null;
        Environment.SetEnvironmentVariable("DEVICE_DIR", device);
        Console.SetOut(output);
    }

    /// <summary>
    /// Each argument such as "back=path" names a picture for that camera. The 8-second wait goes
    /// past the launch sequence, which the launch test shows ending between 2.5 and 7.1 seconds.
    /// </summary>
    void Start(params string[] args)
    {
        Host.Build(args);
        Run("wait 8", "call IPUGInit");
    }

    void Run(params string[] commands)
    {
        foreach (var c in commands) Host.Command(c);
    }

    /// <summary>
    /// Writes a 4×3 RGB PNG in which every pixel is (200, 100, 50): 12 pixels × 3 bytes = 36 bytes.
    /// Both calls in a test write the same back.png.
    /// </summary>
    string Picture()
    {
        string path = Path.Combine(device, "back.png");
        var data = Enumerable.Repeat(new byte[] { 200, 100, 50 }, 12).SelectMany(p => p).ToArray();
        using (var s = File.Create(path)) new ImageWriter().WritePng(data, 4, 3, StbImageWriteSharp.ColorComponents.RedGreenBlue, s);
        return path;
    }

    /// <summary>
    /// The device name comes back as "back" or "front", the same keys given to Start.
    /// </summary>
    string Camera() => ((WebCamTexture)ipug.background.texture).deviceName;

    float PanelAlpha() => ipug.verticalPanel.GetComponent<CanvasGroup>().alpha;

    /// <summary>
    /// Holding for 5 seconds outlasts the 3-2-1 countdown, so this produces a video; CaptureRules
    /// shows that a 2-second hold records nothing.
    /// </summary>
    void Record() => Run("call InitiateCapture", "wait 5", "call TriggerCapture");

    [Fact]
    public void LaunchShowsSplashThenLoadingThenStartScreen()
    {
        // Built without IPUGInit, so the launch timeline can be sampled: splash at 1 s, loading
        // panel at 2.5 s, start screen at 7.1 s.
        Host.Build();
        Run("wait 1");
        Assert.True(ipug.flashScreen.gameObject.activeSelf);
        Run("wait 1.5");
        Assert.True(LoadingHandler.Instance.m_loadingPanel.gameObject.activeSelf);
        Assert.False(ipug.startScreen.gameObject.activeSelf);
        Run("wait 4.6");
        Assert.False(LoadingHandler.Instance.m_loadingPanel.gameObject.activeSelf);
        Assert.True(ipug.startScreen.gameObject.activeSelf);
    }

    [Fact]
    public void StartARShowsBackCameraAndOpensHintOnlyOnFirstRun()
    {
        Start("back=" + Picture(), "front=" + Picture());
        Run("wait 1");
        Assert.Equal("back", Camera());
        // 4/3 is the 4×3 picture's width over height.
        Assert.Equal(4f / 3, ipug.fitter.aspectRatio);
        Assert.Equal(0, Host.permission.alpha);
        Assert.False(ipug.homePanel.activeSelf);
        Assert.Equal(1, ipug.tutorialPanel.alpha);
        Assert.Equal(0, PanelAlpha());
        // The second build reuses the same device folder. Opening with the panel already visible
        // shows that what CloseHint stored survives Engine.Reset.
        Run("call CloseHint");
        Engine.Reset();
        IPUG.Instance = null;
        Start();
        Assert.Equal(1, PanelAlpha());
    }

    [Fact]
    public void StartARWithoutBackCameraStopsAfterItsMessage()
    {
        // Giving only front= leaves the device without a back camera; with no arguments at all,
        // the other tests still find both cameras.
        Start("front=" + Picture());
        Assert.Contains("This device does not have back camera", output.ToString());
        Assert.True(ipug.homePanel.activeSelf);
        Assert.Equal(1, Host.permission.alpha);
    }

    [Fact]
    public void HintsAndCaptureTutorialStepOn()
    {
        Start();
        Run("call CloseHint", "wait 1");
        Assert.Equal(1, PanelAlpha());
        Assert.Equal(0, ipug.tutorialPanel.alpha);
        Assert.Equal(1, PlayerPrefs.GetInt("SelectionHint"));
        Run("call OpenHint", "wait 1", "call CaptureTutorial");
        Assert.Equal(0, PanelAlpha());
        Assert.Equal(1, ipug.tutorialPanel.alpha);
        Assert.True(ipug._verticalCaptureTutorial.activeSelf);
        Assert.False(ipug._verticalCaptureHint.activeSelf);
        // Pressing item 1 advances the tutorial from the selection step to the capture hint.
        Run("press 1", "release");
        Assert.True(ipug._verticalCaptureHint.activeSelf);
        Assert.False(ipug._verticalCaptureShield.activeSelf);
        // Holding capture for 4.5 s moves on to the record hint and then closes the tutorial.
        Run("call InitiateCapture", "wait 4.5");
        Assert.True(ipug._verticalRecordHint.activeSelf);
        Assert.False(ipug._verticalCaptureTutorial.activeSelf);
        Assert.Equal(0, ipug.tutorialPanel.alpha);
    }

    [Fact]
    public void SwitchCameraAlternatesFrontAndBack()
    {
        Start();
        Run("call SwitchCamera");
        Assert.Equal("front", Camera());
        Run("call SwitchCamera");
        Assert.Equal("back", Camera());
    }

    [Fact]
    public void OrientationPicksThePanelAndItsListAxis()
    {
        Start();
        Run("orient LandscapeLeft");
        Assert.True(ipug.horizontalPanel.activeSelf);
        Assert.False(ipug.verticalPanel.activeSelf);
        // In landscape the list runs horizontally, and a fling of -2000 moves from item 0 to item
        // 1. The portrait test shows the same one-step advance, from item 1 to item 2.
        Run("press 0", "fling -2000", "release", "wait 4");
        Assert.True(ipug.pugs[1].activeSelf);
        Run("orient Portrait");
        Assert.False(ipug.horizontalPanel.activeSelf);
        Assert.True(ipug.verticalPanel.activeSelf);
    }

    [Fact]
    public void GyroTurnsTheCameraAndThePlaneFollows()
    {
        Start();
        // A quarter turn about -x: w = cos 45°, x = -sin 45°. After it the camera looks along +z,
        // and the plane stays 10 units below the camera.
        Run("gyro -0.7071068 0 0 0.7071068");
        var forward = ipug.ARCamera.transform.rotation * new Vector3(0, 0, 1);
        Assert.Equal(1, forward.z, 3);
        Assert.Equal(ipug.ARCamera.transform.position.y - 10, ipug.placingPlane.position.y, 3);
    }

    [Fact]
    public void TapChoosesAPugAndFlingSnapsToTheCentredItem()
    {
        Start();
        // Here the tilt is 45° about -x: 0.9238795 = cos 22.5°.
        Run("gyro -0.3826834 0 0 0.9238795", "press 0", "release");
        // Pug 0 is scaled by hand; choosing pug 1 must carry that scale over.
        ipug.pugs[0].transform.localScale = new Vector3(2, 2, 2);
        Run("press 1", "release", "wait 1");
        Assert.Equal(new[] { false, true, false }, ipug.pugs.Select(p => p.activeSelf));
        var pug = ipug.pugs[1].transform;
        Assert.Equal(2, pug.localScale.x);
        Assert.Equal(10, pug.position.z, 2);
        Assert.Equal(-10, pug.position.y, 2);
        // Placed 10 ahead and 10 below, turned 180° so it faces the camera.
        Assert.Equal(180, pug.rotation.eulerAngles.y, 1);
        var items = UnityEngine.Object.FindObjectsOfType<IPUGSelection>();
        // 360 is half of the 720-pixel screen width, so the chosen item sits at the centre of the
        // list.
        Assert.Equal(360, items[1].transform.position.x, 1);
        Run("press 0", "fling -2000", "release", "wait 4");
        Assert.True(ipug.pugs[2].activeSelf);
        Assert.Equal(360, items[2].transform.position.x, 1);
    }

    [Fact]
    public void HeldFingerPlacesThePugAndTwoFingersScaleIt()
    {
        Start();
        // A finger held for 0.2 s at (500, 900) drags the pug onto the plane there.
        Run("press 0", "release", "touch 500 900", "wait 0.2");
        var pug = ipug.pugs[0].transform;
        Assert.Equal(-1.263, pug.position.x, 2);
        Assert.Equal(-2.345, pug.position.z, 2);
        // The fingers start 120 px apart and spread to 320 px, which should grow the scale to
        // about 2.2346.
        Run("release", "touch 300 640 420 640", "touch 200 640 520 640");
        Assert.Equal(2.2346, pug.localScale.x, 3);
    }

    [Fact]
    public void MovingPlaneMovesThePlaneAndResetPutsItBack()
    {
        Start();
        // Raising the plane at speed 3 for one second lifts it from -10 to about -7, and the
        // chosen pug rides with it.
        Run("press 0", "release", "call MovingPlane 3", "wait 1", "call StopMovingPlane", "wait 1");
        Assert.InRange(ipug.placingPlane.position.y, -7.2, -6.8);
        Assert.InRange(ipug.pugs[0].transform.position.y, -7.2, -6.8);
        Run("call ResetPlane", "wait 1");
        Assert.Equal(-10, ipug.placingPlane.position.y);
        Assert.Equal(-10, ipug.pugs[0].transform.position.y);
    }

    [Fact]
    public void ShortPressTakesAPhotoOfTheScreen()
    {
        Start("back=" + Picture(), "front=" + Picture());
        // InitiateCapture followed at once by TriggerCapture counts as a short press and takes a
        // photo.
        Run("press 0", "release", "call InitiateCapture", "call TriggerCapture", "wait 1");
        // 1280 is the screen height.
        Assert.Equal(1280, ipug.LastCapturedTexture.height);
        Assert.Same(ipug.LastCapturedTexture, ipug.verticalcapturedImage.texture);
        var jpeg = ImageResult.FromMemory(ipug.CapturedByte, StbImageSharp.ColorComponents.RedGreenBlue);
        // The camera colour (200, 100, 50) survives JPEG loss to within ±5 in the red and blue
        // channels.
        Assert.InRange(jpeg.Data[0], 195, 205);
        Assert.InRange(jpeg.Data[2], 45, 55);
        Assert.True(ipug._verticalFinishedRecordPanel.activeSelf);
        Assert.False(ipug.pugs[0].activeInHierarchy);
    }

    [Fact]
    public void LongPressCountsDownAndRecordsAVideo()
    {
        Start();
        // The countdown shows 3 at 1.1 s, 2 at 2.1 s and 1 at 3.1 s. By 6.6 s the indicator is
        // gone and recording is running.
        Run("call InitiateCapture", "wait 1.1");
        Assert.True(ipug.recordIndicator.activeSelf);
        Assert.Equal("3", ipug.recordIndicatorText.text);
        Run("wait 1");
        Assert.Equal("2", ipug.recordIndicatorText.text);
        Run("wait 1");
        Assert.Equal("1", ipug.recordIndicatorText.text);
        Run("wait 3.5");
        Assert.False(ipug.recordIndicator.activeSelf);
        Assert.StartsWith("00:02:", ipug._verticalrecordLengthText.text);
        Run("call TriggerCapture");
        Assert.Equal("", ipug._horizontalrecordLengthText.text);
        // The pattern accepts both / and \ so the check works on any OS path separator.
        Assert.Matches(@"IPUG Video[/\\]IPUG_[-_0-9]+\.mp4$", ipug.LastSavePath);
        Assert.True(File.Exists(ipug.LastSavePath));
    }

    [Fact]
    public void ReviewButtonsPlayPauseAndStop()
    {
        Start();
        Record();
        Run("call PlayVideo");
        Assert.Contains("Playing movie " + ipug.LastSavePath, output.ToString());
        Assert.True(ipug.verticalPauseButton.activeSelf);
        Assert.False(ipug.verticalPlayButton.activeSelf);
        Assert.Equal(0, ipug._verticalFinishedRecordPanel.GetComponent<CanvasGroup>().alpha);
        Run("call PauseVideo");
        Assert.False(ipug.verticalPauseButton.activeSelf);
        Assert.True(ipug.verticalPlayButton.activeSelf);
        Assert.Equal(1, ipug._verticalFinishedRecordPanel.GetComponent<CanvasGroup>().alpha);
        Run("call StopVideo");
        Assert.False(ipug.verticalPlayButton.activeSelf);
    }

    [Fact]
    public void SaveKeepsThePhotoOrVideoAndGoesBackToTheCamera()
    {
        Start();
        // Photos are saved as PNG at full screen height.
        Run("call InitiateCapture", "call TriggerCapture", "wait 1", "call Save");
        Assert.EndsWith(".png", ipug.LastSavePath);
        Assert.Equal(1280, ImageResult.FromMemory(File.ReadAllBytes(ipug.LastSavePath)).Height);
        Assert.Contains("Toast: Photo saved", output.ToString());
        Assert.False(ipug._verticalFinishedRecordPanel.activeSelf);
        Assert.True(ipug._verticalCameraButtonPanel.activeSelf);
        Record();
        Run("call Save");
        Assert.True(File.Exists(ipug.LastSavePath));
        Assert.Contains("Toast: Video saved", output.ToString());
        Assert.True(ipug.pugContainer.activeSelf);
    }

    [Fact]
    public void DeleteRemovesTheVideoOrDiscardsThePhoto()
    {
        Start();
        Record();
        Run("call Delete");
        Assert.False(File.Exists(ipug.LastSavePath));
        Run("call InitiateCapture", "call TriggerCapture", "wait 1", "call Delete");
        // After Delete no photo album folder exists, so a photo reaches the gallery only through
        // Save.
        Assert.False(Directory.Exists(Path.Combine(device, "Gallery", "IPUG Photo")));
        Assert.False(ipug._verticalFinishedRecordPanel.activeSelf);
        Assert.True(ipug.pugContainer.activeSelf);
    }

    [Fact]
    public void CaptureRules()
    {
        Start();
        // A 2-second hold yields neither a photo nor a video. The Everyplay stub creates its
        // folder only when a recording stops, so the folder's absence shows that no recording ran.
        Run("call InitiateCapture", "wait 2", "call TriggerCapture", "wait 5");
        Assert.Null(ipug.LastCapturedTexture);
        Assert.False(ipug.recordIndicator.activeSelf);
        Assert.False(Directory.Exists(Path.Combine(device, "Everyplay")));
        // While recording, a touch at screen centre (360, 640) leaves the hint plane's renderer
        // off.
        Run("press 0", "release", "call InitiateCapture", "wait 5", "touch 360 640");
        Assert.False(ipug.hintPlane.GetComponent<Renderer>().enabled);
    }

    [Fact]
    public void PlacingRules()
    {
        Start();
        // Spreading from 20 px apart to the full screen diagonal (about 1469 px) is expected to
        // give exactly 10, the upper end of the scale.
        Run("press 0", "release", "touch 350 640 370 640", "touch 0 0 720 1280");
        Assert.Equal(10, ipug.pugs[0].transform.localScale.x);
        // Shrinking from the diagonal to 720 px gives exactly 0.2 rather than a proportional
        // value, so 0.2 is the lower end.
        Run("release", "touch 0 0 720 1280", "touch 0 640 720 640");
        Assert.Equal(0.2f, ipug.pugs[0].transform.localScale.x);
        Run("release", "touch 500 900", "release");
        var position = ipug.pugs[0].transform.position;
        Assert.Equal(-1.263, position.x, 2);
        // Choosing the already placed pug again must not move it.
        Run("press 0", "release", "wait 1");
        Assert.Equal(position, ipug.pugs[0].transform.position);
    }
}
