/*
 * Runs a one-shot yes/cancel dialog. Callers set the title and content and then call Show. Either
 * button hides the dialog, records the result, fires the matching UnityEvent and destroys the
 * dialog object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class DialogManager : MonoBehaviour
{
    public Button YesButton;
    public Button CancelButton;
    public Text TitleText;
    public Text ContentText;
    public UnityEvent onYes = new UnityEvent();
    public UnityEvent onCancel = new UnityEvent();
    public const int YES = 0;
    public const int CANCEL = 1;
    /// <summary>
    /// Stays -1 until a button is pressed, then becomes YES or CANCEL.
    /// </summary>
    public int result = -1;
    void Start()
    {
        CancelButton.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
            result = CANCEL;
            onCancel.Invoke();
            // The listeners run before the destroy, and the dialog can answer only once.
            Destroy(gameObject);
        });
        YesButton.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
            result = YES;
            onYes.Invoke();
            Destroy(gameObject);
        });
    }
    public void Show()
    {
        gameObject.SetActive(true);
    }
    public void Title(string title)
    {
        TitleText.text = title;
    }
    public void Content(string content)
    {
        ContentText.text = content;
    }
    public int Result()
    {
        return result;
    }
}
