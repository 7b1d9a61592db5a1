/*
 * Two menu buttons each toggle their own panel. Opening one first hides both, so at most one is
 * shown. Opening the info panel also swaps in a sprite that matches the current language code.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MenuPanelHandler : MonoBehaviour {

    public GameObject MenuPanel;
    public GameObject SystemSetupPanel;
    public GameObject InfoPanel;

    public Button SystemSetupButton;
    public Button InfoButton;

    void Start() {
        MenuPanelsSetActive(false);

        SystemSetupButton.onClick.AddListener(() => {
            if (SystemSetupPanel.activeSelf) {
                SystemSetupPanel.SetActive(false);
            } else {
                MenuPanelsSetActive(false);
                SystemSetupPanel.SetActive(true);
            }
        });

        InfoButton.onClick.AddListener(() => {
            if (InfoPanel.activeSelf) {
                InfoPanel.SetActive(false);
            } else {
                MenuPanelsSetActive(false);
                InfoPanel.SetActive(true);

                // With Lang set to Chn this loads Info/InfoChn; if no such sprite exists, the
                // previous image is kept.
                Sprite spr = Resources.Load<Sprite>("Info/Info" + LanguageManager.Lang);
                if (spr != null) {
                    InfoPanel.GetComponent<Image>().sprite = spr;
                }
            }
        });
    }

    void Update() {

    }

    private void MenuPanelsSetActive(bool active) {
        SystemSetupPanel.SetActive(active);
        InfoPanel.SetActive(active);
    }
}
