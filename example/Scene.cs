// Elrilor's scene, as the Unity scene would hold it: every component of src/ on its object, fields wired.
// The start (Program) and the tests build it with Build(); Start runs in the order the objects are made here.
using System;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class ElrilorScene
{
    /// <summary>
    /// Parenting passes worldPositionStays false, so the new object keeps its local values under
    /// the parent; a null parent leaves it at the scene root.
    /// </summary>
    static GameObject Make(string name, Transform parent, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.SetParent(parent, false);
        return go;
    }

    // A UI object centred at (x, y) in screen pixels, w by h.
    static GameObject Ui(string name, Transform parent, float x, float y, float w, float h, params Type[] components)
    {
        // RectTransform goes first in the component list so the object's transform is a
        // RectTransform, which the cast below needs.
        var go = Make(name, parent, components.Prepend(typeof(RectTransform)).ToArray());
        // The position is set after parenting and is a world position, so (x, y) stay screen
        // pixels whatever the parent is.
        go.transform.position = new Vector3(x, y, 0);
        ((RectTransform)go.transform).rect = new Rect(-w / 2, -h / 2, w, h);
        return go;
    }

    /// <summary>
    /// With the defaults the control is 100 by 30, centred on the screen origin (0, 0); the caller
    /// gets the T component, not the GameObject.
    /// </summary>
    static T Ui<T>(string name, Transform parent, float x = 0, float y = 0, float w = 100, float h = 30) where T : Component =>
        Ui(name, parent, x, y, w, h, typeof(T)).GetComponent<T>();

    static Text Label(Transform parent, string key)
    {
        var text = Ui<Text>("Label", parent);
        var label = text.gameObject.AddComponent<SetTextByLanguageType>();
        // The label's key is a non-public field, so it is written by reflection; if the field is
        // renamed or removed, GetField returns null and SetValue throws NullReferenceException.
        typeof(SetTextByLanguageType).GetField("key", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(label, key);
        return text;
    }

    /// <summary>
    /// Passing no key makes a toggle with no label child, as for the Dmode and Pos toggles of the
    /// graph panel.
    /// </summary>
    static Toggle Toggle(Transform parent, string name, bool isOn, string key = null)
    {
        var toggle = Ui<Toggle>(name, parent);
        toggle.isOn = isOn;
        if (key != null)
            Label(toggle.transform, key);
        return toggle;
    }

    /// <summary>
    /// Min and max are set before the value because Unity clamps a slider's value to its range: set
    /// first, the HaloScale default of 3 would be clamped to 1 by the 0..1 default range.
    /// </summary>
    static Slider Slider(Transform parent, string name, float min, float max, float value)
    {
        var slider = Ui<Slider>(name, parent);
        slider.minValue = min;
        slider.maxValue = max;
        slider.value = value;
        return slider;
    }

    /// <summary>
    /// Every button is 60 by 30, with an Image for its graphic; without x and y it sits at the
    /// screen origin.
    /// </summary>
    static Button Button(Transform parent, string name, float x = 0, float y = 0) =>
        Ui(name, parent, x, y, 60, 30, typeof(Image), typeof(Button)).GetComponent<Button>();

    public static void Build()
    {
        // Made first, so its Awake and Start come before those of every other object.
        Make("LanguageManager", null, typeof(LanguageManager));

        // The camera and the 3D world
        var cameraObject = Make("ElrilorPlayer", null, typeof(Camera), typeof(ElrilorPlayer), typeof(GridHandler));
        // Camera.main finds the camera by this tag.
        cameraObject.tag = "MainCamera";
        cameraObject.transform.position = new Vector3(0, 5, -20);
        var camera = cameraObject.GetComponent<Camera>();
        var drones = Make("Drones", null);
        var stage = Make("Stage", null, typeof(Renderer));
        var plane = Make("Plane", null, typeof(Renderer));
        var rangeCube = Make("RangeCube", null, typeof(Renderer));
        var pointLight = Make("PointLight", null, typeof(Light));
        Make("SpotLight", null, typeof(Light), typeof(SpotLightRatate));
        Make("Tools", null, typeof(IMG2Sprite), typeof(FileListItemInstance), typeof(IniFileHandler));
        Make("Server", null, typeof(Server), typeof(MessageHandler));

        // HaloSphere is a prefab template handed to the player, so it gets no calls and is not
        // found itself; its Sphere and Cylinder children start inactive.
        var haloSphere = PlayerLoop.MakePrefab(Make("HaloSphere", null, typeof(Renderer), typeof(Light), typeof(LensFlare), typeof(Toggle)));
        Make("Sphere", haloSphere.transform, typeof(Renderer)).SetActive(false);
        Make("Cylinder", haloSphere.transform, typeof(Renderer)).SetActive(false);
        Make("Label", haloSphere.transform, typeof(TextMeshPro), typeof(ForwardToCamare));
        var body = Make("Body", haloSphere.transform);
        // Propellers alternate direction: 0 and 2 are clockwise, 1 and 3 are not.
        for (int i = 0; i < 4; i++)
            Make("Propeller" + i, body.transform, typeof(PropellerManager)).GetComponent<PropellerManager>().clockwise = i % 2 == 0;

        // The car is a template as well; CarsManager receives it as CarPrefab.
        var car = PlayerLoop.MakePrefab(Make("Car", null, typeof(Renderer), typeof(CarAutoGo)));
        Make("LightL", car.transform, typeof(Light));
        Make("LightR", car.transform, typeof(Light));
        Make("Cars", null, typeof(CarsManager)).GetComponent<CarsManager>().CarPrefab = car;

        // The screen
        var canvas = Ui("Canvas", null, 960, 540, 1920, 1080).transform;
        // View3D spans y 100..1080 (590 ± 490), leaving the bottom 100 pixels for PlayPanel, which
        // spans y 0..100 (50 ± 50).
        var view = Ui("View3D", canvas, 960, 590, 1920, 980, typeof(MouseAreaHandler));
        // MainText and MinDistText get tags, but neither is assigned to any field here.
        Ui<Text>("MainText", canvas).gameObject.tag = "MainText";
        var minDistText = Ui<Text>("MinDistText", canvas);
        minDistText.gameObject.tag = "MinDistText";
        var rangeStatusText = Ui<Text>("RangeStatusText", canvas);
        var timeText = Ui<Text>("TimeText", canvas);
        var totalTimeText = Ui<Text>("TotalTimeText", canvas);
        var totalText = Ui<Text>("TotalText", canvas);
        var mainToast = Ui<Text>("MainToast", canvas);
        var toast = Ui<TextMeshProUGUI>("SelectionToast", canvas);
        Ui<Text>("Title", canvas).gameObject.AddComponent<NonBreakingSpaceTextComponent>();
        var scrollbar = Ui<Scrollbar>("Scrollbar", canvas);

        var playPanel = Ui("PlayPanel", canvas, 960, 50, 1920, 100, typeof(PlayAreaHandler)).transform;
        Button(playPanel, "PlayButton", 60, 50);
        Button(playPanel, "FastButton", 130, 50);
        Button(playPanel, "SlowButton", 200, 50);
        // The MainSlider tag goes on the playback slider, while player.MainSlider below is given
        // the loading slider: they are two different objects.
        Slider(playPanel, "PlaybackSlider", 0, 1, 0).gameObject.tag = "MainSlider";
        var loadFileButton = Button(playPanel, "LoadFileButton");
        var moveOrScaleButton = Button(playPanel, "MoveOrScaleButton");
        var rotateButton = Button(playPanel, "RotateButton");
        var moveButton = Button(playPanel, "MoveButton", 270, 50);
        var mainSliderPanel = Ui("MainSliderPanel", canvas, 960, 540, 600, 40);
        var loadingSlider = Slider(mainSliderPanel.transform, "LoadingSlider", 0, 1, 0);
        // The panel is deactivated after its slider is made, so it and the loading slider get no
        // Awake or Start until something activates it.
        mainSliderPanel.SetActive(false);

        // System setup
        var setupPanel = Ui("SystemSetupPanel", canvas, 300, 600, 500, 800).transform;
        var frameStatus = Toggle(setupPanel, "FrameStatusToggle", true, "FrameStatus");
        var rangeStatus = Toggle(setupPanel, "RangeStatusToggle", true, "RangeStatus");
        var quadLabel = Toggle(setupPanel, "QuadLabelToggle", false, "QuadLabel");
        var grid = Toggle(setupPanel, "GridToggle", true, "Grid");
        var play = Toggle(setupPanel, "PlayToggle", true, "Play");
        var posStatus = Toggle(setupPanel, "PosStatusToggle", false, "PosStatus");
        var posRange = Toggle(setupPanel, "PosRangeToggle", false, "PosRange");
        var stageToggle = Toggle(setupPanel, "StageToggle", true, "Stage");
        // Each slider is given min, max and default; BoldSize, for example, runs from 0.1 to 2 and
        // starts at 0.5.
        var boldSize = Slider(setupPanel, "BoldSizeSlider", 0.1f, 2f, 0.5f);
        var haloScale = Slider(setupPanel, "HaloScaleSlider", 1f, 10f, 3f);
        var colorScale = Slider(setupPanel, "ColorScaleSlider", 0f, 2f, 1f);
        var pointLightSlider = Slider(setupPanel, "PointLightSlider", 0f, 1f, 0.5f);
        var brightness = Slider(setupPanel, "BrightnessSlider", 0f, 1f, 0.5f);
        var collisionDist = Ui<InputField>("CollisionDistInputField", setupPanel);
        Label(collisionDist.transform, "CollisionDist");
        var languageSelect = Ui("LanguageSelect", setupPanel, 300, 250, 200, 30, typeof(LanguageSelect));
        var dropdown = Ui<Dropdown>("Dropdown", languageSelect.transform);
        // Options are indexed in this order: 0 English, 1 simplified Chinese, 2 traditional
        // Chinese.
        dropdown.options.AddRange(new[] { "English", "中文", "繁體中文" }.Select(o => new Dropdown.OptionData(o)));
        // The caption starts with the text of option 0.
        Ui<Text>("Label", dropdown.transform).text = "English";

        // What only the scene wires: the status toggles show their texts.
        frameStatus.onValueChanged.AddListener(on => { timeText.gameObject.SetActive(on); totalTimeText.gameObject.SetActive(on); });
        rangeStatus.onValueChanged.AddListener(on => rangeStatusText.gameObject.SetActive(on));

        var player = cameraObject.GetComponent<ElrilorPlayer>();
        // The player shares several controls with other objects: the five sliders,
        // CollisionDistInputField and QuadLabelToggle also go to SystemSetupHandler, and TotalText
        // also goes to PositionListHandler.
        player.camera = camera;
        player.stage = stage;
        player.scrollbar = scrollbar;
        player.HaloSphere = haloSphere;
        player.BoldSizeSlider = boldSize;
        player.HaloScaleSlider = haloScale;
        player.ColorScaleSlider = colorScale;
        player.BrightnessSlider = brightness;
        player.PointLightSlider = pointLightSlider;
        player.MainToast = mainToast;
        // The player's MainSlider and MainSliderPanel are the loading slider and its hidden panel.
        player.MainSlider = loadingSlider;
        player.MainSliderPanel = mainSliderPanel;
        player.CollisionDistInputField = collisionDist;
        player.PointLight = pointLight;
        player.QuadLabelToggle = quadLabel;
        player.TotalText = totalText;
        player.Drones = drones;
        player.RangeCube = rangeCube;
        player.toast = toast;
        player.TimeText = timeText;
        player.TotalTimeText = totalTimeText;
        player.buttonLoadFile = loadFileButton;
        player.buttonMoveOrScale = moveOrScaleButton;
        player.buttonRotate = rotateButton;
        player.MouseAreaPanel = view;

        // GridHandler sits on the camera's object, where Unity sends camera messages such as
        // OnPostRender.
        var gridHandler = cameraObject.GetComponent<GridHandler>();
        // Shader.Find returns null when no shader has that name.
        gridHandler.shader = Shader.Find("Hidden/Internal-Colored");
        gridHandler.camera = camera;
        gridHandler.GridToggle = grid;

        // CameraHandler gets the setup panel's GameObject and the MoveButton from the play panel.
        var cameraHandler = Make("CameraHandler", null, typeof(CameraHandler)).GetComponent<CameraHandler>();
        cameraHandler.camera = camera;
        cameraHandler.MoveButton = moveButton;
        cameraHandler.SystemSetupPanel = setupPanel.gameObject;
        cameraHandler.rotateSpeed = 1f;

        // Position list
        var scrollPanel = Ui("ScrollPanel", canvas, 1770, 590, 300, 800).transform;
        var posScrollList = Ui("PosScrollList", scrollPanel, 1770, 590, 300, 800);
        var handle = Ui("Handle", scrollPanel, 1910, 590, 20, 800);
        // The list item is a template that has no parent; PositionListHandler receives it with a
        // Text child and a Button child.
        var item = PlayerLoop.MakePrefab(Ui("PosListItem", null, 1770, 590, 300, 30));
        Ui<TextMeshProUGUI>("Text", item.transform);
        Button(item.transform, "Button");
        var positionList = Make("PositionList", null, typeof(PositionListHandler)).GetComponent<PositionListHandler>();
        positionList.PosListItemPrefab = item;
        positionList.PosScrollList = posScrollList;
        // This cast holds because Ui put a RectTransform on the scroll panel.
        positionList.scrollRect = (RectTransform)scrollPanel;
        positionList.Handle = handle;
        positionList.PositionStatusToggle = posStatus;
        positionList.TotalText = totalText;

        // Graphs
        var graph = Ui("Graph", canvas, 960, 540, 10, 10, typeof(DancestepInfo)).GetComponent<DancestepInfo>();
        graph.InfoButton = Button(graph.transform, "GraphInfoButton");
        graph.GraphPanel = Ui("GraphPanel", graph.transform, 960, 540, 800, 400);
        var graphPanel = graph.GraphPanel.transform;
        graph.image = Ui<Image>("GraphImage", graphPanel, 960, 540, 400, 200);
        graph.SelectionText = Ui<Text>("SelectionText", graphPanel);
        graph.text = Ui<Text>("RangeText", graphPanel);
        graph.InfoText = Ui<Text>("InfoText", graphPanel);
        graph.VxyToggle = Toggle(graphPanel, "VxyToggle", false, "Vxy");
        graph.VzToggle = Toggle(graphPanel, "VzToggle", false, "Vz");
        graph.VxToggle = Toggle(graphPanel, "VxToggle", false, "Vx");
        graph.VyToggle = Toggle(graphPanel, "VyToggle", false, "Vy");
        graph.AxToggle = Toggle(graphPanel, "AxToggle", false, "Ax");
        graph.AyToggle = Toggle(graphPanel, "AyToggle", false, "Ay");
        graph.AzToggle = Toggle(graphPanel, "AzToggle", false, "Az");
        graph.MinDistToggle = Toggle(graphPanel, "MinDistToggle", false, "MinDist");
        // These four toggles have no label.
        graph.DmodeToggle = Toggle(graphPanel, "DmodeToggle", false);
        graph.PosxToggle = Toggle(graphPanel, "PosxToggle", false);
        graph.PosyToggle = Toggle(graphPanel, "PosyToggle", false);
        graph.PoszToggle = Toggle(graphPanel, "PoszToggle", false);

        // Licence login
        var account = Ui("Account", canvas, 960, 540, 10, 10, typeof(AccoutManager)).GetComponent<AccoutManager>();
        account.LoginPanel = Ui("LoginPanel", account.transform, 960, 540, 600, 400);
        var loginPanel = account.LoginPanel.transform;
        account.UserInputField = Ui<InputField>("UserInputField", loginPanel);
        account.KeyInputField = Ui<InputField>("KeyInputField", loginPanel);
        account.LoginButton = Button(loginPanel, "LoginButton");
        Label(account.LoginButton.transform, "Login");
        account.ToastText = Ui<Text>("LoginToast", loginPanel);
        account.ActivationStatusText = Ui<Text>("ActivationStatusText", loginPanel);
        account.MacAddrText = Ui<Text>("MacAddrText", loginPanel);

        // Dialog, shown by whoever needs it
        var dialog = Ui("Dialog", canvas, 960, 540, 400, 200, typeof(DialogManager)).GetComponent<DialogManager>();
        dialog.YesButton = Button(dialog.transform, "YesButton");
        dialog.CancelButton = Button(dialog.transform, "CancelButton");
        dialog.TitleText = Ui<Text>("TitleText", dialog.transform);
        dialog.ContentText = Ui<Text>("ContentText", dialog.transform);
        // Being inactive, the dialog gets no Awake or Start until it is first activated.
        dialog.gameObject.SetActive(false);

        // Settings restore after ElrilorPlayer and LanguageSelect have started.
        var setup = Make("SystemSetup", null, typeof(SystemSetupHandler)).GetComponent<SystemSetupHandler>();
        // SystemSetupHandler receives the same slider, toggle and input field objects that the
        // player, the grid, the position list and the graph were given above, so a value restored
        // here is the one those components see.
        setup.BoldSizeSlider = boldSize;
        setup.HaloScaleSlider = haloScale;
        setup.ColorScaleSlider = colorScale;
        setup.PointLightSlider = pointLightSlider;
        setup.BrightnessSlider = brightness;
        setup.FrameStatusToggle = frameStatus;
        setup.RangeStatusToggle = rangeStatus;
        setup.QuadLabelToggle = quadLabel;
        setup.GridToggle = grid;
        setup.PlayToggle = play;
        setup.PosStatusToggle = posStatus;
        setup.PosRangeToggle = posRange;
        setup.StageToggle = stageToggle;
        setup.PlayPanel = playPanel.gameObject;
        setup.ScrollPanel = scrollPanel.gameObject;
        setup.RangeCube = rangeCube;
        setup.LanguageSelectDropdown = dropdown;
        setup.CollisionDistInputField = collisionDist;
        setup.Stage = stage;
        setup.Plane = plane;

        // The menu starts last: it hides the panels whose controls have started.
        var menu = Ui("Menu", canvas, 100, 1050, 200, 40, typeof(MenuPanelHandler)).GetComponent<MenuPanelHandler>();
        // MenuPanel is the menu's own object; InfoPanel is made directly under the canvas, not
        // under the menu.
        menu.MenuPanel = menu.gameObject;
        menu.SystemSetupPanel = setupPanel.gameObject;
        menu.InfoPanel = Ui("InfoPanel", canvas, 960, 540, 800, 600, typeof(Image));
        menu.SystemSetupButton = Button(menu.transform, "SystemSetupButton");
        Label(menu.SystemSetupButton.transform, "SystemSetup");
        menu.InfoButton = Button(menu.transform, "InfoButton");
        Label(menu.InfoButton.transform, "Info");
    }
}
