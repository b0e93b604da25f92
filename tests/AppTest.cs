using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using TMPro;
using UnityEngine;
using Xunit;
using ZXing;
using ZXing.Common;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test gets the player's scene, a server stand-in of its own on a free port (over a copy of
/// the sample data) and empty PlayerPrefs; it drives the app with console commands.
/// </summary>
public abstract class AppTest : IDisposable
{
    protected readonly string dataFile = Path.GetTempFileName();
    readonly string prefsFile = Path.GetTempFileName();
    readonly Backend.Server server;
    readonly string url;

    protected AppTest()
    {
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"), dataFile, true);
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", prefsFile);
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        server = new Backend.Server(port, dataFile);
        url = "http://127.0.0.1:" + port;
        Engine.Clear();
        Scene.Build(url);
        Engine.Start();
    }

    public void Dispose()
    {
        Engine.Clear();
        server.Dispose();
        File.Delete(dataFile);
        File.Delete(prefsFile);
    }

    /// <summary>Runs each command and then a frame, as the player's console does.</summary>
    protected static void Do(params string[] commands)
    {
        foreach (string command in commands)
        {
            Assert.Equal("", Engine.Execute(command));
            Engine.Frame();
        }
    }

    protected static void Until(Func<bool> condition, float timeout = 8)
    {
        Assert.True(Engine.RunUntil(condition, timeout), "timed out; screen:\n" + Engine.Execute("screen"));
    }

    protected static bool Shown(string name)
    {
        return Engine.Find(name) != null;
    }

    protected static string Text(string name)
    {
        return Engine.Find(name).GetComponent<TMP_Text>().text;
    }

    protected static void Login(string code)
    {
        Do("click CodeInput", "type " + code, "click LoginButton");
        Until(() => Shown("Menu"));
    }

    /// <summary>Opens the search, then the field's list of values, until the value is listed.</summary>
    protected static void OpenValues(string field, string value)
    {
        Do("click SearchButton");
        Until(() => Shown(field));
        Do("click " + field);
        Until(() => Shown(value));
    }

    /// <summary>Posts to the server stand-in as the app does, for what it recorded.</summary>
    protected string Post(string path, string form)
    {
        using (WebClient client = new WebClient())
        {
            client.Proxy = null;
            client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            return client.UploadString(url + path, form);
        }
    }

    /// <summary>A PPM camera frame that shows the text as a Code 128 barcode.</summary>
    protected static string CameraFrame(string text)
    {
        BarcodeWriterPixelData writer = new BarcodeWriterPixelData
        {
            Format = BarcodeFormat.CODE_128,
            Options = new EncodingOptions { Width = 300, Height = 80, Margin = 10 }
        };
        ZXing.Rendering.PixelData image = writer.Write(text);
        string file = Path.GetTempFileName();
        using (FileStream ppm = File.Create(file))
        {
            byte[] header = System.Text.Encoding.ASCII.GetBytes("P6\n" + image.Width + " " + image.Height + "\n255\n");
            ppm.Write(header, 0, header.Length);
            for (int i = 0; i < image.Pixels.Length; i += 4)
                ppm.Write(new[] { image.Pixels[i + 2], image.Pixels[i + 1], image.Pixels[i] }, 0, 3);
        }
        return file;
    }
}
