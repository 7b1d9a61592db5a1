/*
 * Selects drones by a control-drag rectangle, by ctrl+A, by a right click and through the position
 * list. It checks each drone's Toggle, the TotalText count and the graph panel. TotalText reads
 * total[selected], so "3[1]" means three drones with one selected.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Select drones, position list, graphs
public class SelectionTests
{
    static bool Selected(int qn) => ElrilorPlayer.sphereList[qn].GetComponent<Toggle>().isOn;

    /// <summary>
    /// Presses a mouse button and releases it, with one step each.
    /// </summary>
    static void Click(int button)
    {
        Input.SetMouseButton(button, true);
        Host.Step();
        Input.SetMouseButton(button, false);
        Host.Step();
    }

    [Fact]
    public void CtrlDragSelectsTheDronesInsideTheRectangle()
    {
        // Puts the drones at x = -3, 0 and 3.
        Host.Load(Host.Formation(5, (qn, fr) => new Vector3(qn * 3 - 3, 0, 2)));
        Host.Pause();
        var camera = Host.Player.camera;
        var target = camera.WorldToScreenPoint(Host.Sphere(1).position);
        // The drag runs from 30 px below and left of drone 1's screen point to 30 px above and
        // right of it. Ctrl is held from the first step.
        Input.mousePosition = new Vector3(target.x - 30, target.y - 30, 0);
        Input.SetKey(KeyCode.LeftControl, true);
        Host.Step();
        Input.SetMouseButton(0, true);
        Host.Step();
        Input.mousePosition = new Vector3(target.x + 30, target.y + 30, 0);
        Host.Step();
        // While dragging, the rectangle is drawn as GL lines that reach the pointer.
        Assert.Contains(GL.drawn, v => v.mode == GL.LINES && v.position == Input.mousePosition);
        Input.SetMouseButton(0, false);
        Host.Step();
        Assert.True(Selected(1) && Host.Sphere(1).Find("Sphere").gameObject.activeSelf);
        Assert.False(Selected(0) || Selected(2));
        Assert.Equal("3[1]", Host.Find<Text>("TotalText").text);

        Input.SetKey(KeyCode.A, true);
        Host.Step();
        Input.SetKey(KeyCode.A, false);
        Input.SetKey(KeyCode.LeftControl, false);
        Assert.True(Selected(0) && Selected(1) && Selected(2));
        Assert.Equal("3[3]", Host.Find<Text>("TotalText").text);

        // A right click clears the whole selection.
        Click(1);
        Assert.False(Selected(0) || Selected(1) || Selected(2));
        Assert.Equal("3[0]", Host.Find<Text>("TotalText").text);
    }

    [Fact]
    public void PositionListShowsCentimetresAndClickTogglesTheDrone()
    {
        Host.Load(Host.Formation(5, (qn, fr) => new Vector3(qn * 1.5f, 0.25f, 2)));
        Host.Pause();
        var posStatus = Host.Find<SystemSetupHandler>("SystemSetup").PosStatusToggle;
        posStatus.isOn = true;
        Host.Step();
        var row = Host.Find<TMP_Text>("PosScrollList/1/Text");
        // The row gives the index and x, y, z in cm. Drone 1 is at 1.5, 0.25 and 2 m, which gives
        // 150, 25 and 200.
        Assert.Equal("  1   150    25   200", row.text);

        Host.Click("PosScrollList/1/Button");
        Host.Step();
        Assert.True(Selected(1));
        Assert.Equal("3[1]", Host.Find<Text>("TotalText").text);
        // A selected drone's row is wrapped in red.
        Assert.Equal("<color=red>  1   150    25   200</color>", row.text);

        Host.Click("PosScrollList/1/Button");
        Assert.False(Selected(1));
        Assert.Equal("3[0]", Host.Find<Text>("TotalText").text);
        posStatus.isOn = false;
    }

    [Fact]
    public void GraphShowsTheRangeAndDrawsTheSelectedDrones()
    {
        // Drone x rises 0.1 m each frame; at 30 fps that is 3 m/s, the top of the Vx range.
        Host.Load(Host.Formation(30, (qn, fr) => new Vector3(qn + 0.1f * fr, 0, 2)));
        Host.Pause();
        ElrilorPlayer.sphereList[1].GetComponent<Toggle>().isOn = true;
        var graph = GameObject.Find("Graph").GetComponent<DancestepInfo>();
        Host.Click("GraphInfoButton");
        Assert.True(graph.GraphPanel.activeSelf);
        Assert.StartsWith("Vxy 0.00~", graph.text.text);

        graph.VxToggle.isOn = true;
        Assert.Equal("Vx 0.00~3.00", graph.text.text);
        Assert.Equal("Totals 3 Frames 30", graph.InfoText.text);
        var texture = graph.image.sprite.texture;
        var column = Enumerable.Range(0, texture.height).Select(y => texture.GetPixelBilinear(0.5f, (y + 0.5f) / texture.height)).ToList();
        Assert.Contains(Color.magenta, column);
        Assert.DoesNotContain(Color.cyan, column);
        // Steady speed: no acceleration, not even at the first frame.
        graph.AxToggle.isOn = true;
        Assert.Matches(@"^Ax -?0\.00~0\.00$", graph.text.text);

        var sprite = graph.image.sprite;
        graph.MinDistToggle.isOn = true;
        // The drones are 1 m apart at every frame, so MinDist is 1.000 throughout.
        Assert.Equal("MinDist 1.000~1.000", graph.text.text);
        Host.Step();
        // The step destroys and replaces the previous sprite and texture, so Unity's bool test is
        // false for the old ones.
        Assert.False(sprite || texture);
        Assert.True(graph.image.sprite && graph.image.sprite.texture);
        graph.VxToggle.isOn = graph.MinDistToggle.isOn = false;
        ElrilorPlayer.sphereList[1].GetComponent<Toggle>().isOn = false;
        Host.Click("GraphInfoButton");
        Assert.False(graph.GraphPanel.activeSelf);
    }
}
