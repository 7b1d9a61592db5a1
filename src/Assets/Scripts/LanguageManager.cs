/*
 * Loads one language's string table from an XML resource into an id-to-text dictionary, so UI
 * scripts can look up texts by id. Awake publishes the single instance and loads English.
 * LanguageState later swaps the table by language code and stores the code in the static Lang. It
 * then raises ChangeLanguageEvent, so subscribers re-read their texts through GetText or SetText.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Member names are used verbatim as resource file names, so Language.traditionalChinese loads
/// Languages/traditionalChinese.
/// </summary>
public enum Language {
    chinese,
    english,
    traditionalChinese
}

public delegate void ChangeLanguage();

/// <summary>
/// 多语言管理
/// </summary>
public class LanguageManager : MonoBehaviour {

    /// <summary>
    /// Rebuilt on each load that gets past the resource check, and null until the first such load.
    /// </summary>
    private Dictionary<string, string> dict;

    private static LanguageManager instance;

    /// <summary>
    /// 切换语言按钮事件
    /// </summary>
    public event ChangeLanguage ChangeLanguageEvent;

    /// <summary>
    /// 单例
    /// </summary>
    public static LanguageManager Instance {
        get {
            return instance;
        }
    }

    private XmlDocument xmldoc;
    private XmlNode info;

    /// <summary>
    /// Holds a code string such as Eng, Chn or TChn; loading a table never changes it.
    /// </summary>
    private static string lang;
    public static string Lang {
        get {
            return lang;
        }
        set {
            lang = value;
        }
    }

    void Awake() {
        // Set in Awake so it exists before other components' Start methods read Instance and
        // subscribe to the event.
        instance = this;
        GetLanguageContent(Language.english);
    }
    //获取指定语言的内容
    public void GetLanguageContent(Language lan) {
        try {
            TextAsset xmlPath = Resources.Load<TextAsset>("Languages/" + lan.ToString());
            // A missing file logs and returns, leaving the previous table in place.
            if (xmlPath == null) {
                Debug.Log("语言文件为空，请检查");
                return;
            }

            xmldoc = new XmlDocument();
            xmldoc.LoadXml(xmlPath.text);
            info = xmldoc.SelectSingleNode("strings");

            // The new dictionary is assigned before it is filled. A duplicate id (Add throws) or a
            // child without an id attribute therefore ends the load in the catch, with only the
            // entries read so far.
            dict = new Dictionary<string, string>();
            foreach (XmlNode node in info) {
                //跳过注释
                if (node.NodeType == XmlNodeType.Comment) {
                    continue;
                }
                string key = node.Attributes["id"].InnerText;
                string value = node.InnerText;
                dict.Add(key, value);
            }

        } catch (Exception ex) {
            Debug.LogError(ex.Message);
        }
    }

    /// <summary>
    /// An unknown code still becomes Lang and still raises the event, but no table is reloaded.
    /// </summary>
    public void LanguageState(string type) {
        lang = type;
        switch (type) {
            case "Eng":
                GetLanguageContent(Language.english);
                break;
            case "Chn":
                GetLanguageContent(Language.chinese);
                break;
            case "TChn":
                GetLanguageContent(Language.traditionalChinese);
                break;
        }

        //通知所有订阅这个事件的函数
        if (ChangeLanguageEvent != null) {
            ChangeLanguageEvent();
        }
    }

    //获取文本内容
    public string GetText(string target) {
        string value;

        // A missing id yields an empty string rather than an error; SetText below applies the same
        // rule to a Text component.
        if (dict.TryGetValue(target, out value)) {
            return value;
        } else {
            return string.Empty;
        }
    }

    //设置文本内容
    public void SetText(Text text, string target) {
        string value;
        if (dict.TryGetValue(target, out value)) {
            text.text = value;
        } else {
            text.text = string.Empty;
        }
    }
}
