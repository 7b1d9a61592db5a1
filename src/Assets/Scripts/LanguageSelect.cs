/*
 * Drives the language switch from a Dropdown found among the children. On each selection, the
 * option index is mapped to a language code and handed to the LanguageManager instance, which
 * reloads texts and notifies subscribers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LanguageSelect : MonoBehaviour {
    private Dropdown dropdown;
    private Text label;
    private List<string> keys;

    void Start() {
        dropdown = this.GetComponentInChildren<Dropdown>();
        // Expects a child named Label under the dropdown.
        label = dropdown.transform.Find("Label").GetComponent<Text>();

        keys = new List<string>();

        for (int i = 0; i < dropdown.options.Count; i++) {
            keys.Add(dropdown.options[i].text);
        }

        dropdown.onValueChanged.AddListener(delegate {
            SetLanguage(dropdown);
        });
    }

    /// <summary>
    /// 切换语言
    /// </summary>
    /// <param name="dropdown"></param>
    public void SetLanguage(Dropdown dropdown) {

        // Index order must match the dropdown's options: 0 is Eng, 1 is Chn, 2 is TChn. Any other
        // index does nothing.
        switch (dropdown.value) {
            case 0:
                LanguageState("Eng", dropdown.value);
                LanguageManager.Lang = "Eng";
                break;
            case 1:
                LanguageState("Chn", dropdown.value);
                LanguageManager.Lang = "Chn";
                break;
            case 2:
                LanguageState("TChn", dropdown.value);
                LanguageManager.Lang = "TChn";
                break;
        }
    }
    /// <summary>
    /// 多语言切换
    /// </summary>
    /// <param name="type"></param>
    public void LanguageState(string type, int index) {
        // Relies on LanguageManager having run Awake, which sets Instance.
        LanguageManager.Instance.LanguageState(type);
    }
}
