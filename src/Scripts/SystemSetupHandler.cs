/*
 * Binds the settings panel controls to the shared ini configuration. For each setting, Start
 * pushes a stored value into its control. A missing key is filled from the control's current value
 * and marks the file for saving, so startup writes the file once at most. Derived objects are
 * switched and change listeners attached only afterwards, so loading values into controls triggers
 * no saves. After that, every change writes its key and saves the whole file, and the G key flips
 * the grid toggle.
 */
using SharpConfig;
using UnityEngine;
using UnityEngine.UI;

public class SystemSetupHandler : MonoBehaviour {
    public static float distDynamicMin = 0.5f;

    public string CONFIG_PATH;
    /// <summary>
    /// Configuration object from IniFileHandler; every listener writes into it before asking
    /// IniFileHandler to save.
    /// </summary>
    private Configuration iniFile;

    public Slider BoldSizeSlider;
    public Slider HaloScaleSlider;
    public Slider ColorScaleSlider;

    public Toggle FrameStatusToggle;
    public Toggle RangeStatusToggle;
    public Toggle QuadLabelToggle;
    public Toggle GridToggle;
    public Toggle PlayToggle;
    public Toggle PosStatusToggle;
    public Toggle PosRangeToggle;
    public Toggle StageToggle;

    public GameObject PlayPanel;
    public GameObject ScrollPanel;
    public GameObject RangeCube;

    public Slider PointLightSlider;
    public Slider BrightnessSlider;

    public Dropdown LanguageSelectDropdown;

    public InputField CollisionDistInputField;

    public GameObject Stage;
    public GameObject Plane;

