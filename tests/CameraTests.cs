/*
 * Simulates keys, mouse, touch and button clicks on the shared player scene, then checks the
 * camera transform, the drawn drone positions, the grid lines and the saved options. Every test
 * begins with LoadStill. Input set on the static Input class is put back to rest before a test
 * ends, because later tests read the same values.
 */
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Move the camera, grid
public class CameraTests
{
    static Transform Camera => Host.Player.camera.transform;

    /// <summary>
    /// Drones sit at (0,0,1), (2,1,2) and (4,2,3). Shown with formation z as the scene's y, their
    /// middle is (2, 2, 1), the centre the other tests use. Pausing keeps them still.
    /// </summary>
    static void LoadStill()
    {
        Host.Load(Host.Formation(3, (qn, fr) => new Vector3(qn * 2, qn, 1 + qn)));
        Host.Pause();
    }

    [Fact]
    public void ViewKeysLookAtTheCentreAndMoveButtonSwitchesMode()
    {
        LoadStill();
        // T gives a top view: the camera sits 2 above the centre looking down, and the drones are
        // flattened along that direction, so each has y 0.
        Host.Press(KeyCode.T);
        Assert.Equal(new Vector3(90, 0, 0), Camera.eulerAngles);
        Assert.Equal(new Vector3(2, 4, 1), Camera.position);
        Assert.All(ElrilorPlayer.sphereList, s => Assert.Equal(0f, s.transform.localPosition.y));

        // R views from the +x side at the same distance of 2. Now x is flattened instead, so drone
        // 2 keeps its height of 3 as its y.
        Host.Press(KeyCode.R);
        Assert.Equal(new Vector3(0, -90, 0), Camera.eulerAngles);
        Assert.Equal(new Vector3(4, 2, 1), Camera.position);
        Assert.Equal(3f, Host.Sphere(2).localPosition.y);

        Host.Click("MoveButton");
        Assert.True(CameraHandler.move);
        Assert.Equal("move", Host.Find<Image>("MoveButton").sprite.name);
        Host.Click("MoveButton");
        Assert.False(CameraHandler.move);
        Assert.Equal("scale", Host.Find<Image>("MoveButton").sprite.name);
    }

    [Fact]
    public void ANewFormationSetsTheCameraBackByItsOwnSize()
    {
        LoadStill();
        // The mouse is away from the 3D view (the formation comes from the design tool).
        Input.mousePosition = new Vector3(960, 50, 0);
        Host.Step();
        // These drones span 40 in x, against 4 in the first formation, and the camera should move
        // back to z = -160.
        Host.Load(Host.Formation(3, (qn, fr) => new Vector3(qn * 20, 0, 1)));
        Assert.Equal(-160f, Camera.position.z);
    }

    [Fact]
    public void PinchMeasuresFromWhereTheFingersTouchDown()
    {
        LoadStill();
        var before = Camera.position;
        // The fingers touch down 400 px apart and are 380 px apart on the next step.
        Input.touches = new[] { new Touch { position = new Vector2(100, 300), phase = TouchPhase.Began }, new Touch { position = new Vector2(500, 300), phase = TouchPhase.Began } };
        Host.Step();
        Input.touches = new[] { new Touch { position = new Vector2(110, 300), phase = TouchPhase.Moved }, new Touch { position = new Vector2(490, 300), phase = TouchPhase.Moved } };
        Host.Step();
        Input.touches = new Touch[0];
        // Fingers closing zoom out: the camera, looking from the front, moves back.
        Assert.True(Camera.position.z < before.z);
    }

    [Fact]
    public void WheelZoomsOnlyOverThe3DViewAndCameraStaysAboveGround()
    {
        LoadStill();
        var centre = new Vector3(2, 2, 1);
        Input.mousePosition = new Vector3(960, 50, 0);
        Host.Step();
        var before = Camera.position;
        // With the pointer outside the 3D view, scrolling must leave the camera where it was.
        Input.SetAxis("Mouse ScrollWheel", 1);
        Host.Step();
        Assert.Equal(before, Camera.position);
        // The axis is still 1 during this step, now over the 3D view, so the camera must come
        // nearer the centre.
        Input.mousePosition = new Vector3(960, 600, 0);
        Host.Step();
        Input.SetAxis("Mouse ScrollWheel", 0);
        Assert.True(Vector3.Distance(Camera.position, centre) < Vector3.Distance(before, centre));

        // A camera put below ground is lifted to y 0.1 on the next step.
        Camera.position = new Vector3(0, -5, -10);
        Host.Step();
        Assert.Equal(0.1f, Camera.position.y);
    }

    [Fact]
    public void LeftDragRotatesAboutTheCentre()
    {
        LoadStill();
        var centre = new Vector3(2, 2, 1);
        Input.mousePosition = new Vector3(960, 600, 0);
        Host.Step();
        float distance = Vector3.Distance(Camera.position, centre);
        Input.SetMouseButton(0, true);
        Input.SetAxis("Mouse X", 20);
        Host.Step(2);
        Input.SetMouseButton(0, false);
        Input.SetAxis("Mouse X", 0);
        Host.Step();
        Assert.NotEqual(0f, Camera.eulerAngles.y);
        Assert.Equal(distance, Vector3.Distance(Camera.position, centre), 3);
    }

    [Fact]
    public void KeypadTurnsAboutTheCentreByTheFrameTime()
    {
        LoadStill();
        var centre = new Vector3(2, 2, 1);
        var before = Camera.position;
        // The sleep makes the next deltaTime large enough to measure the turn.
        Thread.Sleep(50);
        Input.SetKey(KeyCode.Keypad4, true);
        Host.Step();
        Input.SetKey(KeyCode.Keypad4, false);
        // The chord divided by the radius approximates the turned angle in radians, and times
        // 180/π gives degrees. That value must match rotateSpeed times the frame time within 10 %.
        float degrees = Vector3.Distance(before, Camera.position) / Vector3.Distance(before, centre) * 180 / System.MathF.PI;
        float expected = Host.Find<CameraHandler>("CameraHandler").rotateSpeed * Time.deltaTime;
        Assert.InRange(degrees, expected * 0.9f, expected * 1.1f);
    }

    [Fact]
    public void GTogglesTheGridItsLinesAndTheSavedValue()
    {
        LoadStill();
        var grid = Host.Find<SystemSetupHandler>("SystemSetup").GridToggle;
        bool was = grid.isOn;
        // Two presses flip the grid and then bring it back, so the test leaves the grid as it
        // found it.
        for (int i = 0; i < 2; i++)
        {
            Host.Press(KeyCode.G);
            Assert.Equal(i == 0 ? !was : was, grid.isOn);
            Assert.Equal(grid.isOn, Host.Saved()["Options"]["Grid"].BoolValue);
            var lines = GL.drawn.Where(v => v.mode == GL.LINES).ToList();
            // With the grid on, 4004 line vertices are drawn; with it off, none are.
            Assert.Equal(grid.isOn ? 4004 : 0, lines.Count);
            // The camera looks from the front after a load: the grid stands upright.
            if (grid.isOn)
                Assert.All(lines, v => Assert.Equal(0f, v.position.z, 3));
        }
    }
}
