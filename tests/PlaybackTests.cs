/*
 * Loads formations built from At, then seeks and changes speed, size, labels and collision
 * distance. It checks the frame shown and each drone sphere's position, rotation, colour, scale
 * and cylinder. Most tests pause first, so only the slider sets the frame.
 */
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Play back, show each drone, check distances
public class PlaybackTests
{
    /// <summary>
    /// Gives drone qn at frame fr, in metres: x = 2qn + 0.1fr, y = 0.5qn, z = 1 + qn + 0.05fr.
    /// </summary>
    static Vector3 At(int qn, int fr) => new Vector3(qn * 2 + fr * 0.1f, qn * 0.5f, 1 + qn + fr * 0.05f);

    [Fact]
    public void SeekWhilePausedShowsThatFrame()
    {
        Host.Load(Host.Formation(11, At));
        Host.Pause();
        Input.mousePosition = new Vector3(960, 50, 0); // away from the 3D view: nothing else redraws
        // With 11 frames, 0.5 of the slider is frame 5. At 30 fps that is under a second, so the
        // clock reads 00:00.
        Host.Find<Slider>("PlaybackSlider").value = 0.5f;
        Host.Step();
        Assert.Equal(5, ElrilorPlayer.frame);
        Assert.Equal("play", Host.Find<Image>("PlayButton").sprite.name);
        Assert.Equal("FPS 30  00:00", Host.Find<Text>("TimeText").text);
        for (int qn = 0; qn < 3; qn++)
        {
            var p = At(qn, 5);
            // The camera looks from the front (0, 0, 0) after a load: drones are drawn without depth.
            Assert.Equal(new Vector3(p.x, p.z, 0), Host.Sphere(qn).localPosition);
            // In the colour, r is the frame (5), g is 50·qn, b is 200 and alpha is 200.
            Assert.Equal(new Color(5 / 255f, 50 * qn / 255f, 200 / 255f, 200 / 255f), Host.Sphere(qn).GetComponent<Renderer>().material.color);
            Assert.Equal(Host.Sphere(qn).GetComponent<Renderer>().material.color, Host.Sphere(qn).GetComponent<LensFlare>().color);
        }
    }

    [Fact]
    public void DronesTakeYawFlipSizeAndLabels()
    {
        var formation = Host.Formation(4, At);
        formation.yaw = new int[3, 4];
        formation.ctr = new byte[3, 4];
        // At frame 2, yaw 4500 should turn drone 0 by 45 degrees, and ctr 16 should tilt drone 1
        // while drone 2 stays level.
        formation.yaw[0, 2] = 4500;
        formation.ctr[1, 2] = 16;
        Host.Load(formation);
        Host.Pause();
        // With 4 frames, 2/3 of the slider is frame 2.
        Host.Find<Slider>("PlaybackSlider").value = 2 / 3f;
        Thread.Sleep(30);
        Host.Step();
        Assert.Equal(45f, Host.Sphere(0).eulerAngles.y);
        Assert.NotEqual(0f, Host.Sphere(1).eulerAngles.x);
        Assert.Equal(0f, Host.Sphere(2).eulerAngles.x);

        var size = Host.Player.BoldSizeSlider;
        float before = size.value;
        size.value = 1.25f;
        Assert.Equal("1.250", Host.Player.MainToast.text);
        Assert.True(Host.Player.MainToast.enabled);
        Assert.Equal(new Vector3(1.25f, 1.25f, 1.25f), Host.Sphere(2).localScale);
        size.value = before;

        Host.Player.QuadLabelToggle.isOn = true;
        Assert.Equal("2", Host.Sphere(2).GetComponentInChildren<TextMeshPro>().text);
        Host.Player.QuadLabelToggle.isOn = false;
        Assert.Equal("", Host.Sphere(2).GetComponentInChildren<TextMeshPro>().text);
        Host.Player.QuadLabelToggle.isOn = true;
    }

    [Fact]
    public void FastAndSlowStopAt120And15()
    {
        // From 30 fps, doubling goes to 60 and then 120 and stays there. Halving goes to 60, 30
        // and 15 and stays there. One doubling then restores 30.
        for (int i = 0; i < 3; i++)
            Host.Click("FastButton");
        Assert.Equal(120f, Host.Player.dancestepFps);
        for (int i = 0; i < 4; i++)
            Host.Click("SlowButton");
        Assert.Equal(15f, Host.Player.dancestepFps);
        Host.Click("FastButton");
        Assert.Equal(30f, Host.Player.dancestepFps);
    }

    [Fact]
    public void PlaybackEndsAtFrameZeroPaused()
    {
        Host.Load(Host.Formation(6, At));
        Assert.Equal("stop", Host.Find<Image>("PlayButton").sprite.name);
        Host.StepUntil(() => ElrilorPlayer.frame > 0);
        Host.StepUntil(() => Host.Find<Image>("PlayButton").sprite.name == "play");
        Assert.Equal(0, ElrilorPlayer.frame);
        Assert.Equal(0f, Host.Find<Slider>("PlaybackSlider").value);
    }

    [Fact]
    public void DronesWithinCollisionDistanceShowTheirCylinder()
    {
        // Drones 0 and 1 are 30 cm apart, and drone 2 is far from both, so a 20 cm limit shows no
        // cylinder and a 40 cm limit shows the pair's.
        Host.Load(Host.Formation(3, (qn, fr) => new Vector3(qn == 2 ? 5 : qn * 0.3f, 0.5f, 2)));
        Host.Pause();
        var input = Host.Player.CollisionDistInputField;
        bool Shows(int qn) => Host.Sphere(qn).Find("Cylinder").gameObject.activeSelf;
        input.text = "20";
        input.onEndEdit.Invoke(input.text);
        Assert.False(Shows(0) || Shows(1));

        input.text = "40";
        input.onEndEdit.Invoke(input.text);
        Host.Step();
        Assert.True(Shows(0) && Shows(1));
        Assert.False(Shows(2));
        // In cm, the height of 2 m gives 200 and the closest pair gives 30. The x span of 5 m
        // gives 500, and y does not vary, which gives 0.
        Assert.Equal("Max Height 200 MinDist 30", Host.Find<Text>("MinDistText").text);
        Assert.Equal("Horizontal 500\nPortrail 0", Host.Find<Text>("RangeStatusText").text);

        // A cleared field keeps the last distance, on screen and saved.
        input.text = "";
        input.onEndEdit.Invoke(input.text);
        Host.Step();
        Assert.True(Shows(0) && Shows(1));
        Assert.Equal(40f, Host.Saved()["Params"]["CollisionDist"].FloatValue);
        input.text = "40";
    }
}
