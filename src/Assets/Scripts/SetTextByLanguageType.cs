/*
 * Keeps a UI Text showing the string for its key. It fills the text in Start, fills it again on
 * each ChangeLanguageEvent, and unsubscribes on destroy. An empty key makes it do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 多语言文件的挂载组件
/// </summary>
public class SetTextByLanguageType : MonoBehaviour {
    [SerializeField]
    private string key;                            //使用与多语言文件对应的key

    private Text text;

    void Start() {
        if (!string.IsNullOrEmpty(key)) {
            text = GetComponent<Text>();
            Debug.Log(text);
            GetLanguageText();
            //订阅事件
            LanguageManager.Instance.ChangeLanguageEvent += GetLanguageText;
        }
    }

    void OnDestroy() {
        if (!string.IsNullOrEmpty(key)) {
            //取消订阅
            LanguageManager.Instance.ChangeLanguageEvent -= GetLanguageText;
        }
    }

    private void GetLanguageText() {
        LanguageManager.Instance.SetText(text, key);
    }
}
