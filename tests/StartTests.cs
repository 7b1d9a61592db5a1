/*
 * Checks start-up, the framed TCP messages the player takes on its port, and ending the program.
 * Host.Frame builds a message that names a function and its text. Host.Send writes the parts over
 * one connection, pausing between them. A toast set through MainToastShow shows that a message was
 * taken in.
 */
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Start, receive a formation, quit
public class StartTests
{
    [Fact]
    public void StartListensAndShowsLoginWithoutLicence()
    {
        Assert.NotNull(Host.Player);
        using var client = new TcpClient("127.0.0.1", 1702);
        Assert.True(client.Connected);
        var login = GameObject.Find("Account").GetComponent<AccoutManager>().LoginPanel;
        Assert.True(login.activeSelf);
        // The device identifier is shown and also copied to the clipboard.
        Assert.Equal(SystemInfo.deviceUniqueIdentifier, Host.Find<Text>("MacAddrText").text);
        Assert.Equal(SystemInfo.deviceUniqueIdentifier, GUIUtility.systemCopyBuffer);
    }

    [Fact]
    public void FormationSentOverTcpLoadsAndPlays()
    {
        Host.Load(Host.Formation(60, (qn, fr) => new Vector3(qn, 0, 1)));
        Assert.Equal(3, GameObject.Find("Drones").transform.childCount);
        Assert.Equal("3[0]", Host.Find<Text>("TotalText").text);
        Assert.Equal("stop", Host.Find<Image>("PlayButton").sprite.name);
        Host.Send(Host.Frame("MainToastShow", "called by name"));
        Host.StepUntil(() => Host.Player.MainToast.text == "called by name");
    }

    [Fact]
    public void BrokenJsonLoadsNothingAndTheProgramGoesOn()
    {
        Host.Load(Host.Formation(10, (qn, fr) => new Vector3(qn, 0, 1)));
        var loaded = ElrilorPlayer.dancestep;
        // Sends truncated JSON. The toast sent after it proves that messages are still read, and
        // the loaded formation is kept.
        Host.Send(Host.Frame("LoadDancestep", "{\"x\": [[1,"));
        Host.Send(Host.Frame("MainToastShow", "after broken"));
        Host.StepUntil(() => Host.Player.MainToast.text == "after broken");
        Assert.Same(loaded, ElrilorPlayer.dancestep);
        Assert.True(ElrilorPlayer.load);
    }

    [Fact]
    public void FramingSkipsBytesBeforeStartAndJoinsSplitReads()
    {
        var frame = Host.Frame("MainToastShow", "split message");
        // Three bytes of noise come first, then the frame in three writes split at bytes 3 and 20.
        // The pauses in Send make these arrive as separate reads.
        Host.Send(new byte[] { 0x00, 0x41, 0x7B }, frame[..3], frame[3..20], frame[20..]);
        Host.StepUntil(() => Host.Player.MainToast.text == "split message");
    }

    [Fact]
    public void EachClientKeepsItsConnectionUntilItLeaves()
    {
        Host.Step();
        using var first = new TcpClient("127.0.0.1", 1702);
        Thread.Sleep(100);
        using var second = new TcpClient("127.0.0.1", 1702);
        Thread.Sleep(100);
        first.GetStream().Write(Host.Frame("MainToastShow", "first one"));
        Host.StepUntil(() => Host.Player.MainToast.text == "first one");
        first.GetStream().Write(Host.Frame("MainToastShow", "first two"));
        Host.StepUntil(() => Host.Player.MainToast.text == "first two");
        // Once this client stops sending, the player closes its end, so Receive gets 0 within 3 s.
        first.Client.Shutdown(SocketShutdown.Send);
        first.Client.ReceiveTimeout = 3000;
        Assert.Equal(0, first.Client.Receive(new byte[1]));

        // A sender that dies resets its connection: the others go on.
        var dying = new TcpClient("127.0.0.1", 1702);
        dying.GetStream().Write(new byte[] { 0x00 });
        Thread.Sleep(100);
        // Closing with linger 0 resets the connection, and the second client must still be heard.
        dying.Client.Close(0);
        second.GetStream().Write(Host.Frame("MainToastShow", "after a reset"));
        Host.StepUntil(() => Host.Player.MainToast.text == "after a reset");
    }

    [Fact]
    public void PipedDigitPressesNoKeyAndEscapeEndsTheProcess()
    {
        var start = new System.Diagnostics.ProcessStartInfo("dotnet", Path.Combine(System.AppContext.BaseDirectory, "Elrilor.Example.dll"))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        var data = Directory.CreateTempSubdirectory().FullName;
        start.Environment["XDG_DATA_HOME"] = data;
        using var process = System.Diagnostics.Process.Start(start);
        // Waits for this output line before typing, so the input reaches a running program.
        while (process.StandardOutput.ReadLine() is string line && line != "Message begin decode") { }
        // Types a digit, then the escape character.
        process.StandardInput.Write("6\u001b");
        process.StandardInput.Flush();
        Assert.True(process.WaitForExit(10000));
        // '6' is not G (key code 6): the grid stays on.
        Assert.True(SharpConfig.Configuration.LoadFromBinaryFile(Path.Combine(data, "Elrilor", "tmp.cfg"))["Options"]["Grid"].BoolValue);
    }
}
