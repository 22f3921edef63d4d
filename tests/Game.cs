using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts on an empty scene with its own data folder; the painting server runs in-process.
public abstract class Game : IDisposable
{
    protected static readonly int port = FreePort();
    protected static readonly PaintServer server = PaintServer.Start(port);
    protected static readonly string serverAddress = "http://127.0.0.1:" + port;
    protected readonly StringWriter log = new StringWriter();
    protected readonly string data = Directory.CreateTempSubdirectory("painting").FullName;

    protected Game()
    {
        Console.SetOut(TextWriter.Synchronized(log));
        Player.Reset();
        Scenes.Register();
        Application.persistentDataPath = data;
        Application.platform = RuntimePlatform.LinuxPlayer;
        com.draft.ezgallery.EZGallery.galleryPath = Path.Combine(data, "gallery");
        Loadings.activeKey = true;
    }

    public static int FreePort()
    {
        var l = new TcpListener(System.Net.IPAddress.Loopback, 0);
        l.Start();
        int p = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return p;
    }

    // Runs frames until the condition holds or the seconds run out.
    protected static bool Frames(Func<bool> until, double seconds = 5)
    {
        var clock = Stopwatch.StartNew();
        while (!until())
        {
            if (clock.Elapsed.TotalSeconds > seconds) return false;
            Player.Frame();
            Thread.Sleep(2);
        }
        return true;
    }

    protected static void Frames(int count)
    {
        for (int i = 0; i < count; i++) Player.Frame();
    }

    protected static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();
    protected static float Scale(string name) => GameObject.Find(name).transform.localScale.x;

    // Main built as its scene would be, pointed at the test's server, its loading finished.
    protected HTTPManager StartMain()
    {
        Scenes.Main();
        var manager = UnityEngine.Object.FindObjectOfType<HTTPManager>();
        manager.serverAddress = serverAddress;
        Assert.True(Frames(() => GameObject.Find("LoadingPanel") == null, 10));
        return manager;
    }

    // A painting from the server, stored in the gallery as UploadToGallery keeps it.
    protected static string Painting(string text, string size = "64*48") =>
        server.Answer("@" + text + "@34@" + size + "@").Replace("b'", "").Replace("'", "");

    public void Dispose()
    {
        Player.Reset();
        Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
    }
}