    // Start is called before the first frame update
    void Start() {
        bool iniNeedSave = false;

        //read ini file
        iniFile = IniFileHandler.GetIniFile();
        CONFIG_PATH = IniFileHandler.CONFIG_PATH;

        //Init value
        if (iniFile["Options"].Contains("LanguageSelect")) {
            // Stored as the dropdown index (0 Eng, 1 Chn, 2 TChn), matching the switch further
            // down.
            LanguageSelectDropdown.value = iniFile["Options"]["LanguageSelect"].IntValue;
        } else {
            // For a missing key, the control's editor-set value becomes the stored default; a
            // fresh file gets LanguageSelect equal to the dropdown's initial index.
            iniFile["Options"]["LanguageSelect"].IntValue = LanguageSelectDropdown.value;
            iniNeedSave = true;
        }


        if (iniFile["Options"].Contains("FrameStatus")) {
            FrameStatusToggle.isOn = iniFile["Options"]["FrameStatus"].BoolValue;
        } else {
            iniFile["Options"]["FrameStatus"].BoolValue = FrameStatusToggle.isOn;
            iniNeedSave = true;
        }

        if (iniFile["Options"].Contains("RangeStatus")) {
            RangeStatusToggle.isOn = iniFile["Options"]["RangeStatus"].BoolValue;
        } else {
            iniFile["Options"]["RangeStatus"].BoolValue = RangeStatusToggle.isOn;
            iniNeedSave = true;
        }

        if (iniFile["Options"].Contains("QuadLabel")) {
            QuadLabelToggle.isOn = iniFile["Options"]["QuadLabel"].BoolValue;
        } else {
            iniFile["Options"]["QuadLabel"].BoolValue = QuadLabelToggle.isOn;
            iniNeedSave = true;
        }

        if (iniFile["Options"].Contains("Grid")) {
            GridToggle.isOn = iniFile["Options"]["Grid"].BoolValue;
        } else {
            iniFile["Options"]["Grid"].BoolValue = GridToggle.isOn;
            iniNeedSave = true;
        }

        if (iniFile["Options"].Contains("Play")) {
            PlayToggle.isOn = iniFile["Options"]["Play"].BoolValue;
        } else {
            iniFile["Options"]["Play"].BoolValue = PlayToggle.isOn;
            iniNeedSave = true;
        }

        if (iniFile["Options"].Contains("PosStatus")) {
            PosStatusToggle.isOn = iniFile["Options"]["PosStatus"].BoolValue;
        } else {
            iniFile["Options"]["PosStatus"].BoolValue = PosStatusToggle.isOn;
            iniNeedSave = true;
        }

        if (iniFile["Sphere"].Contains("BoldSize")) {
            // A stored value outside the slider's range is clamped by the slider when assigned.
            BoldSizeSlider.value = iniFile["Sphere"]["BoldSize"].FloatValue;
        } else {
            iniFile["Sphere"]["BoldSize"].FloatValue = BoldSizeSlider.value;
            iniNeedSave = true;
        }

        if (iniFile["Sphere"].Contains("HaloScale")) {
            HaloScaleSlider.value = iniFile["Sphere"]["HaloScale"].FloatValue;
        } else {
            iniFile["Sphere"]["HaloScale"].FloatValue = HaloScaleSlider.value;
            iniNeedSave = true;
        }

        if (iniFile["Sphere"].Contains("ColorScale")) {
            ColorScaleSlider.value = iniFile["Sphere"]["ColorScale"].FloatValue;
        } else {
            iniFile["Sphere"]["ColorScale"].FloatValue = ColorScaleSlider.value;
            iniNeedSave = true;
        }

        if (iniFile["Sphere"].Contains("PointLight")) {
            PointLightSlider.value = iniFile["Sphere"]["PointLight"].FloatValue;
        } else {
            iniFile["Sphere"]["PointLight"].FloatValue = PointLightSlider.value;
            iniNeedSave = true;
        }
        if (iniFile["Sphere"].Contains("Brightness")) {
            BrightnessSlider.value = iniFile["Sphere"]["Brightness"].FloatValue;
        } else {
            iniFile["Sphere"]["Brightness"].FloatValue = BrightnessSlider.value;
            iniNeedSave = true;
        }

        if (iniFile["Params"].Contains("CollisionDist")) {
            CollisionDistInputField.text = iniFile["Params"]["CollisionDist"].FloatValue.ToString();
        } else {
            // float.Parse throws on text that is not a number, so the input field's initial text
            // must hold one when the key is missing.
            iniFile["Params"]["CollisionDist"].FloatValue = float.Parse(CollisionDistInputField.text);
            iniNeedSave = true;
        }

        if (iniFile["Options"].Contains("PosRange")) {
            PosRangeToggle.isOn = iniFile["Options"]["PosRange"].BoolValue;
        } else {
            iniFile["Options"]["PosRange"].BoolValue = PosRangeToggle.isOn;
            iniNeedSave = true;
        }

        if (iniFile["Options"].Contains("Stage")) {
            StageToggle.isOn = iniFile["Options"]["Stage"].BoolValue;
        } else {
            iniFile["Options"]["Stage"].BoolValue = StageToggle.isOn;
            iniNeedSave = true;
        }

        // Stage and Plane are kept mutually exclusive; the Stage listener below repeats the same
        // branch.
        if (StageToggle.isOn) {
            Stage.SetActive(true);
            Plane.SetActive(false);
        } else {
            Stage.SetActive(false);
            Plane.SetActive(true);
        }

        // Only the code string is set here; this method does not reload the string table.
        switch (LanguageSelectDropdown.value) {
            case 0:
                LanguageManager.Lang = "Eng";
                break;
            case 1:
                LanguageManager.Lang = "Chn";
                break;
            case 2:
                LanguageManager.Lang = "TChn";
                break;
        }
        //需要改ini文件的话就保存ini文件
        if (iniNeedSave) {
            IniFileHandler.SaveIniFile();
        }

        //Init
        PlayPanel.SetActive(PlayToggle.isOn);
        // Like PlayPanel above, the scroll panel and range cube are set from the loaded values
        // here, because their listeners are attached only afterwards.
        ScrollPanel.SetActive(PosStatusToggle.isOn);
        RangeCube.SetActive(PosRangeToggle.isOn);

        //onValueChanged event
        FrameStatusToggle.onValueChanged.AddListener((bool b) => {
            iniFile["Options"]["FrameStatus"].BoolValue = FrameStatusToggle.isOn;
            IniFileHandler.SaveIniFile();
        });
        RangeStatusToggle.onValueChanged.AddListener((bool b) => {
            iniFile["Options"]["RangeStatus"].BoolValue = RangeStatusToggle.isOn;
            IniFileHandler.SaveIniFile();
        });
        QuadLabelToggle.onValueChanged.AddListener((bool b) => {
            iniFile["Options"]["QuadLabel"].BoolValue = QuadLabelToggle.isOn;
            IniFileHandler.SaveIniFile();
        });

        GridToggle.onValueChanged.AddListener((bool b) => {
            iniFile["Options"]["Grid"].BoolValue = GridToggle.isOn;
            IniFileHandler.SaveIniFile();
        });

        // Play, PosStatus and PosRange also show or hide their matching object before saving.
        PlayToggle.onValueChanged.AddListener((bool b) => {
            PlayPanel.SetActive(PlayToggle.isOn);
            iniFile["Options"]["Play"].BoolValue = PlayToggle.isOn;
            IniFileHandler.SaveIniFile();
        });
        PosStatusToggle.onValueChanged.AddListener((bool b) => {
            ScrollPanel.SetActive(PosStatusToggle.isOn);
            iniFile["Options"]["PosStatus"].BoolValue = PosStatusToggle.isOn;
            IniFileHandler.SaveIniFile();
        });

        PosRangeToggle.onValueChanged.AddListener((bool b) => {
            RangeCube.SetActive(PosRangeToggle.isOn);
            iniFile["Options"]["PosRange"].BoolValue = PosRangeToggle.isOn;
            IniFileHandler.SaveIniFile();
        });

        StageToggle.onValueChanged.AddListener((bool b) => {
            iniFile["Options"]["Stage"].BoolValue = StageToggle.isOn;

            if (StageToggle.isOn) {
                Stage.SetActive(true);
                Plane.SetActive(false);
            } else {
                Stage.SetActive(false);
                Plane.SetActive(true);
            }
            IniFileHandler.SaveIniFile();
        });


        //sliderChanged event
        BoldSizeSlider.onValueChanged.AddListener((float b) => {
            iniFile["Sphere"]["BoldSize"].FloatValue = BoldSizeSlider.value;
            IniFileHandler.SaveIniFile();
        });

        HaloScaleSlider.onValueChanged.AddListener((float b) => {
            iniFile["Sphere"]["HaloScale"].FloatValue = HaloScaleSlider.value;
            IniFileHandler.SaveIniFile();
        });

        ColorScaleSlider.onValueChanged.AddListener((float b) => {
            iniFile["Sphere"]["ColorScale"].FloatValue = ColorScaleSlider.value;
            IniFileHandler.SaveIniFile();
        });

        PointLightSlider.onValueChanged.AddListener((float b) => {
            iniFile["Sphere"]["PointLight"].FloatValue = PointLightSlider.value;
            IniFileHandler.SaveIniFile();
        });

        BrightnessSlider.onValueChanged.AddListener((float b) => {
            iniFile["Sphere"]["Brightness"].FloatValue = BrightnessSlider.value;
            IniFileHandler.SaveIniFile();
        });

        //InputfieldChanged event
        CollisionDistInputField.onEndEdit.AddListener((string b) => {
            if (float.TryParse(CollisionDistInputField.text, out float dist)) {
                iniFile["Params"]["CollisionDist"].FloatValue = dist;
                IniFileHandler.SaveIniFile();
            }
        });

        //Dropdown event
        LanguageSelectDropdown.onValueChanged.AddListener((int b) => {
            iniFile["Options"]["LanguageSelect"].IntValue = LanguageSelectDropdown.value;
            IniFileHandler.SaveIniFile();
        });
    }

    // Update is called once per frame
    void Update() {
        //键盘事件
        if (Input.GetKeyDown(KeyCode.G)) {
            GridToggle.isOn = !GridToggle.isOn;
            iniFile["Options"]["Grid"].BoolValue = GridToggle.isOn;
            IniFileHandler.SaveIniFile();
        }
    }
}
