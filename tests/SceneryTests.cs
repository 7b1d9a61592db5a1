/*
 * Covers scene parts outside playback: a dialog's two buttons and loading an image file as a
 * sprite. It also covers a car that removes itself when far away and the propeller, label and
 * spotlight animation. Finally it checks the non-breaking spaces put into marked texts and the
 * static flags that say whether the pointer is over the play area or the 3D view.
 */
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Dialog, image to sprite, scenery
public class SceneryTests
{
    [Fact]
    public void DialogYesAndCancelSetResultCallTheirEventAndClose()
    {
        var template = Host.Find<Transform>("Canvas").Find("Dialog").gameObject;
        foreach (bool yes in new[] { true, false })
        {
            // Each round uses a fresh copy of the scene's dialog, because a click destroys it.
            var dialog = Object.Instantiate(template).GetComponent<DialogManager>();
            bool called = false;
            (yes ? dialog.onYes : dialog.onCancel).AddListener(() => called = true);
            dialog.Show();
            dialog.Title("Delete");
            dialog.Content("Sure?");
            Host.Step();
            Assert.Equal("Sure?", dialog.ContentText.text);
            (yes ? dialog.YesButton : dialog.CancelButton).onClick.Invoke();
            Host.Step();
            Assert.Equal(yes ? DialogManager.YES : DialogManager.CANCEL, dialog.Result());
            Assert.True(called);
            // Unity's == null is true once the dialog's object has been destroyed.
            Assert.True(dialog == null);
        }
    }

    [Fact]
    public void LoadNewSpriteTakesTheImageSizeOrGivesNull()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var png = Path.Combine(dir, "icon.png");
        using (var file = File.Create(png))
            new StbImageWriteSharp.ImageWriter().WritePng(new byte[3 * 2 * 4], 3, 2, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, file);
        File.WriteAllText(Path.Combine(dir, "notes.png"), "not an image");
        Assert.Same(Host.Find<IMG2Sprite>("Tools"), IMG2Sprite.instance);
        var sprite = IMG2Sprite.instance.LoadNewSprite(png);
        Assert.Equal(new Rect(0, 0, 3, 2), sprite.rect);
        Assert.Null(IMG2Sprite.instance.LoadNewSprite(Path.Combine(dir, "missing.png")));
        // Missing and unreadable files both give null.
        Assert.Null(IMG2Sprite.instance.LoadNewSprite(Path.Combine(dir, "notes.png")));
    }

    [Fact]
    public void CarIsDestroyedOncePast500Units()
    {
        var cars = Host.Find<CarsManager>("Cars");
        var car = Object.Instantiate(cars.CarPrefab, cars.transform).GetComponent<CarAutoGo>();
        // At speed 0 the car survives two steps.
        car.speed = 0;
        Host.Step(2);
        Assert.True(car != null);
        car.speed = 1e6f;
        // After a 5 ms sleep, speed 1e6 moves the car at least 5000 units in the next frame, well
        // past 500.
        Thread.Sleep(5);
        Host.Step(2);
        Assert.True(car == null);
    }

    [Fact]
    public void PropellersTurnOnlyInTheAirAndLabelsFaceTheCamera()
    {
        // Drone 0 stands at height 0 and drones 1 and 2 at height 2. The sleep gives the next step
        // a non-zero frame time.
        Host.Load(Host.Formation(3, (qn, fr) => new Vector3(qn * 2, 0, qn == 0 ? 0 : 2)));
        Host.Pause();
        Transform Propeller(int qn) => Host.Sphere(qn).Find("Body").Find("Propeller0");
        var ground = Propeller(0).eulerAngles;
        var air = Propeller(1).eulerAngles;
        Thread.Sleep(20);
        Host.Step();
        Assert.Equal(ground, Propeller(0).eulerAngles);
        Assert.NotEqual(air, Propeller(1).eulerAngles);
        // A label takes the camera's rotation, so it faces the camera.
        Assert.Equal(Camera.main.transform.eulerAngles, Host.Sphere(1).Find("Label").eulerAngles);

        var spot = GameObject.Find("SpotLight").transform.eulerAngles;
        Host.Step();
        Assert.NotEqual(spot, GameObject.Find("SpotLight").transform.eulerAngles);
    }

    [Fact]
    public void MarkedTextGetsNonBreakingSpacesAndPointerSetsAreaFlags()
    {
        var title = Host.Find<Text>("Title");
        title.text = "Elrilor light show";
        Assert.Equal("Elrilor\u00A0light\u00A0show", title.text);

        // At y 50 the pointer is over the play area, and at y 600 it is over the 3D view. Only one
        // of the two flags is set at a time.
        Input.mousePosition = new Vector3(960, 50, 0);
        Host.Step();
        Assert.True(PlayAreaHandler.valid);
        Assert.False(MouseAreaHandler.mouseAreaValid);
        Input.mousePosition = new Vector3(960, 600, 0);
        Host.Step();
        Assert.False(PlayAreaHandler.valid);
        Assert.True(MouseAreaHandler.mouseAreaValid);
    }
}
