// One scene per process (ElrilorPlayer binds port 1702 and keeps static state): every test shares this one,
// built by the example's own scene code on settings "a previous start" saved, and loads its own formation.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using SharpConfig;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Shared harness: the static constructor builds the one scene, and every helper acts on it.
/// </summary>
public static class Host
{
    public static readonly ElrilorPlayer Player;
    public static readonly string ConfigPath;

    static Host()
    {
        // Must come before persistentDataPath is read: each run gets its own data folder, so saved
        // settings start from what is written below.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "elrilor-tests-" + Guid.NewGuid().ToString("N")));
        ConfigPath = Path.Combine(Application.persistentDataPath, "tmp.cfg");
        var saved = new Configuration();
        saved["Options"]["QuadLabel"].BoolValue = true;
        saved["Options"]["PosRange"].BoolValue = true;
        saved["Options"]["Stage"].BoolValue = false;
        saved["Sphere"]["BoldSize"].FloatValue = 0.8f;
        saved["Params"]["CollisionDist"].FloatValue = 40;
        // Written before the scene is built so start-up reads these values; SettingsTests checks
        // them back.
        saved.SaveToBinaryFile(ConfigPath);
        ElrilorScene.Build();
        // Three frames let the scene start before the player is looked up.
        Step(3);
        Player = GameObject.Find("ElrilorPlayer").GetComponent<ElrilorPlayer>();
    }

    public static void Step(int frames = 1)
    {
        for (int i = 0; i < frames; i++)
            PlayerLoop.Step();
    }

    public static void StepUntil(Func<bool> done, double seconds = 5)
    {
        // Wall-clock deadline; the final assertion reports a timeout at the caller.
        var end = DateTime.Now.AddSeconds(seconds);
        while (!done() && DateTime.Now < end)
        {
            Step();
            // Gives the receiving thread time between frames.
            Thread.Sleep(2);
        }
        Assert.True(done());
    }

    public static void Press(KeyCode key)
    {
        // The key is down for exactly one frame.
        Input.SetKey(key, true);
        Step();
        Input.SetKey(key, false);
    }

    public static T Find<T>(string path) => GameObject.Find(path).GetComponent<T>();
    public static void Click(string button) => Find<UnityEngine.UI.Button>(button).onClick.Invoke();

    public static Configuration Saved() => Configuration.LoadFromBinaryFile(ConfigPath);

    /// <summary>
    /// Wire format: 0xFE, the JSON length as four bytes in BitConverter's machine order, then the
    /// UTF-8 JSON. A 10-byte JSON makes a 15-byte frame.
    /// </summary>
    public static byte[] Frame(string func, string param)
    {
        var json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new PyFunc { func = func, param = param }));
        return new byte[] { 0xFE }.Concat(BitConverter.GetBytes(json.Length)).Concat(json).ToArray();
    }

    // As the design tool does: one connection, the framed call.
    public static void Send(params byte[][] parts)
    {
        using var client = new TcpClient("127.0.0.1", 1702);
        foreach (var part in parts)
        {
            client.GetStream().Write(part);
            // The pause lets each part arrive as its own read, so split frames are exercised.
            Thread.Sleep(30);
        }
    }

    // Three drones, frames long: position (x, y, z) in metres of drone qn at frame fr; colour r = fr, g = 50 qn, b = 200.
    public static Dancestep Formation(int frames, Func<int, int, Vector3> at)
    {
        // Every array is indexed [drone, frame].
        var d = new Dancestep { x = new float[3, frames], y = new float[3, frames], z = new float[3, frames], r = new byte[3, frames], g = new byte[3, frames], b = new byte[3, frames] };
        for (int qn = 0; qn < 3; qn++)
            for (int fr = 0; fr < frames; fr++)
            {
                var p = at(qn, fr);
                (d.x[qn, fr], d.y[qn, fr], d.z[qn, fr]) = (p.x, p.y, p.z);
                (d.r[qn, fr], d.g[qn, fr], d.b[qn, fr]) = ((byte)fr, (byte)(50 * qn), (byte)200);
            }
        return d;
    }

    // Sends the formation over TCP and steps until it has loaded and its first frame is shown (it then plays).
    public static void Load(Dancestep formation)
    {
        // The wait ends only once a new dancestep object replaces this one.
        var old = ElrilorPlayer.dancestep;
        Send(Frame("LoadDancestep", JsonConvert.SerializeObject(formation)));
        StepUntil(() => ElrilorPlayer.dancestep != old && ElrilorPlayer.load && !Player.MainSliderPanel.activeSelf);
        Step();
    }

    public static void Pause()
    {
        // The sprite reads "stop" while playing; clicking only then makes Pause harmless when
        // already paused.
        if (Find<UnityEngine.UI.Image>("PlayButton").sprite.name == "stop")
            Click("PlayButton");
    }

    public static Transform Sphere(int qn) => ElrilorPlayer.sphereList[qn].transform;
}
