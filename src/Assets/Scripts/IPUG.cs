/*
 * Runs an augmented-reality photo and video screen: the device camera feed fills a background
 * image, the gyroscope turns a camera, and one chosen 3D model from pugs is placed, scaled and
 * raised on a plane that follows that camera. Start plays the splash and loading screens, and
 * IPUGInit has to run before Update does any AR work, because only it sets m_arReady after
 * creating the camera texture, the camera container and the gyro link. Presses and releases seen
 * in Update start coroutines for the selection scroll list (SelectionListener, ReCenterSelection)
 * and for placement (PanOrPlace), and these share flags that Update reads every frame. A capture
 * flows from InitiateCapture to TriggerCapture, then into TakePhoto or into StartRecord,
 * StopRecord and OnRecordingStopped; Save or Delete then brings the live view back. Most panels
 * exist as a horizontal and a vertical copy, and OrientationCheck activates the copy that matches
 * the device.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using UnityEngine.UI;
using ToastPlugin;
using UnityEngine.Video;
using System;

/// <summary>
/// InitiateCapture sets Screenshot on every press, and CaptureDelay switches to ScreenRecord only
/// after its hold and countdown. TriggerCapture, PlayVideo, Save and Delete all branch on this
/// value.
/// </summary>
public enum CaptureMode { Screenshot, ScreenRecord }
public class IPUG : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the first instance, so other scripts can reach this component without a
    /// reference.
    /// </summary>
    public static IPUG Instance;
    CaptureMode _captureMode;
    public CaptureMode CaptureMode { get { return _captureMode; } set { _captureMode = value; } }
    public CanvasGroup flashScreen;
    public CanvasGroup startScreen;
    public CanvasGroup mainScreen;
    [Header("Service Prequisite")]
    public Camera ARCamera;
    public RawImage background;
    public AspectRatioFitter fitter;
    public Transform placingPlane;
    public Transform hintPlane;
    public GameObject pugContainer;
    public GameObject[] pugs;
    public VideoPlayer videoPlayer;
    Material hintMaterial;

    [Header("User Interface")]
    public GameObject homePanel;
    public CanvasGroup tutorialPanel;
    public GameObject verticalPanel;
    public GameObject horizontalPanel;
    public GameObject stopRecordButton;
    public GameObject recordIndicator;
    public Text recordIndicatorText;
    public Sprite recordSprite;
    public Sprite captureSprite;

    [Header("Horizontal Panel")]
    public GameObject _horizontalFinishedRecordPanel;
    public GameObject _horizontalCameraButtonPanel;
    public Transform _horizontalselectionTransform;
    public ScrollRect _horizontalselectionRect;
    public RawImage horizontalcapturedImage;
    public AspectRatioFitter horizontalFitter;
    public Text _horizontalrecordLengthText;
    public GameObject horizontalPlayButton;
    public GameObject horizontalPauseButton;
    public GameObject horizontalStopButton;
    public Image horizontalCaptureCircle;

    [Header("Vertical Panel")]
    public GameObject _verticalFinishedRecordPanel;
    public GameObject _verticalCameraButtonPanel;
    public Transform _verticalselectionTransform;
    public ScrollRect _verticalselectionRect;
    public RawImage verticalcapturedImage;
    public AspectRatioFitter verticalFitter;
    public Text _verticalrecordLengthText;
    public GameObject verticalPlayButton;
    public GameObject verticalPauseButton;
    public GameObject verticalStopButton;
    public Image verticalCaptureCircle;
    [Header("Tutorial")]
    public GameObject _horizontalSelectionHintButton;
    public GameObject _verticalSelectionHintButton;
    public GameObject _horizontalCaptureTutorial;
    public GameObject _verticalCaptureTutorial;
    public GameObject _horizontalCaptureHint;
    public GameObject _verticalCaptureHint;
    public GameObject _horizontalRecordHint;
    public GameObject _verticalRecordHint;
    public GameObject _horizontalCaptureShield;
    public GameObject _verticalCaptureShield;
    bool _isRecording;

    bool _clicking;
    bool m_arReady;
    Gyroscope gyroscope;
    Quaternion rotation;
    /// <summary>
    /// Scroll speed threshold in pixels per second. It is half of one screen side, and which side
    /// depends on the layout; SelectionListener waits for the list to drop below it before trying
    /// to snap.
    /// </summary>
    float _snapSpeed;
    WebCamTexture camTexture;
    GameObject cameraContainer;

    /// <summary>
    /// -1 means no model has been chosen yet. Recenter sets it to the tapped item's pugId, and
    /// placing, dragging and pinching index pugs with it, so they expect a selection first.
    /// TutorialCapture waits for it to become non-negative.
    /// </summary>
    int _activePug = -1;
    /// <summary>
    /// Vertical distance from the camera to the placing plane. Update puts placingPlane this far
    /// from ARCamera every frame, MovingPlane changes it over time, and ResetPlane sets it back to
    /// -10.
    /// </summary>
    float _planeOffSet = -10f;

    bool _isSelecting;
    public bool IsSelecting { get { return _isSelecting; } set { _isSelecting = value; } }
    bool _resetCentering;
    Rigidbody cameraRB;
    #region Prototype
    /// <summary>
    /// Placement flags. PanOrPlace, PlacingToggle and MovingPlane set them, and Update acts on them
    /// every frame.
    /// </summary>
    bool _isPlacing;
    bool _isDraging;
    float _dragValue;
    bool _isPanning;

    /// <summary>
    /// JPG bytes of the last photo, filled at the end of TakePhoto.
    /// </summary>
    byte[] _capturedByte;
    public byte[] CapturedByte { get { return _capturedByte; } }
    Texture2D _lastCapturedTexture;
    public Texture2D LastCapturedTexture { get { return _lastCapturedTexture; } }
    /// <summary>
    /// Starts false, so the first SwitchCamera call in IPUGInit selects the back camera.
    /// </summary>
    bool _usingBackCamera;
    WebCamDevice frontCamera;
    WebCamDevice backCamera;
    [SerializeField]
    bool _isHorizontal;
    /// <summary>
    /// Pinch baseline taken when PanOrPlace sees a second finger: the finger spread in tenths of
    /// the screen width, and the model's scale at that moment.
    /// </summary>
    float _panDistance;
    float _panSize;
    #endregion
    IPUGSelection lastClickedIpug;
    /// <summary>
    /// Lower and upper bounds that the pinch scale in Update is clamped to.
    /// </summary>
    float minSize = 0.2f;
    float maxSize = 10;
    string fileName;

    /// <summary>
    /// Holds the running SelectionListener, so each new press can stop the previous one before
    /// starting another.
    /// </summary>
    Coroutine _selectionListener;

    /// <summary>
    /// Set by EveryplayLocalSaveAsync for videos and by SaveCapture for photos. PlayVideo and
    /// DeleteVideo read it.
    /// </summary>
    string lastSavePath = string.Empty;
    public string LastSavePath { get { return lastSavePath; } }

    DeviceOrientation lastOrientation;
    /// <summary>
    /// Keeps the first instance as Instance. A later copy removes only this component
    /// (Destroy(this)), not its GameObject.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(this);
        }
    }

    /// <summary>
    /// Called when a list item is pressed. It marks a selection in progress, so the release in
    /// Update recenters on that item instead of waiting for the list to snap.
    /// </summary>
    public void Selecting(IPUGSelection ips)
    {
        IsSelecting = true;
        lastClickedIpug = ips;
    }

    /// <summary>
    /// Runs as a coroutine: it locks portrait, shows the flash screen for two seconds, shows the
    /// loading panel for a random two to five seconds, then shows the start screen. The
    /// recording-stopped handler is added here and removed in OnDestroy.
    /// </summary>
    IEnumerator Start()
    {
        Screen.orientation = ScreenOrientation.Portrait;
        _verticalCameraButtonPanel.SetActive(false);
        _horizontalCameraButtonPanel.SetActive(false);
        flashScreen.gameObject.SetActive(true);
        yield return new WaitForSeconds(2);
        LoadingHandler.Instance.m_loadingPanel.gameObject.SetActive(true);
        yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 5f));
        LoadingHandler.Instance.m_loadingPanel.gameObject.SetActive(false);
        startScreen.gameObject.SetActive(true);
        Everyplay.RecordingStopped += OnRecordingStopped;
    }

    void OnDestroy()
    {
        Everyplay.RecordingStopped -= OnRecordingStopped;
    }

    /// <summary>
    /// Hides both selection hint buttons, then runs the staged capture tutorial.
    /// </summary>
    public void CaptureTutorial()
    {
        _horizontalSelectionHintButton.SetActive(false);
        _verticalSelectionHintButton.SetActive(false);
        StartCoroutine(TutorialCapture());
    }
    /// <summary>
    /// Each WaitUntil polls once per frame, so the hints advance strictly in order. After a model
    /// is chosen, the capture hint shows and the shield is removed. After a hold switches the mode
    /// to ScreenRecord, the record hint replaces the capture hint. Once recording starts, the
    /// tutorial closes and CloseHint stores the seen flag.
    /// </summary>
    IEnumerator TutorialCapture()
    {
        _horizontalCaptureTutorial.SetActive(true);
        _verticalCaptureTutorial.SetActive(true);
        yield return new WaitUntil(() => _activePug > -1);
        _horizontalCaptureHint.SetActive(true);
        _verticalCaptureHint.SetActive(true);
        _horizontalCaptureShield.SetActive(false);
        _verticalCaptureShield.SetActive(false);

        yield return new WaitUntil(() => CaptureMode == CaptureMode.ScreenRecord);
        _horizontalCaptureHint.SetActive(false);
        _verticalCaptureHint.SetActive(false);
        _horizontalRecordHint.SetActive(true);
        _verticalRecordHint.SetActive(true);
        yield return new WaitUntil(() => _isRecording);
        _horizontalCaptureTutorial.SetActive(false);
        _verticalCaptureTutorial.SetActive(false);
        CloseHint();
    }

    /// <summary>
    /// Called with the permission screen that should fade out. It scans every camera device, and if
    /// several face the same way the last one found is kept. The WebCamTexture is created only for
    /// a back-facing device, so without one the method returns before any further setup.
    /// </summary>
    public void IPUGInit(CanvasGroup permission)
    {
        Screen.orientation = ScreenOrientation.AutoRotation;
        // Integer division, so a width of 1080 gives 540 pixels per second. SelectionListener
        // recomputes this value for each listen.
        _snapSpeed = Screen.width / 2;
        if (SystemInfo.supportsGyroscope)
        {
            Debug.Log("This device does not have gyroscope");
            m_arReady = true;
        }
        for (int i = 0; i < WebCamTexture.devices.Length; i++)
        {
            if (!WebCamTexture.devices[i].isFrontFacing)
            {
                backCamera = WebCamTexture.devices[i];
                camTexture = new WebCamTexture(backCamera.name, Screen.width, Screen.height);
            }
            else
            {
                frontCamera = WebCamTexture.devices[i];
            }
        }
        if (camTexture == null)
        {
            Debug.Log("This device does not have back camera");
            return;
        }
        // CloseHint stores SelectionHint as 1, so the tutorial panel opens only until it has been
        // closed once.
        if (PlayerPrefs.GetInt("SelectionHint") > 0)
        {
            CloseHint();
        }
        else
        {
            OpenHint();
        }
        // _usingBackCamera is still false here, so this first toggle starts the back camera and
        // sets the matching rotation.
        SwitchCamera();
        hintMaterial = hintPlane.GetComponent<Renderer>().material;
        cameraRB = ARCamera.GetComponent<Rigidbody>();
        // The camera is put under a new container turned 90° about X. Update writes the gyro
        // attitude into the camera's local rotation, so the container's turn is applied on top of
        // the raw attitude.
        cameraContainer = new GameObject("Camera Container");
        cameraContainer.transform.position = ARCamera.transform.position;
        ARCamera.transform.SetParent(cameraContainer.transform);

        gyroscope = Input.gyro;
        gyroscope.enabled = true;

        cameraContainer.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
        CanvasFade.Instance.CanvasFadeOut(permission);
        homePanel.SetActive(false);
        lastOrientation = DeviceOrientation.FaceDown;
    }

    /// <summary>
    /// Switches the camera twice, half a second apart, behind the loading panel, so it ends on the
    /// camera it started with. It then hides the permission group at once instead of fading it.
    /// </summary>
    IEnumerator IOSSwitcher(CanvasGroup permission)
    {
        LoadingHandler.Instance.m_loadingPanel.gameObject.SetActive(true);
        yield return new WaitForSeconds(0.5f);
        SwitchCamera();
        yield return new WaitForSeconds(0.5f);
        SwitchCamera();
        permission.alpha = 0f;
        permission.interactable = false;
        homePanel.SetActive(false);
        LoadingHandler.Instance.m_loadingPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Hides both control panels through alpha only. They stay active, so OrientationCheck keeps
    /// swapping them. Portrait is locked while the tutorial panel shows.
    /// </summary>
    public void OpenHint()
    {
        verticalPanel.GetComponent<CanvasGroup>().alpha = 0f;
        horizontalPanel.GetComponent<CanvasGroup>().alpha = 0f;
        Screen.orientation = ScreenOrientation.Portrait;
        CanvasFade.Instance.CanvasFadeIn(tutorialPanel);
    }
    /// <summary>
    /// Undoes OpenHint and stores the flag that IPUGInit checks on later runs.
    /// </summary>
    public void CloseHint()
    {
        verticalPanel.GetComponent<CanvasGroup>().alpha = 1f;
        horizontalPanel.GetComponent<CanvasGroup>().alpha = 1f;
        PlayerPrefs.SetInt("SelectionHint", 1);
        CanvasFade.Instance.CanvasFadeOut(tutorialPanel);
        Screen.orientation = ScreenOrientation.AutoRotation;
    }

    /// <summary>
    /// Each frame runs the layout check, then press and release handling, then the AR camera,
    /// placement, plane drag and pinch updates, in that order.
    /// </summary>
    void Update()
    {
        OrientationCheck();

        // A new press cancels any running recenter animation and restarts the selection listener,
        // so only the latest press is tracked.
        if (Input.GetMouseButtonDown(0))
        {
            _clicking = true;
            CancelReCenter();
            if (_selectionListener != null) StopCoroutine(_selectionListener);
            _selectionListener = StartCoroutine(SelectionListener());
        }
        // On release the last pressed item gets its normal sprite back. If an item was pressed,
        // the listener is stopped and the list recenters on that item.
        if (Input.GetMouseButtonUp(0))
        {
            if (lastClickedIpug != null) lastClickedIpug.preview.sprite = lastClickedIpug.normal;
            _clicking = false;
            if (_isSelecting)
            {
                if (_selectionListener != null) StopCoroutine(_selectionListener);
                Recenter(lastClickedIpug);
            }
        }
        if (m_arReady)
        {
            // Counter-rotates the feed image, so a videoRotationAngle of 90 turns the background
            // -90° about Z.
            int rotAngle = -camTexture.videoRotationAngle;
            background.rectTransform.localEulerAngles = new Vector3(0, 0, rotAngle);
            // The plane follows the camera at _planeOffSet, so models set to the plane's height
            // stay the same distance from the viewer.
            placingPlane.position = ARCamera.transform.position + new Vector3(0, _planeOffSet, 0);
            // rotation is the half-turn chosen in SwitchCamera for the active camera.
            ARCamera.transform.localRotation = Input.gyro.attitude * rotation;
            Vector3 rota = ARCamera.transform.rotation.eulerAngles;
            // With the front camera, yaw and roll are negated to match the mirrored feed.
            if (!_usingBackCamera) ARCamera.transform.rotation = Quaternion.Euler(rota.x, -rota.y, -rota.z);
        }

        // Uses GetTouch(0), so this needs a finger down. The model follows the ray hit every frame
        // until PlacingToggle clears the flag.
        if (_isPlacing)
        {
            Ray ray = ARCamera.ScreenPointToRay(Input.GetTouch(0).position);
            RaycastHit raycastHit;
            if (Physics.Raycast(ray, out raycastHit, 200))
            {
                Transform trans = pugs[_activePug].transform;
                trans.position = new Vector3(raycastHit.point.x, placingPlane.position.y, raycastHit.point.z);
                trans.LookAt(ARCamera.transform.position);
                // Keeps only the yaw of the LookAt result, so the model stays upright while it
                // faces the camera.
                trans.rotation = Quaternion.Euler(0f, trans.rotation.eulerAngles.y, 0f);
                hintPlane.position = trans.position;
                // Scrolls the hint texture against the model's ground position; a model at x 1, z
                // 0.5 gives an offset of (-2, -1).
                hintMaterial.mainTextureOffset = new Vector2(hintPlane.position.x, hintPlane.position.z) * -2;
            }
        }
        if (_isDraging)
        {
            pugs[_activePug].transform.position = new Vector3(pugs[_activePug].transform.position.x,
                  placingPlane.position.y,
                  pugs[_activePug].transform.position.z);
            // _dragValue is a rate per second, so a value of 2 moves the plane 2 units each
            // second, about 0.033 per frame at 60 fps.
            _planeOffSet += _dragValue * Time.deltaTime;
        }
        if (_isPanning)
        {
            // The spread is measured in tenths of the width (integer division, 108 px on a
            // 1080-wide screen). With a baseline of 5 and scale 1, a spread of 7 gives 1 - (5 - 7)
            // * 0.7 = 2.4, which is then clamped to the 0.2–10 range.
            float pannDist = Vector3.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position) / (Screen.width / 10);
            pannDist = Mathf.Clamp(_panSize - (_panDistance - pannDist) * (pannDist / 10), minSize, maxSize);
            pugs[_activePug].transform.localScale = new Vector3(pannDist, pannDist, pannDist);
        }
    }

    /// <summary>
    /// Sets _isHorizontal and activates the matching panel set. FaceUp, FaceDown and Unknown fall
    /// to default and keep the last layout. With the front camera, landscape mirrors the background
    /// on X and portrait mirrors it on Y.
    /// </summary>
    private void OrientationCheck()
    {
        switch (Input.deviceOrientation)
        {
            case DeviceOrientation.LandscapeLeft:
                _isHorizontal = true;
                horizontalPanel.SetActive(true);
                verticalPanel.SetActive(false);
                if (!_usingBackCamera)
                    background.rectTransform.localScale = new Vector3(-1, 1, 1);
                break;
            case DeviceOrientation.LandscapeRight:
                _isHorizontal = true;
                horizontalPanel.SetActive(true);
                verticalPanel.SetActive(false);
                if (!_usingBackCamera)
                    background.rectTransform.localScale = new Vector3(-1, 1, 1);
                break;
            case DeviceOrientation.Portrait:
                _isHorizontal = false;
                horizontalPanel.SetActive(false);
                verticalPanel.SetActive(true);
                if (!_usingBackCamera)
                    background.rectTransform.localScale = new Vector3(1, -1, 1);
                break;
            case DeviceOrientation.PortraitUpsideDown:
                _isHorizontal = false;
                horizontalPanel.SetActive(false);
                verticalPanel.SetActive(true);
                if (!_usingBackCamera)
                    background.rectTransform.localScale = new Vector3(1, -1, 1);
                break;
            default:
                break;
        }
    }

    //gyroToUnity
    void GyroModifyCamera()
    {
        ARCamera.transform.localRotation = GyroToUnity(Input.gyro.attitude);
    }
    /// <summary>
    /// rotation is always a half-turn, and applying it twice makes a full turn, so the result
    /// orients the same as q itself.
    /// </summary>
    Quaternion GyroToUnity(Quaternion q)
    {
        q *= rotation;
        return q * rotation;
    }

    /// <summary>
    /// Stops the feed, flips between the back and front device, and restarts it. It then resets the
    /// background aspect ratio, mirroring and gyro rotation for the new camera.
    /// </summary>
    public void SwitchCamera()
    {

        camTexture.Stop();
        _usingBackCamera = !_usingBackCamera;
        if (_usingBackCamera)
        {
            camTexture.deviceName = backCamera.name;

        }
        else
        {
            camTexture.deviceName = frontCamera.name;
        }
        camTexture.Play();
        background.texture = camTexture;
        // Width over height as read right after Play; a 1280×720 feed gives about 1.78.
        fitter.aspectRatio = (float)camTexture.width / camTexture.height;

        if (_usingBackCamera)
        {
            background.rectTransform.localScale = new Vector3(1f, 1f, 1f);
            // These are half-turns: about Z for the back camera and about X for the front one.
            // Update multiplies the gyro attitude by this value.
            rotation = new Quaternion(0, 0, 1, 0);
        }
        else
        {
            background.rectTransform.localScale = new Vector3(1f, -1f, 1f);
            rotation = new Quaternion(1, 0, 0, 0);
        }
    }

    /// <summary>
    /// A press with active true starts PanOrPlace unless placing is already on. Any other call
    /// clears placing and panning, so Update stops moving and scaling the model.
    /// </summary>
    public void PlacingToggle(bool active)
    {
        if (active && !_isPlacing)
        {
            StartCoroutine(PanOrPlace());
        }
        else
        {
            StopCoroutine("PanOrPlace");
            _isPlacing = false;
            _isPanning = false;
        }
    }
    /// <summary>
    /// The hint plane's renderer can only be turned on while no recording runs.
    /// </summary>
    public void ShowPlacingPlane(bool active)
    {
        if (active && !_isRecording)
            hintPlane.GetComponent<Renderer>().enabled = true;
        else
            hintPlane.GetComponent<Renderer>().enabled = false;
    }
    /// <summary>
    /// Watches the first 0.05 s of a touch to tell the gestures apart. A second finger means pinch
    /// scaling. A finger still down afterwards means drag placing in Update. A finger already
    /// lifted means a tap, which places the model once at the last ray hit.
    /// </summary>
    IEnumerator PanOrPlace()
    {
        float timer = 0f;
        bool placing = true;
        Vector3 pos = Vector3.zero;
        while (timer < 0.05f)
        {
            if (Input.touchCount > 1)
            {
                placing = false;
                break;
            }

            // pos keeps the last hit, so if no frame in the window hits anything, a tap places the
            // model at the origin.
            Ray ray = ARCamera.ScreenPointToRay(Input.GetTouch(0).position);
            RaycastHit raycastHit;
            if (Physics.Raycast(ray, out raycastHit, 200))
            {
                pos = new Vector3(raycastHit.point.x, placingPlane.position.y, raycastHit.point.z);
            }
            timer += Time.deltaTime;

            yield return null;
        }
        if (!placing)
        {
            // Records the pinch baseline that Update compares the live spread against.
            _panSize = pugs[_activePug].transform.localScale.x;
            _panDistance = Vector3.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position) / (Screen.width / 10);
            _isPlacing = false;
            _isPanning = true;
        }
        else if (Input.touchCount > 0)
        {
            _isPlacing = true;
        }
        else
        {
            Transform trans = pugs[_activePug].transform;
            trans.position = pos;
            trans.LookAt(ARCamera.transform.position);
            trans.rotation = Quaternion.Euler(0f, trans.rotation.eulerAngles.y, 0f);
        }
    }

    /// <summary>
    /// To change the plane offset afterwards to move pug accordingly
    /// </summary>
    public void MovingPlane(float val)
    {
        // val becomes the per-second change that Update adds to _planeOffSet until StopMovingPlane
        // clears the flag.
        _dragValue = val;
        _isDraging = true;
    }

    public void StopMovingPlane()
    {
        _isDraging = false;
    }

    /// <summary>
    /// Puts every model and the hint plane at world height -10 and resets the offset. The next
    /// Update then moves placingPlane to the camera's height plus that offset.
    /// </summary>
    public void ResetPlane()
    {
        _planeOffSet = -10;
        foreach (var go in pugs)
        {
            go.transform.position = new Vector3(go.transform.position.x, -10, go.transform.position.z);
        }
        hintPlane.position = new Vector3(hintPlane.position.x, -10, hintPlane.position.z);
    }

    /// <summary>
    /// Flips the recording flag and starts or stops recording to match. While the mode is
    /// ScreenRecord, each TriggerCapture goes through here.
    /// </summary>
    public void RecordToggle()
    {
        _isRecording = !_isRecording;
        if (_isRecording)
        {
            StartRecord();

        }
        else
        {
            StopRecord();
        }
    }

    /// <summary>
    /// Start of a capture press. The mode is Screenshot by default, and only when recording is
    /// supported does a hold lead to video, through CaptureDelay.
    /// </summary>
    public void InitiateCapture()
    {
        verticalCaptureCircle.sprite = recordSprite;
        horizontalCaptureCircle.sprite = recordSprite;
        CaptureMode = CaptureMode.Screenshot;
        if (Everyplay.IsSupported()) StartCoroutine("CaptureDelay");
    }
    bool captureDelay;
    /// <summary>
    /// Called by string, so TriggerCapture can stop it by name. After 1 s captureDelay marks that
    /// the photo window has passed. After the 3 s countdown the device vibrates and TriggerCapture
    /// runs in ScreenRecord mode, which starts recording, about 4 s after the press.
    /// </summary>
    IEnumerator CaptureDelay()
    {
        yield return new WaitForSeconds(1f);
        captureDelay = true;
        yield return StartCoroutine("StartingRecord");
        Handheld.Vibrate();
        CaptureMode = CaptureMode.ScreenRecord;
        TriggerCapture();
    }
    /// <summary>
    /// Shows 3, 2 and 1 for one second each, then hides the indicator.
    /// </summary>
    IEnumerator StartingRecord()
    {
        recordIndicator.SetActive(true);
        int t = 3;
        while (t > 0)
        {
            recordIndicatorText.text = t.ToString();
            t--;
            yield return new WaitForSeconds(1f);
        }
        recordIndicator.SetActive(false);
    }

    /// <summary>
    /// Release of the capture press. Releasing before 1 s stops the delay and takes a photo.
    /// Releasing during the countdown stops it with no photo, because captureDelay is set, and then
    /// clears that flag. In ScreenRecord mode the call toggles recording.
    /// </summary>
    public void TriggerCapture()
    {
        verticalCaptureCircle.sprite = captureSprite;
        horizontalCaptureCircle.sprite = captureSprite;
        CancelInvoke();
        if (CaptureMode == CaptureMode.Screenshot)
        {
            StopCoroutine("CaptureDelay");
            StopCoroutine("StartingRecord");
            recordIndicator.SetActive(false);
            if (!captureDelay)
            {
                StartCoroutine(TakePhoto());
            }
        }
        else if (CaptureMode == CaptureMode.ScreenRecord)
        {
            RecordToggle();
        }
        captureDelay = false;
    }

    /// <summary>
    /// Locks the screen to the device's current orientation so the layout does not rotate while
    /// recording; the face-up and face-down cases leave the lock unchanged. It then hides the
    /// camera buttons and starts the recording, the timer and the thumbnail grab.
    /// </summary>
    void StartRecord()
    {
        switch (Input.deviceOrientation)
        {
            case DeviceOrientation.LandscapeLeft:
                Screen.orientation = ScreenOrientation.LandscapeLeft;
                break;
            case DeviceOrientation.LandscapeRight:
                Screen.orientation = ScreenOrientation.LandscapeRight;
                break;
            case DeviceOrientation.Portrait:
                Screen.orientation = ScreenOrientation.Portrait;
                break;
            case DeviceOrientation.PortraitUpsideDown:
                Screen.orientation = ScreenOrientation.PortraitUpsideDown;
                break;
            default:
                break;
        }
        _isRecording = true;
        stopRecordButton.SetActive(true);
        _verticalCameraButtonPanel.SetActive(false);
        _horizontalCameraButtonPanel.SetActive(false);
        Everyplay.StartRecording();
        StartCoroutine(Recording());
        StartCoroutine(SetCurrentFrameAsThumbnail());
    }
    /// <summary>
    /// Waits for the end of the frame so ReadPixels copies the fully rendered screen, then shows it
    /// as the thumbnail of the video.
    /// </summary>
    IEnumerator SetCurrentFrameAsThumbnail()
    {
        yield return new WaitForEndOfFrame();
        _lastCapturedTexture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        _lastCapturedTexture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        yield return new WaitForSecondsRealtime(0.2f);
        LastCapturedTexture.Apply();
        SetThumbnail(LastCapturedTexture);
    }

    /// <summary>
    /// Unlocks rotation, shows the finished panels, hides the model, blacks out the background and
    /// stops AR updates. The plugin's stop then raises RecordingStopped, which leads to the save.
    /// </summary>
    void StopRecord()
    {
        _isRecording = false;
        Screen.orientation = ScreenOrientation.AutoRotation;
        stopRecordButton.SetActive(false);
        _verticalCameraButtonPanel.SetActive(false);
        _horizontalCameraButtonPanel.SetActive(false);
        _horizontalFinishedRecordPanel.SetActive(true);
        _verticalFinishedRecordPanel.SetActive(true);
        pugContainer.SetActive(false);
        background.color = Color.black;
        m_arReady = false;
        Everyplay.StopRecording();
    }

    /// <summary>
    /// Subscribed in Start. It saves each finished recording to the gallery path before the user
    /// chooses Save or Delete.
    /// </summary>
    void OnRecordingStopped()
    {
        StartCoroutine(EveryplayLocalSaveAsync());
    }

    IEnumerator EveryplayLocalSaveAsync()
    {
        // A timestamped name, so each recording gets its own file, down to the second.
        fileName = "IPUG_" + System.DateTime.Now.ToString("dd-MM-yyyy_hh-mm-ss") + ".mp4";
        lastSavePath = NativeGallery.GetSavePath("IPUG Video", fileName);
        yield return EveryplayLocalSave.SaveToAsync(lastSavePath);

        if (EveryplayLocalSave.SavedPath != null)
        {
            Debug.Log("Video saved to " + EveryplayLocalSave.SavedPath);
        }
        else
        {
            Debug.LogWarning("Could not save the video; check logs!");
        }
    }

    /// <summary>
    /// Hides the camera buttons first so they are not in the picture, then reads the finished frame
    /// at end of frame. It applies the texture 0.2 s later, shows the thumbnail, stores JPG bytes,
    /// and hides the model until Save or Delete.
    /// </summary>
    IEnumerator TakePhoto()
    {
        _horizontalCameraButtonPanel.SetActive(false);
        _verticalCameraButtonPanel.SetActive(false);
        yield return new WaitForEndOfFrame();
        _lastCapturedTexture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);

        _lastCapturedTexture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        yield return new WaitForSecondsRealtime(0.2f);
        LastCapturedTexture.Apply();
        SetThumbnail(LastCapturedTexture);
        _verticalCameraButtonPanel.SetActive(false);
        _verticalFinishedRecordPanel.SetActive(true);
        _horizontalCameraButtonPanel.SetActive(false);
        _horizontalFinishedRecordPanel.SetActive(true);
        _capturedByte = LastCapturedTexture.EncodeToJPG();
        _horizontalCameraButtonPanel.SetActive(true);
        _verticalCameraButtonPanel.SetActive(true);
        pugContainer.SetActive(false);

    }

    /// <summary>
    /// Builds a new n×n array turned a quarter turn. For n = 2 and input [a, b, c, d], the output
    /// is [c, a, d, b].
    /// </summary>
    static Color32[] RotateMatrix(Color32[] matrix, int n)
    {
        var ret = new Color32[n * n];

        for (int i = 0; i < n; ++i)
        {
            for (int j = 0; j < n; ++j)
            {
                ret[i * n + j] = matrix[(n - j - 1) * n + i];
            }
        }

        return ret;
    }

    /// <summary>
    /// Shows LastCapturedTexture in both preview images, sized by its width over height; a
    /// 1920×1080 capture gives a ratio of about 1.78.
    /// </summary>
    void SetThumbnail(Texture2D tx)
    {
        verticalcapturedImage.texture = LastCapturedTexture;
        horizontalcapturedImage.texture = LastCapturedTexture;
        float fitRatio = (float)LastCapturedTexture.width / LastCapturedTexture.height;
        horizontalFitter.aspectRatio = fitRatio;
        verticalFitter.aspectRatio = fitRatio;

        horizontalFitter.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
        verticalFitter.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
        Debug.Log("Thumbnail set");
    }

    /// <summary>
    /// Adds frame time while _isRecording holds, so the label shows elapsed time. It clears both
    /// labels once recording stops.
    /// </summary>
    IEnumerator Recording()
    {
        float recordLength = 0f;
        while (_isRecording)
        {
            recordLength += Time.deltaTime;
            _horizontalrecordLengthText.text = recordTime(recordLength);
            _verticalrecordLengthText.text = recordTime(recordLength);
            yield return null;
        }
        _horizontalrecordLengthText.text = string.Empty;
        _verticalrecordLengthText.text = string.Empty;
    }

    /// <summary>
    /// In ScreenRecord mode it plays the saved file full screen and hides the finished panels. Both
    /// modes swap the play button for the pause button.
    /// </summary>
    public void PlayVideo()
    {
        if (CaptureMode == CaptureMode.ScreenRecord)
        {
            Handheld.PlayFullScreenMovie(lastSavePath);
            Debug.Log("Playing video");
            _horizontalFinishedRecordPanel.GetComponent<CanvasGroup>().alpha = 0f;
            _verticalFinishedRecordPanel.GetComponent<CanvasGroup>().alpha = 0f;
        }
        verticalPauseButton.SetActive(true);
        verticalPlayButton.SetActive(false);
        horizontalPauseButton.SetActive(true);
        horizontalPlayButton.SetActive(false);
    }
    public void PauseVideo()
    {
        if (CaptureMode == CaptureMode.ScreenRecord)
        {
            _horizontalFinishedRecordPanel.GetComponent<CanvasGroup>().alpha = 1f;
            _verticalFinishedRecordPanel.GetComponent<CanvasGroup>().alpha = 1f;
        }
        verticalPauseButton.SetActive(false);
        verticalPlayButton.SetActive(true);
        horizontalPauseButton.SetActive(false);
        horizontalPlayButton.SetActive(true);
    }
    /// <summary>
    /// Shows the finished panels again and hides every play and pause button.
    /// </summary>
    public void StopVideo()
    {
        _horizontalFinishedRecordPanel.GetComponent<CanvasGroup>().alpha = 1f;
        _verticalFinishedRecordPanel.GetComponent<CanvasGroup>().alpha = 1f;
        verticalPauseButton.SetActive(false);
        verticalPlayButton.SetActive(false);
        horizontalPauseButton.SetActive(false);
        horizontalPlayButton.SetActive(false);
    }

    /// <summary>
    /// Saves in the current mode, then restores the live view that StopRecord or TakePhoto turned
    /// off.
    /// </summary>
    public void Save()
    {
        if (CaptureMode == CaptureMode.Screenshot)
        {
            SaveCapture();
        }
        else
        {
            SaveVideo();
        }
        background.color = Color.white;
        m_arReady = true;
        pugContainer.SetActive(true);
    }
    /// <summary>
    /// Deletes in the current mode, then restores the live view the same way Save does.
    /// </summary>
    public void Delete()
    {
        if (CaptureMode == CaptureMode.Screenshot)
        {
            DeleteCapture();
        }
        else
        {
            DeleteVideo();
        }
        

        background.color = Color.white;
        m_arReady = true;
        pugContainer.SetActive(true);
    }

    /// <summary>
    /// The file was already written when recording stopped, so this only confirms and swaps the
    /// panels back.
    /// </summary>
    void SaveVideo()
    {
        ToastHelper.ShowToast("Video saved", false);
        _horizontalFinishedRecordPanel.SetActive(false);
        _horizontalCameraButtonPanel.SetActive(true);
        _verticalFinishedRecordPanel.SetActive(false);
        _verticalCameraButtonPanel.SetActive(true);
    }
    /// <summary>
    /// Removes the file that was saved automatically, but only if it exists at lastSavePath.
    /// </summary>
    void DeleteVideo()
    {
        if (File.Exists(LastSavePath))
        {
            NativeGallery.DeleteFromGallery(LastSavePath, false);
        }
        _horizontalFinishedRecordPanel.SetActive(false);
        _horizontalCameraButtonPanel.SetActive(true);
        _verticalFinishedRecordPanel.SetActive(false);
        _verticalCameraButtonPanel.SetActive(true);
    }

    void SaveCapture()
    {
        // dateTime is computed once, so the logged path and the saved file use the same name.
        string dateTime = System.DateTime.Now.ToString("dd-MM-yyyy_hh-mm-ss");
        lastSavePath = NativeGallery.GetSavePath("IPUG Photo", "IPUG_" + dateTime + ".png");
        Debug.Log("LastSavePath : " + lastSavePath);
        NativeGallery.SaveToGallery(LastCapturedTexture, "IPUG Photo", "IPUG_" + dateTime + ".png");
        ToastHelper.ShowToast("Photo saved", false);
        _horizontalFinishedRecordPanel.SetActive(false);
        _horizontalCameraButtonPanel.SetActive(true);
        _verticalFinishedRecordPanel.SetActive(false);
        _verticalCameraButtonPanel.SetActive(true);
        pugContainer.SetActive(true);
    }
    void DeleteCapture()
    {
        _horizontalFinishedRecordPanel.SetActive(false);
        _horizontalCameraButtonPanel.SetActive(true);
        _verticalFinishedRecordPanel.SetActive(false);
        _verticalCameraButtonPanel.SetActive(true);
    }
    /// <summary>
    /// Waits for release. If an item was pressed, it stops here, because Update recenters instead.
    /// Otherwise it waits until the list is slower than _snapSpeed and keeps asking
    /// SelectionConfirm each frame. It ends when an item confirms, the list stops, or the list
    /// speeds up again. In landscape the list scrolls on Y, in portrait on X.
    /// </summary>
    IEnumerator SelectionListener()
    {
        Debug.Log("Selection listener started");
        yield return new WaitUntil(() => !_clicking);
        if (IsSelecting) yield break;
        bool canConfirm = false;
        _snapSpeed = (_isHorizontal) ?
        Screen.height / 2 : Screen.width / 2;
        if (_isHorizontal)
        {
            Debug.Log(_snapSpeed + " ||| " + _horizontalselectionRect.velocity.y);
            yield return new WaitUntil(() => Mathf.Abs(_horizontalselectionRect.velocity.y) < _snapSpeed);
            if (SelectionConfirm()) yield break;
            float vel = Mathf.Abs(_horizontalselectionRect.velocity.y);
            while (vel < _snapSpeed && vel > 0f)
            {
                Debug.Log(_snapSpeed + " ||| " + vel);
                canConfirm = SelectionConfirm();
                if (canConfirm)
                {
                    Debug.Log("Can confirm");
                    break;
                }
                vel = Mathf.Abs(_horizontalselectionRect.velocity.y);
                yield return null;
            }
        }
        else
        {
            yield return new WaitUntil(() => Mathf.Abs(_verticalselectionRect.velocity.x) < _snapSpeed);
            if (SelectionConfirm()) yield break;
            float vel = Mathf.Abs(_verticalselectionRect.velocity.x);
            while (vel < _snapSpeed && vel > 0f)
            {
                canConfirm = SelectionConfirm();
                if (canConfirm)
                {
                    break;
                }
                vel = Mathf.Abs(_verticalselectionRect.velocity.x);
                yield return null;
            }
        }
    }

    /// <summary>
    /// Asks each IPUGSelection in the scene in turn and stops at the first whose Deselecting
    /// returns true; it returns false if none does.
    /// </summary>
    public bool SelectionConfirm()
    {
        bool result = false;
        foreach (var ips in FindObjectsOfType<IPUGSelection>())
        {
            if (ips.Deselecting())
            {
                result = true;
                break;
            }
        }
        return result;
    }
    /// <summary>
    /// Dragging selected IPUG to center of selection box
    /// </summary>
    public void Recenter(IPUGSelection ips)
    {
        // Choosing the already active model does nothing, so the animation is not restarted.
        if (_activePug == ips.pugId) return;
        if (_activePug >= 0) //to carry value with scaling and position to new ipug
        {
            // Copies scale, position and rotation from the old model, so the new one replaces it
            // in place.
            pugs[ips.pugId].transform.localScale = pugs[_activePug].transform.localScale;
            pugs[ips.pugId].transform.position = pugs[_activePug].transform.position;
            pugs[ips.pugId].transform.rotation = pugs[_activePug].transform.rotation;
        }
        _activePug = ips.pugId;
        // Deactivates every other model, so only the active index is visible.
        for (int i = 0; i < pugs.Length; i++)
        {
            if (i != _activePug)
                pugs[i].SetActive(false);
        }
        pugs[_activePug].SetActive(true);
        CancelReCenter();
        _ReCenter = StartCoroutine(ReCenterSelection(ips));
    }
    /// <summary>
    /// Stops the running recenter animation, if one exists.
    /// </summary>
    void CancelReCenter()
    {
        if (_ReCenter != null)
            StopCoroutine(_ReCenter);
    }
    Coroutine _ReCenter;
    /// <summary>
    /// Method for recenter IPUG after touch up
    /// </summary>
    public IEnumerator ReCenterSelection(IPUGSelection ips)
    {
        //Just in case the pug not initiatly in center
        Ray ray = ARCamera.ScreenPointToRay(new Vector3(Screen.width / 2, Screen.height / 2, 1f));
        RaycastHit raycastHit;
        if (Physics.Raycast(ray, out raycastHit, 200))
        {
            Transform trans = pugs[_activePug].transform;
            trans.position = new Vector3(raycastHit.point.x, placingPlane.position.y, raycastHit.point.z);
            trans.LookAt(ARCamera.transform.position);
            trans.rotation = Quaternion.Euler(0f, trans.rotation.eulerAngles.y, 0f);
        }

        if (_isHorizontal)
        {
            _horizontalselectionRect.StopMovement();
            float center = Screen.height / 2;
            float from = _horizontalselectionTransform.position.y;
            float target = _horizontalselectionTransform.position.y + (center - ips.transform.position.y);
            Vector3 newPos = _horizontalselectionTransform.position;
            // Lerp
            float t = 0.0f;
            while (t < 1.0f)
            {
                // The step shrinks as t grows, from 5 to 3 per second, so the slide eases out. At
                // a steady frame rate it reaches 1 in about a quarter second.
                t += (5.0f - (t * 2f)) * Time.deltaTime;
                newPos.y = Mathf.Lerp(from, target, t);
                _horizontalselectionTransform.position = newPos;
                yield return null;
            }
            _horizontalselectionRect.StopMovement();
        }
        else
        {
            _verticalselectionRect.StopMovement();
            float center = Screen.width / 2;
            float from = _verticalselectionTransform.position.x;
            float target = _verticalselectionTransform.position.x + (center - ips.transform.position.x);
            Vector3 newPos = _verticalselectionTransform.position;
            // Lerp
            float t = 0.0f;
            while (t < 1.0f)
            {
                t += (5.0f - (t * 2f)) * Time.deltaTime;
                newPos.x = Mathf.Lerp(from, target, t);
                _verticalselectionTransform.position = newPos;
                yield return null;
            }
            _verticalselectionRect.StopMovement();
        }
    }
    /// <summary>
    /// Formats time as minutes:seconds:fraction, where the fraction is the part of a second times
    /// 60, so it runs from 0 to 59. For 75.5 s it gives 1, 15 and 30, which become "01:15:30".
    /// </summary>
    string recordTime(float tm)
    {
        float mili = Mathf.Floor((tm - Mathf.Floor(tm)) * 60);
        float sec = Mathf.Floor(tm % 60);
        float min = Mathf.Floor(tm / 60);
        string minX = min.ToString() + ":";
        if (min < 10) minX = "0" + minX;
        string secX = sec.ToString() + ":";
        if (sec < 10) secX = "0" + secX;
        string miliX = mili.ToString();
        if (mili < 10) miliX = "0" + miliX;
        return minX + secX + miliX;
    }
}
