/*
 * Checks that the options file Host writes before the scene is built is applied and that changed
 * settings are saved at once. It checks that the language dropdown relabels both the scene and
 * texts built in code. It also checks that the menu buttons show at most one panel. Tests put
 * changed settings back, because they share the scene and the file.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Settings, language, menu panels
public class SettingsTests
{
    static SystemSetupHandler Setup => Host.Find<SystemSetupHandler>("SystemSetup");

    [Fact]
    public void SavedSettingsComeBackAndChangesAreSaved()
    {
        var setup = Setup;
        // These values come from the file Host writes. Plane and Brightness are not in that file,
        // so they show their defaults.
        Assert.Equal(0.8f, setup.BoldSizeSlider.value);
        Assert.Equal("40", setup.CollisionDistInputField.text);
        Assert.True(setup.QuadLabelToggle.isOn);
        Assert.True(setup.RangeCube.activeSelf);
        Assert.False(setup.Stage.activeSelf);
        Assert.True(setup.Plane.activeSelf);
        Assert.Equal(0.5f, Host.Saved()["Sphere"]["Brightness"].FloatValue);

        setup.HaloScaleSlider.value = 4.5f;
        setup.PosRangeToggle.isOn = false;
        setup.PlayToggle.isOn = false;
        // The distance is applied and saved only on end of edit.
        setup.CollisionDistInputField.text = "45";
        setup.CollisionDistInputField.onEndEdit.Invoke("45");
        var saved = Host.Saved();
        Assert.Equal(4.5f, saved["Sphere"]["HaloScale"].FloatValue);
        Assert.False(saved["Options"]["PosRange"].BoolValue);
        Assert.False(saved["Options"]["Play"].BoolValue);
        Assert.Equal(45f, saved["Params"]["CollisionDist"].FloatValue);
        Assert.False(setup.RangeCube.activeSelf);
        Assert.False(setup.PlayPanel.activeSelf);

        setup.PosRangeToggle.isOn = setup.PlayToggle.isOn = true;
        setup.CollisionDistInputField.text = "40";
        setup.CollisionDistInputField.onEndEdit.Invoke("40");
    }

    [Fact]
    public void LanguageSwitchesLabelsAndCodeTextsAndIsSaved()
    {
        var dropdown = Setup.LanguageSelectDropdown;
        var label = Host.Find<Text>("SystemSetupButton/Label");
        var gone = new GameObject("Gone").AddComponent<Text>();
        // Registers a text under the key CollisionDist and destroys it before the switch, so the
        // switch must pass over a destroyed text. That text keeps the English it got while it
        // lived.
        typeof(SetTextByLanguageType).GetField("key", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .SetValue(gone.gameObject.AddComponent<SetTextByLanguageType>(), "CollisionDist");
        Host.Step();
        Object.Destroy(gone.gameObject);
        Host.Step();
        dropdown.value = 1;
        Host.Step();
        Assert.Equal("Chn", LanguageManager.Lang);
        Assert.Equal("系统设置", label.text);
        Assert.Equal("Collision Distance (cm)", gone.text);
        Assert.StartsWith("最大高度", Host.Find<Text>("MinDistText").text);
        // The dropdown index is saved.
        Assert.Equal(1, Host.Saved()["Options"]["LanguageSelect"].IntValue);

        dropdown.value = 2;
        Assert.Equal("系統設定", label.text);
        // After a request for language value 9, GetText still gives the Chinese text.
        LanguageManager.Instance.GetLanguageContent((Language)9);
        Assert.Equal("最大高度 ", LanguageManager.Instance.GetText("Max Height"));

        dropdown.value = 0;
        Host.Step();
        Assert.Equal("System Setup", label.text);
        Assert.StartsWith("Max Height", Host.Find<Text>("MinDistText").text);
    }

    [Fact]
    public void MenuButtonsKeepOnePanelOpen()
    {
        // Each button closes the other panel, and a second click closes its own.
        var menu = Host.Find<MenuPanelHandler>("Menu");
        Host.Click("SystemSetupButton");
        Assert.True(menu.SystemSetupPanel.activeSelf);
        Assert.False(menu.InfoPanel.activeSelf);
        Host.Click("InfoButton");
        Assert.False(menu.SystemSetupPanel.activeSelf);
        Assert.True(menu.InfoPanel.activeSelf);
        Assert.Equal("InfoEng", menu.InfoPanel.GetComponent<Image>().sprite.name);
        Host.Click("InfoButton");
        Assert.False(menu.InfoPanel.activeSelf || menu.SystemSetupPanel.activeSelf);
    }
}
