/*
 * On each vertex rebuild of the attached Text, spaces are replaced with non-breaking spaces so
 * wrapping won't split lines there; the rebuild this causes finds none left.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class NonBreakingSpaceTextComponent : MonoBehaviour {
    public static readonly string no_breaking_space = "\u00A0";
    protected Text mytext;

    void Start() {
        mytext = GetComponent<Text>();
        mytext.RegisterDirtyVerticesCallback(SetMyText);
    }

    public void SetMyText() {
        if (mytext.text.Contains(" ")) {
            mytext.text = mytext.text.Replace(" ", no_breaking_space);
        }
    }
}
