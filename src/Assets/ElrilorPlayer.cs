/*
 * Plays back a per-object animation loaded from JSON. LoadDancestep deserializes the data into the
 * static dancestep, and the LoadDancestepBase coroutine spawns one HaloSphere copy per object,
 * frames the camera and starts playback. Update turns elapsed real time into a frame index;
 * UpdatePosRgb then moves, rotates, colours and lights every object from that frame's data, and
 * Collision marks pairs closer than the entered distance. The play, fast and slow buttons and the
 * main slider all work on the shared frame, start and timeStart state. Ctrl-drag draws a screen
 * rectangle in OnPostRender, and checkSelection toggles on the objects inside it. Much state is
 * public static (frame, totals, points, sphereList, load), so it is shared by every instance and
 * readable from other classes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// フォーメーション情報ファイルを解析し、円錐オブジェクトを生成して、再生する 
/// UIイベントジェネレータ
/// </summary>
public class ElrilorPlayer : MonoBehaviour
{
    /// <summary>
    /// 「スカイボックス」表示の回転速度
    /// </summary>
    public float skyboxSpeed = 1.0f;

    /// <summary>
    /// ドローンのFPS
    /// </summary>
    public float dancestepFps = 30.0f;
    /// <summary>
    /// Base range of PointLight; PointLightSlider scales it, so slider 0.5 gives range 100.
    /// </summary>
    public float pointLightRange = 200.0f;
    /// <summary>
    /// Pair distance at or below which Collision marks both objects. Collision overwrites it with
    /// the input field value divided by 100 whenever that text parses.
    /// </summary>
    public float collisionDist = 1.0f;
    public float collisionDistRange = 2f;

    /// <summary>
    /// カメラ移動速度
    /// </summary>
    private float cameraMoveSpeed = 100f;

    /// <summary>
    /// カメラ回転速度
    /// </summary>
    private float cameraRotSpeed = 30f;
    /// <summary>
    /// Running count of objects whose Toggle is on. checkSelection and Ctrl+A raise it, and
    /// right-click sets it to 0.
    /// </summary>
    public static int selected = 0;
    public bool haloEnable;
    private bool isRotateCamera;
    private Light[] lightList;
    public float audioStartTime;
    private int frameLast;
    /// <summary>
    /// Index qn holds object qn; materialList keeps the matching Material at the same index. Both
    /// are rebuilt on each load.
    /// </summary>
    public static List<GameObject> sphereList = new List<GameObject>();
    private List<Material> materialList = new List<Material>();
    private Text text;
    private Text minDistText;
    private Slider slider;
    private Button buttonPlay;
    private Button buttonFast;
    private Button buttonSlow;
    public Button buttonLoadFile;
    public Button buttonMoveOrScale;
    public Button buttonRotate;
    /// <summary>
    /// Smoothed frame rate, updated in Update as an exponential moving average with weight 0.05.
    /// </summary>
    private float fps = 30f;
    public static int totals = 0;
    public static int points = 0;
    /// <summary>
    /// True while playing; PlayHandler is the only place that toggles it.
    /// </summary>
    private bool start;
    private Vector3 cameraPos;
    private Vector3 stageInitPos;
    private Text statusText;
    /// <summary>
    /// フレーム数、時刻連動
    /// </summary>
    public static int frame = 0;

    public static bool load = false;

    /// <summary>
    /// エフェクトYメーター表示
    /// </summary>
    public GameObject ContentPanel;

    /// <summary>
    /// メインカメラ
    /// </summary>
    public Camera camera;

    /// <summary>
    /// 配置する立方体Prefab
    /// </summary>
    public GameObject stage;

    public Scrollbar scrollbar;
    public Light HaloLight;
    public GameObject HaloSphere;
    public Button SaveButton;
    public Button MusicButton;

    public Slider BoldSizeSlider;
    public Slider HaloScaleSlider;
    public Slider ColorScaleSlider;

    /// <summary>
    /// Time of the last toast; Update hides MainToast once more than 2 seconds have passed since
    /// this.
    /// </summary>
    private float toastTimeLast;
    public Text MainToast;

    public Slider MainSlider;
    public GameObject MainSliderPanel;
    public AudioSource audioSource;
    public Toggle MusicToggle;
    public LineRenderer lineRenderer;
    public GameObject lineObject;
    public Slider BrightnessSlider;
    public Slider PointLightSlider;
    public InputField CollisionDistInputField;
    public GameObject PointLight;
    public Toggle QuadLabelToggle;

    /// <summary>
    /// One flag per object, allocated on load. While an object's flag is set, UpdatePosRgb leaves
    /// its yaw alone and starts no second flip for it.
    /// </summary>
    bool[] flipBusy = null;
    const float flipSpeed = 720f;
    /// <summary>
    /// Real time that frame 0 maps to. Update derives the frame from it, and PlayHandler,
    /// FastHandler and SlowHandler back-date it so the current frame is kept.
    /// </summary>
    private float timeStart;
    public GameObject MouseAreaPanel;
    public Text TotalText;
    private int selectedCnt;

    const int key_num = 2;

    public GameObject Drones;
    public static Dancestep dancestep;
    public GameObject RangeCube;

    /// <summary>
    /// Per-frame values from DancestepInfo.MinDistance(), indexed by frame in Update.
    /// </summary>
    private float[] mindist;

    public static new string name = "";

    void Start()
    {
        // Saved so that LoadDancestepBase can offset the stage from this original position, rather
        // than from wherever a previous load left it.
        stageInitPos = stage.transform.position;

        camera.clearFlags = CameraClearFlags.Skybox;
        cameraPos = transform.position;

        text = GameObject.FindGameObjectWithTag("MainText").GetComponent<Text>();
        minDistText = GameObject.FindGameObjectWithTag("MinDistText").GetComponent<Text>();
        slider = GameObject.FindGameObjectWithTag("MainSlider").GetComponent<Slider>();
        buttonFast = GameObject.Find("FastButton").GetComponent<Button>();
        buttonSlow = GameObject.Find("SlowButton").GetComponent<Button>();
        buttonPlay = GameObject.Find("PlayButton").GetComponent<Button>();
        statusText = GameObject.Find("RangeStatusText").GetComponent<Text>();

        MainToast.enabled = false;
        // Default threshold, read by Collision as 50 / 100 = 0.5 in data units.
        CollisionDistInputField.text = "50";

        // Scrubbing only takes effect while paused; SliderHandler ignores changes during playback.
        slider.onValueChanged.AddListener(delegate (float b) {
            this.SliderHandler();
        });

        buttonPlay.onClick.AddListener(() => {
            PlayHandler();
        });
        buttonLoadFile.gameObject.SetActive(false);
        buttonMoveOrScale.gameObject.SetActive(false);
        buttonRotate.gameObject.SetActive(false);

        buttonFast.onClick.AddListener(() => {
            FastHandler();
        });

        buttonSlow.onClick.AddListener(() => {
            SlowHandler();
        });

        // Each look slider shows its value as a toast for about 2 seconds and redraws the current
        // frame at once, so changes show even while paused.
        BoldSizeSlider.onValueChanged.AddListener(delegate (float b) {
            MainToast.enabled = true;
            MainToast.text = BoldSizeSlider.value.ToString("0.000");
            toastTimeLast = Time.realtimeSinceStartup;
            this.UpdatePosRgb();
        });
        HaloScaleSlider.onValueChanged.AddListener(delegate (float b) {
            MainToast.enabled = true;
            MainToast.text = HaloScaleSlider.value.ToString("0.000");
            toastTimeLast = Time.realtimeSinceStartup;
            this.UpdatePosRgb();
        });
        ColorScaleSlider.onValueChanged.AddListener(delegate (float b) {
            MainToast.enabled = true;
            MainToast.text = ColorScaleSlider.value.ToString("0.000");
            toastTimeLast = Time.realtimeSinceStartup;
            this.UpdatePosRgb();
        });
        BrightnessSlider.onValueChanged.AddListener(delegate (float b) {
            MainToast.enabled = true;
            MainToast.text = BrightnessSlider.value.ToString("0.000");
            toastTimeLast = Time.realtimeSinceStartup;
            this.UpdatePosRgb();
        });
        PointLightSlider.onValueChanged.AddListener(delegate (float b) {
            // Light range follows the slider linearly; slider 0 gives range 0.
            PointLight.GetComponent<Light>().range = pointLightRange * PointLightSlider.value;
        });

        CollisionDistInputField.onEndEdit.AddListener(delegate (string b) {
            this.Collision();
        });
        // Labels each object's TextMeshPro child with its index, or clears it, for every loaded
        // object.
        QuadLabelToggle.onValueChanged.AddListener(delegate (bool b) {
            if (QuadLabelToggle.isOn)
            {
                for (int qn = 0; qn < totals; qn++)
                {
                    sphereList[qn].GetComponentInChildren<TMPro.TextMeshPro>().text = qn.ToString();
                }
            }
            else
            {
                for (int qn = 0; qn < totals; qn++)
                {
                    sphereList[qn].GetComponentInChildren<TMPro.TextMeshPro>().text = "";
                }
            }
        });

        // The cast happens before the doubling, so 30 gives 60. Later speed changes do not update
        // it.
        Application.targetFrameRate = (int)dancestepFps * 2;

        // Material for the selection rectangle drawn in OnPostRender; it is static because that
        // method is static.
        rectMat = new Material(Shader.Find("UI/Default"));
        rectMat.color = rectColor;
        this.toast.text = "";
    }

    /// <summary>
    /// Bounds of all objects at the current frame, in data axes. UpdatePosRgb recomputes them on
    /// every call.
    /// </summary>
    public static float gMinX = 0f;
    public static float gMinY = 0f;
    public static float gMinZ = 0f;
    public static float gMaxX = 0f;
    public static float gMaxY = 0f;
    public static float gMaxZ = 0f;
    public float SELECTION_OFFSET = 10.0f;

    // Update is called once per frame
    void Update()
    {
        // Playback only advances once loading has finished and play is on.
        if (start && load)
        {
            // Elapsed real time times playback rate gives the frame: timeStart 10 s, now 12.5 s
            // and 30 fps give frame 75. The clamp below keeps the frame from going backwards.
            frame = (int)((Time.realtimeSinceStartup - timeStart) * dancestepFps);
            if (frame < frameLast)
                frame = frameLast;
            frameLast = frame;
            // At the end the frame wraps to 0 and PlayHandler, called while start is true, stops
            // playback.
            if (frame >= points)
            {
                frame = 0;
                frameLast = 0;
                PlayHandler();
            }
            // Setting the slider fires onValueChanged, but SliderHandler does nothing while start
            // is true, so there is no feedback loop.
            slider.value = frame / (float)(points - 1);
        }

        // Example: a running value of 30 and a 1/60 s frame give 30*0.95 + 60*0.05 = 31.5.
        fps = fps * 0.95f + (1.0f / Time.deltaTime) * 0.05f;
        // The clock divides by a fixed 30 frames per second whatever dancestepFps is: frame 1799
        // gives (1800/1800, (1800/30)%60) = "01:00".
        TimeText.text = LanguageManager.Instance.GetText("fps") + (int)dancestepFps + "  "
                        + string.Format("{0:D2}:{1:D2}", (frame + 1) / 1800, ((frame + 1) / 30) % 60);
        TotalTimeText.text = string.Format("{0:D2}:{1:D2}", points / 1800, (points / 30) % 60);

        mindist = DancestepInfo.MinDistance();
        if (load)
        {
            // Heights and distances are multiplied by 100 before display, the same scale as the
            // collision input that Collision divides by 100.
            minDistText.text = LanguageManager.Instance.GetText("Max Height") + (MaxArray(dancestep.z) * 100).ToString("0")
                                + " " + LanguageManager.Instance.GetText("MinDist") + (mindist[frame] * 100).ToString("0");

            // Shows the extent of x and of y over every object and every frame, not just the
            // current frame.
            statusText.text = LanguageManager.Instance.GetText("Horizontal") + " " + (MaxArray(dancestep.x) * 100 - MinArray(dancestep.x) * 100).ToString("0")
                                + "\n" + LanguageManager.Instance.GetText("Portrail") + " " +(MaxArray(dancestep.y) * 100 - MinArray(dancestep.y) * 100).ToString("0");
        }
        else
        {
            minDistText.text = LanguageManager.Instance.GetText("Max Height") + 0
                                + " " + LanguageManager.Instance.GetText("MinDist") + 0;

            statusText.text = LanguageManager.Instance.GetText("Horizontal") + " " + 0
                                + "\n" + LanguageManager.Instance.GetText("Portrail") + " " + 0;
        }
        if (start && load)
        {
            // Redraw and collision check run after the frame has been updated, so they show the
            // frame just computed.
            UpdatePosRgb();
            Collision();
        }

        if (frame == points)
        {
            frame = 0;
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape ends the whole process immediately instead of going through a normal quit.
            Process.GetProcessById(Process.GetCurrentProcess().Id).Kill();
        }

        if ((Time.realtimeSinceStartup - toastTimeLast) > 2 && MainToast.enabled)
        {
            MainToast.enabled = false;
        }
        // Ctrl plus a left press without Alt begins a selection rectangle at the press point, but
        // only once data is loaded.
        if (Input.GetMouseButtonDown(0) && load && !Input.GetKey(KeyCode.LeftAlt) && !Input.GetKey(KeyCode.RightAlt)
            && (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)))
        {
            mouseStart = Input.mousePosition;

            // The rectangle is only armed when the pointer is in the valid mouse area, the camera
            // is not being moved and there are fewer than two touches.
            if (MouseAreaHandler.mouseAreaValid && !CameraHandler.move && Input.touchCount<2)
            {
                scrollbar.value = 1f;
                drawRectangle = true;
            }
        }
        else if (Input.GetMouseButtonUp(0) && drawRectangle
            && (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)))
        {
            drawRectangle = false;
            toast.enabled = true;
            toastTimeLast = Time.realtimeSinceStartup;
            // The rectangle is tested against the press point and the release point; UpdatePosRgb
            // then shows the highlight children of the newly selected objects.
            checkSelection(mouseStart, Input.mousePosition);
            UpdatePosRgb();
            selectedCnt = selected;
            TotalText.text = totals + "[" + selected + "]";
        }
        else if (Input.GetMouseButtonUp(1))
        {
            toast.text = "";
            selected = 0;
            TotalText.text = totals + "[" + selected + "]";
            foreach (GameObject go in sphereList)
            {
                toast.text += go.name + "\r\n";
                go.GetComponent<Toggle>().isOn = false;
            }
        }

        // Select-all reacts to the left Control key only. It also lists every name in toast, so a
        // later rectangle adds to this selection.
        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.A))
        {
            toast.text = "";
            foreach (GameObject go in sphereList)
            {
                toast.text += go.name + "\r\n";
                go.GetComponent<Toggle>().isOn = true;
            }
            selected = totals;
            TotalText.text = totals + "[" + selected + "]";
            UpdatePosRgb();
        }

    }

    public TMPro.TextMeshProUGUI toast;
    public Text TimeText;
    public Text TotalTimeText;
    /// <summary>
    /// Draws the drag rectangle in screen pixels, from mouseStart to the current mouse position:
    /// first a fill at alpha 0.1, then four outline edges in rectColor.
    /// </summary>
    public static void OnPostRender()
    {
        if (drawRectangle)
        {
            Vector3 p = Input.mousePosition;
            GL.PushMatrix();

            // マテリアルにパスを設定
            if (!rectMat)
                return;
            rectMat.SetPass(0);

            // ピクセル単位での描画を有効にする
            GL.LoadPixelMatrix();

            // 四角形ポリゴンの描画
            GL.Begin(GL.QUADS);
            GL.Color(new Color(rectColor.r, rectColor.g, rectColor.b, 0.1f));
            GL.Vertex3(mouseStart.x, mouseStart.y, 0);
            GL.Vertex3(p.x, mouseStart.y, 0);
            GL.Vertex3(p.x, p.y, 0);
            GL.Vertex3(mouseStart.x, p.y, 0);
            GL.End();

            // 線の描画
            GL.Begin(GL.LINES);
            GL.Color(rectColor);
            GL.Vertex3(mouseStart.x, mouseStart.y, 0);
            GL.Vertex3(p.x, mouseStart.y, 0);
            GL.Vertex3(p.x, mouseStart.y, 0);
            GL.Vertex3(p.x, p.y, 0);
            GL.Vertex3(p.x, p.y, 0);
            GL.Vertex3(mouseStart.x, p.y, 0);
            GL.Vertex3(mouseStart.x, p.y, 0);
            GL.Vertex3(mouseStart.x, mouseStart.y, 0);
            GL.End();
            GL.PopMatrix();
        }
    }
    /// <summary>
    /// Sorts the two corners into bottom-left and top-right, so a drag in any direction works. Each
    /// object's screen point is then tested against the box and against the camera's clip depths.
    /// </summary>
    private void checkSelection(Vector3 start, Vector3 end)
    {
        Vector3 bl = Vector3.zero;
        Vector3 tr = Vector3.zero;
        if (start.x > end.x)
        {
            bl.x = end.x;
            tr.x = start.x;
        }
        else
        {
            bl.x = start.x;
            tr.x = end.x;
        }
        if (start.y > end.y)
        {
            bl.y = end.y;
            tr.y = start.y;
        }
        else
        {
            bl.y = start.y;
            tr.y = end.y;
        }

        foreach (GameObject go in sphereList)
        {
            Vector3 sp = camera.WorldToScreenPoint(go.transform.position);
            if(sp.x<bl.x || sp.x> tr.x
                || sp.y<bl.y || sp.y > tr.y
                || sp.z < camera.nearClipPlane || sp.z > camera.farClipPlane)
            {
                //リストにないならﾘｾｯﾄ
                //範囲外なら元に戻す
                if (toast.text.Contains(go.name) == false)
                {
                    go.GetComponent<Toggle>().isOn = false;
                }
            }
            else
            {
                // Only objects that were off are counted, so an object already selected is not
                // counted twice.
                if (go.GetComponent<Toggle>().isOn == false)
                {
                    go.GetComponent<Toggle>().isOn = true;
                    selected++;
                }
            }
        }
    }

    void FixedUpdate()
    {

    }

    void OnDestroy()
    {
        // Destroying this component also ends the process.
        Process.GetProcessById(Process.GetCurrentProcess().Id).Kill();
    }
    
    /// <summary>
    /// キーボード操作を許容するとき
    /// </summary>
    private void moveCameraByKey(float speed)
    {
        
        if (Input.GetKey(KeyCode.Q))
            transform.Translate(Vector3.down * speed * Time.deltaTime);
        
        if (Input.GetKey(KeyCode.E))
            transform.Translate(Vector3.up * speed * Time.deltaTime);

        // Keyboard movement is in local space, so the arrow and WASD axes move relative to the
        // current facing. The step is scaled by deltaTime, which keeps speed independent of frame
        // rate.
        float vertical = Input.GetAxis("Vertical");
        float horizontal = Input.GetAxis("Horizontal");
        transform.Translate(Vector3.forward * speed * vertical * Time.deltaTime + Vector3.right * speed * horizontal * Time.deltaTime);
    }
    public void SliderHandler()
    {
        if (!start && load)
        {
            // Maps slider 0..1 onto frames 0..points-1: with 301 frames, 0.5 gives frame 150.
            // frameLast is set too, so later playback does not clamp back to an older frame.
            frame = (int)((slider.value) * (points-1));
            frameLast = frame;
            UpdatePosRgb();
            Collision();
        }
    }
    public void UpdatePosRgb()
    {
        // Bounds start at the opposite extremes so that the first object sets them. With no
        // objects they stay at 0.
        if(totals > 0)
        {
            gMinX = float.MaxValue;
            gMinY = float.MaxValue;
            gMinZ = float.MaxValue;
            gMaxX = float.MinValue;
            gMaxY = float.MinValue;
            gMaxZ = float.MinValue;
        }else{
            gMinX = 0f;
            gMinY = 0f;
            gMinZ = 0f;
            gMaxX = 0f;
            gMaxY = 0f;
            gMaxZ = 0f;
        }
        //ヘロの描画
        for (int qn = 0; qn < totals; qn++)
        {
            // Yaw
            if(!flipBusy[qn])
            {
                // Stored yaw is divided by 100 to get degrees, so 9000 gives 90 degrees. This is
                // skipped during a flip so the flip rotation is not overwritten.
                sphereList[qn].transform.eulerAngles = new Vector3(0, (float)dancestep.yaw[qn,frame]/100, 0);
            }

            // Flip
            if (dancestep.ctr[qn, frame] / 16 > 0 && !flipBusy[qn])
            {
                UnityEngine.Debug.Log(qn + "," + dancestep.ctr[qn, frame]);
                StartCoroutine(ElrilorFlip(qn, dancestep.ctr[qn, frame] / 16, sphereList[qn].transform));
            }
            // Data axes map to Unity as (x, z, y), so data z is the height.
            Vector3 pos = new Vector3(dancestep.x[qn, frame], dancestep.z[qn, frame], dancestep.y[qn, frame]);
            // A camera looking straight down flattens heights to 0, and a camera with zero
            // rotation flattens depth. These checks are exact equality on Euler angles.
            if (camera.transform.eulerAngles.x == 90)
            {
                //xy面として見ているとき
                pos.y = 0f;
            }
            else if (camera.transform.eulerAngles.x == 0 && camera.transform.eulerAngles.y == 0 && camera.transform.eulerAngles.z == 0)
            {
                //xz面として見ているとき
                pos.z = 0f;
            }
            sphereList[qn].transform.localPosition = pos;
            // Alpha is the brightest channel: r=255, g=128, b=0 gives alpha 1, and black gives
            // alpha 0.
            float a = Mathf.Max(Mathf.Max(dancestep.r[qn,frame] / 255f, dancestep.g[qn,frame] / 255f),dancestep.b[qn,frame] / 255f);
            materialList[qn].color = new Color(dancestep.r[qn,frame] / 255f, dancestep.g[qn,frame] / 255f, dancestep.b[qn,frame] / 255f, a);
            sphereList[qn].GetComponent<Renderer>().material = materialList[qn];
            sphereList[qn].transform.localScale = new Vector3(BoldSizeSlider.value, BoldSizeSlider.value, BoldSizeSlider.value);
            Light light = sphereList[qn].GetComponent<Light>();

            Transform touka = sphereList[qn].transform.Find("Sphere");
            // Selected objects show their "Sphere" child and keep their last light colour.
            // Unselected ones hide it and take the material colour times ColorScaleSlider.
            if (sphereList[qn].GetComponent<Toggle>().isOn)
            {
                touka.gameObject.SetActive(true);
            }
            else
            {
                touka.gameObject.SetActive(false);
                light.color = materialList[qn].color * ColorScaleSlider.value;
            }
            LensFlare lf = sphereList[qn].GetComponent<LensFlare>();
            lf.color = materialList[qn].color;
            lf.brightness = BrightnessSlider.value;
            // Light range is dot size times halo scale, so 0.5 and 4 give 2.
            light.range = BoldSizeSlider.value * HaloScaleSlider.value;

            gMinX = Mathf.Min(dancestep.x[qn, frame], gMinX);
            gMinY = Mathf.Min(dancestep.y[qn, frame], gMinY);
            gMinZ = Mathf.Min(dancestep.z[qn, frame], gMinZ);
            gMaxX = Mathf.Max(dancestep.x[qn, frame], gMaxX);
            gMaxY = Mathf.Max(dancestep.y[qn, frame], gMaxY);
            gMaxZ = Mathf.Max(dancestep.z[qn, frame], gMaxZ);
        }
        // Bounds are padded by the larger of 5% of the span and 3 units. A span of 0..40 pads by 3
        // to give -3..43, and a span of 100 pads by 5. Data z is used as Unity y here.
        leftBottomPos.x = gMinX - Mathf.Max(Mathf.Abs(gMaxX - gMinX) * 0.05f, 3.0f);
        leftBottomPos.y = gMinZ - Mathf.Max(Mathf.Abs(gMaxZ - gMinZ) * 0.05f, 3.0f);
        leftBottomPos.z = gMinY - Mathf.Max(Mathf.Abs(gMaxY - gMinY) * 0.05f, 3.0f);

        rightTopPos.x = gMaxX + Mathf.Max(Mathf.Abs(gMaxX - gMinX) * 0.05f, 3.0f);
        rightTopPos.y = gMaxZ + Mathf.Max(Mathf.Abs(gMaxZ - gMinZ) * 0.05f, 3.0f);
        rightTopPos.z = gMaxY + Mathf.Max(Mathf.Abs(gMaxY - gMinY) * 0.05f, 3.0f);
    }

    public void PlayHandler()
    {
        if (start)
        {
            start = false;
            buttonPlay.image.sprite = Resources.Load<Sprite>("UI/play");
        }
        else
        {
            start = true;
            // Back-dates the start so playback resumes at the current frame: frame 90 at 30 fps
            // puts timeStart 3 s before now.
            timeStart = Time.realtimeSinceStartup - frame / dancestepFps;
            buttonPlay.image.sprite = Resources.Load<Sprite>("UI/stop");
        }
    }

    public void LoadDancestep(string json)
    {
        try
        {
            UnityEngine.Debug.Log("DeserializeObject");
            // Replaces the shared data before rebuilding. A parse error is only logged, and the
            // previous objects and data stay in place.
            dancestep = Newtonsoft.Json.JsonConvert.DeserializeObject<Dancestep>(json);
            StartCoroutine(LoadDancestepBase());
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.LogException(e);
        }
    }

    public void LoadHandler()
    {
    }
    public void LoadFile(string path)
    {
        // Rebuilds the scene from the dancestep already in memory; path is not read.
        StartCoroutine(LoadDancestepBase());
    }

    public IEnumerator LoadDancestepBase()
    {
        UnityEngine.Debug.Log("LoadDancestepBase");
        // Shows the progress panel and waits one frame so that it is drawn before the slow work
        // starts.
        MainSliderPanel.SetActive(true);
        yield return null;

        //Load
        toast.text = "";
        scrollbar.value = 1f;
        drawRectangle = false;
        // Clearing load stops Update from playing or reading the data while it is being replaced.
        load = false;
        // The first dimension counts objects and the second counts frames, for every per-frame
        // array.
        totals = dancestep.x.GetLength(0);
        points = dancestep.x.GetLength(1);
        // Missing yaw or ctr data becomes all zeros, meaning no rotation and no flips.
        if (dancestep.yaw == null)
        {
            dancestep.yaw = new int[totals, points];
        }
        if (dancestep.ctr == null)
        {
            dancestep.ctr = new byte[totals, points];
        }
        flipBusy = new bool[totals];
        // The main slider acts as a progress bar here, counting created objects from 0 to
        // totals-1.
        MainSlider.minValue = 0f;
        MainSlider.value = MainSlider.minValue;
        MainSlider.maxValue = totals - 1;
        yield return null;

        //ファイル処理中のステータス表示
        System.DateTime timeLast = System.DateTime.Now;
        UnityEngine.Debug.Log("totals:" + totals + " points:" + points);
        float x_max, x_min, y_max, y_min, z_max, z_min;
        Vector3 v;

        // Objects from a previous load are destroyed before the lists are cleared, so indices
        // start again at 0.
        foreach (GameObject go in sphereList)
        {
            Destroy(go);
        }
        sphereList.Clear();
        materialList.Clear();
        frame = 0;
        frameLast = 0;
        if (load == false)
        {
            for (int qn = 0; qn < totals; qn++)
            {
                GameObject obj;
                obj = Instantiate(HaloSphere, Drones.transform);
                obj.GetComponent<Toggle>().enabled=false;
                if (QuadLabelToggle.isOn)
                {
                    obj.GetComponentInChildren<TMPro.TextMeshPro>().text = qn.ToString();
                }
                else
                {
                    obj.GetComponentInChildren<TMPro.TextMeshPro>().text = "";
                }
                // The starting position reads frame index 1, so the data needs at least two
                // frames.
                obj.transform.position = new Vector3(dancestep.x[qn, 1], dancestep.z[qn, 1], dancestep.y[qn, 1]);
                Material material = new Material(Shader.Find("UI/Default"));
                obj.GetComponent<Renderer>().material = material;
                obj.name = qn.ToString();
                sphereList.Add(obj);
                materialList.Add(material);

                // Yields at most about once per wall-clock second, updating progress without
                // pausing after every object.
                if ((System.DateTime.Now - timeLast).TotalSeconds > 1)
                {
                    MainSlider.value = qn;
                    timeLast = System.DateTime.Now;
                    yield return null;
                }
            }
        }
        x_max = MaxArray(dancestep.x);
        x_min = MinArray(dancestep.x);
        y_max = MaxArray(dancestep.y);
        y_min = MinArray(dancestep.y);
        z_max = MaxArray(dancestep.z);
        z_min = MinArray(dancestep.z);

        // The span is at least 2, so the camera distance below is at least 8. For spans of 10, 6
        // and 4 the camera z is -40.
        var maxlen = Mathf.Max(new float[]{x_max - x_min, y_max - y_min, z_max - z_min, 2.0f});
        // Centres the stage under the data's x and y midpoints, offset from its original position.
        stage.transform.position = new Vector3(stageInitPos.x + (x_max + x_min) / 2, stageInitPos.y, stageInitPos.z + (y_max + y_min) / 2);
        v = transform.position;
        v.y = z_max / 2;
        v.z = Mathf.Min(-(maxlen) * 4f, -2f);
        v.x = (x_max + x_min) / 2;

        camera.transform.position = v;
        transform.rotation = Quaternion.Euler(0, 0, 0);
        cameraPos = camera.transform.position;
        //カメラのステータスを初期化

        //故開始
        start = false;
        load = true;
        // With start forced to false, PlayHandler turns playback on from frame 0 right after
        // loading.
        PlayHandler();

        MainSliderPanel.SetActive(false);
        TotalText.text = totals + "[0]";
        selectedCnt = 0;

        //移動可能範囲の着色オブジェクトのプロパティー更新
        RangeCube.transform.position = new Vector3((x_max+x_min) / 2, (z_max+z_min+.2f) / 2, (y_max + y_min) / 2);
        RangeCube.transform.localScale = new Vector3(x_max - x_min+BoldSizeSlider.value*3.7f+.2f, z_max - z_min+BoldSizeSlider.value * .7f+.2f, y_max - y_min+BoldSizeSlider.value * 3.7f +.2f);
    }


    public void FastHandler()
    {
        // Doubling is capped at 120: 30 goes to 60, then 120, then stays at 120. timeStart is
        // re-based so the current frame is kept at the new rate.
        dancestepFps *= 2;
        if (dancestepFps > 120)
        {
            dancestepFps = 120;
        }
        timeStart = Time.realtimeSinceStartup - frame / dancestepFps;
    }

    public void SlowHandler()
    {
        // Halving has a floor of 15; re-basing timeStart keeps the current frame.
        dancestepFps /= 2;
        if (dancestepFps < 15)
        {
            dancestepFps = 15;
        }
        timeStart = Time.realtimeSinceStartup - frame / dancestepFps;
    }

    /// <summary>
    /// Reads x[0,0] first, so the array needs at least one element. foreach visits every element of
    /// a 2D array in row-major order.
    /// </summary>
    public static float MaxArray(float[,] x)
    {
        float ret;
        ret = x[0, 0];
        foreach (float i1 in x)
        {
            if (ret < i1)
            {
                ret = i1;
            }
        }
        return ret;
    }

    public static float MinArray(float[,] x)
    {
        float ret;
        ret = x[0, 0];
        foreach (float i1 in x)
        {
            if (ret > i1)
            {
                ret = i1;
            }
        }
        return ret;
    }
    /// <summary>
    /// カメラを回転させる
    /// </summary>
    public void RotateHandler()
    {
        // Mirrors the position through z = 0 and turns 180 degrees about the vertical axis, giving
        // the opposite view. cameraPos is updated to the new position.
        Vector3 v = transform.position;
        v.z = -v.z;
        transform.position = v;
        transform.Rotate(new Vector3(0, 180, 0));
        cameraPos = transform.position;
    }
    /// <summary>
    /// メイン画面へのトーストの表示
    /// </summary>
    public void MainToastShow(string str)
    {
        toastTimeLast = Time.realtimeSinceStartup;
        MainToast.enabled = true;
        MainToast.text = str;
    }


    private void ScaleTexture(Texture2D source, int targetWidth, int targetHeight, string savePath)
    {
        Texture2D result = new Texture2D(targetWidth, targetHeight, TextureFormat.ARGB32, false);

        // Samples the source with GetPixelBilinear at normalised coordinates, so any source size
        // maps onto the target size. The result is encoded as JPG and written to savePath,
        // replacing any existing file.
        for (int i = 0; i < result.height; ++i)
        {
            for (int j = 0; j < result.width; ++j)
            {
                Color newColor = source.GetPixelBilinear(j / (float)result.width, i / (float)result.height);
                result.SetPixel(j, i, newColor);
            }
        }

        result.Apply();
        var binaryData = result.EncodeToJPG();

        File.WriteAllBytes(savePath, binaryData);
    }

    private IEnumerator ExportDancestepThread()
    {
        yield return null;
    }

    /// <summary>
    /// Compares every pair once at the current frame: 100 objects give 4950 pairs. If the text does
    /// not parse, the previous threshold is kept.
    /// </summary>
    public void Collision()
    {
        float dist;
        bool[] isCollision=new bool[totals];
        if (float.TryParse(CollisionDistInputField.text, out float cm))
        {
            collisionDist = cm / 100;
        }
        for (int i = 0; i < totals - 1; i++)
        {
            for (int j = i + 1; j < totals; j++)
            {
                Vector3 posi = new Vector3(dancestep.x[i, frame], dancestep.z[i, frame], dancestep.y[i, frame]);
                Vector3 posj = new Vector3(dancestep.x[j, frame], dancestep.z[j, frame], dancestep.y[j, frame]);
                dist = Vector3.Distance(posi, posj);
                // A close pair marks both members; each object's "Cylinder" child is then shown or
                // hidden from its mark.
                if (dist <= collisionDist)
                {
                    isCollision[i]= true;
                    isCollision[j]= true;
                }
            }
        }
        for (int i = 0; i < totals; i++)
        {
            if (isCollision[i])
            {
                sphereList[i].transform.Find("Cylinder").gameObject.SetActive(true);
            }
            else
            {
                sphereList[i].transform.Find("Cylinder").gameObject.SetActive(false);
            }
            isCollision[i] = false;
        }
    }

    IEnumerator ElrilorFlip(int qn, int direction, Transform transform)
    {
        // The busy flag makes UpdatePosRgb leave this object's yaw alone and start no new flip
        // until this one ends.
        flipBusy[qn] = true;

        Vector3 start = transform.eulerAngles;

        const float costTime = 0.5f;

        Vector3 axis = Vector3.zero;
        switch (direction)
        {
            case 1: axis = Vector3.right; break;
            case 2: axis = Vector3.left; break;
            case 3: axis = Vector3.forward; break;
            case 4: axis = Vector3.back; break;
        }


        var tStart = Time.realtimeSinceStartup;
        var last = tStart;
        // Rotates about a local axis at 720 degrees per second for 0.5 s, about one full turn. The
        // amount depends on frame timing, so the saved angles are restored at the end.
        while (Time.realtimeSinceStartup <= tStart + costTime)
        {
            var now = Time.realtimeSinceStartup;
            transform.Rotate(axis, flipSpeed * (now - last));
            last = now;

            yield return null;
        }


        transform.eulerAngles = start;


        flipBusy[qn] = false;
    }


    /// <summary>
    /// Static so that the static OnPostRender can read the drag start, material and flag.
    /// </summary>
    public static Vector3 mouseStart = Vector3.zero;
    public static Material rectMat = null;
    public static bool drawRectangle = false;
    public static Color rectColor = Color.green;

    /// <summary>
    /// Padded bounds in Unity axes, written at the end of each UpdatePosRgb call.
    /// </summary>
    Vector3 leftBottomPos = Vector3.zero;
    Vector3 rightTopPos = Vector3.zero;
}
