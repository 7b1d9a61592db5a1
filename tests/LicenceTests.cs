/*
 * Drives the login panel against a local TCP listener whose port is handed over through an
 * environment variable. It also round-trips files through the static encrypt and decrypt methods.
 * Login fills the two input fields and invokes the login button. The listener's reply, or the
 * failure to reach it, shows up in the panel's toast and status texts.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Licence: the check stays in force; the licence server here answers as the stand-in does (0 days).
public class LicenceTests
{
    static AccoutManager Account => Host.Find<AccoutManager>("Account");

    static void Login(string user, string key)
    {
        Account.UserInputField.text = user;
        Account.KeyInputField.text = key;
        Account.LoginButton.onClick.Invoke();
    }

    [Fact]
    public void RefusedLoginKeepsThePanelAndToastsTheRemainingDays()
    {
        // Port 0 lets the system pick a free port, which the login code then reads from the
        // environment variable.
        var server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        Environment.SetEnvironmentVariable("VELLATEC_PORT", ((IPEndPoint)server.LocalEndpoint).Port.ToString());
        // Accepts one connection, reads one request and writes the same bytes back as the reply.
        var answered = Task.Run(() =>
        {
            using var client = server.AcceptTcpClient();
            var buffer = new byte[1024];
            var request = Encoding.UTF8.GetString(buffer, 0, client.GetStream().Read(buffer));
            client.GetStream().Write(Encoding.UTF8.GetBytes(request)); // the request carries Remain "0": the stand-in's answer
            return request;
        });
        Login("pilot", "key-1");
        // Blocking on the task waits until the request has been read and answered. The step that
        // follows lets the panel show the reply.
        var sent = answered.Result;
        server.Stop();
        Host.Step();
        Assert.Contains("\"Name\":\"pilot\"", sent);
        Assert.Contains("\"Key\":\"key-1\"", sent);
        Assert.Contains("\"Addr\":\"" + SystemInfo.deviceUniqueIdentifier + "\"", sent);
        Assert.StartsWith("Remain 0 Days", Account.ToastText.text);
        Assert.Equal("Online-->Remain 0 Days", Account.ActivationStatusText.text);
        Assert.True(Account.LoginPanel.activeSelf);
    }

    [Fact]
    public void LoginWithoutServerToastsTheConnectionFailure()
    {
        // The listener only reserves a free port and is stopped at once, so the login connects to
        // a port where nothing listens.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        Environment.SetEnvironmentVariable("VELLATEC_PORT", ((IPEndPoint)free.LocalEndpoint).Port.ToString());
        free.Stop();
        Login("pilot", "key-1");
        Assert.StartsWith("Can not Connect to Server", Account.ToastText.text);
        Assert.True(Account.ToastText.enabled);
        Assert.True(Account.LoginPanel.activeSelf);
    }

    [Fact]
    public void EncryptFileThenDecryptFileGivesTheSameBytesAndFailuresReachTheCaller()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        // The non-ASCII characters check that bytes, not just ASCII text, round-trip.
        var data = Encoding.UTF8.GetBytes("formation 1702 \u00e9\u4e2d");
        File.WriteAllBytes(Path.Combine(dir, "plain"), data);
        AccoutManager.EncryptFile(Path.Combine(dir, "plain"), Path.Combine(dir, "crypt"));
        AccoutManager.DecryptFile(Path.Combine(dir, "crypt"), Path.Combine(dir, "back"));
        Assert.NotEqual(data, File.ReadAllBytes(Path.Combine(dir, "crypt")));
        Assert.Equal(data, File.ReadAllBytes(Path.Combine(dir, "back")));

        // Failures reach the caller and leave no file open.
        Assert.Throws<FileNotFoundException>(() => AccoutManager.EncryptFile(Path.Combine(dir, "missing"), Path.Combine(dir, "crypt2")));
        // Plain bytes are not valid cipher text, so decryption must throw.
        Assert.ThrowsAny<System.Security.Cryptography.CryptographicException>(() => AccoutManager.DecryptFile(Path.Combine(dir, "plain"), Path.Combine(dir, "back2")));
        // FileMode.Open needs both output files to exist, and FileShare.None fails while any
        // handle to them is open. The failed calls must therefore have created and closed these
        // files.
        foreach (var name in new[] { "crypt2", "back2" })
            File.Open(Path.Combine(dir, name), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
    }
}
