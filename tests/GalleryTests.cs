/*
 * Tests the Samples scene's Gallery_Example buttons and the EZGallery wrapper. Saved files are
 * looked for in Album. The tests cover a texture save with its screenshot name and log line, the
 * listener object made for each save and gone a frame later, the streaming-assets logo, a delayed
 * web download, the end-of-frame screenshot, OnSaveError for a missing file and the media address
 * that OpenGallery opens.
 */
using System.IO;
using System.Linq;
using System.Net;
using UnityEngine;
using Xunit;

public class GalleryTests : Game
{
    readonly Gallery_Example example;
    /// <summary>
    /// The folder that files saved to the "EZGallery" album are expected in.
    /// </summary>
    string Album => Path.Combine(data, "gallery", "EZGallery");

    public GalleryTests()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("Samples");
        Frames(2);
        example = Object.FindObjectOfType<Gallery_Example>();
    }

    [Fact]
    public void SaveImageTextureSavesIntoTheGalleryAndTheListenerGoesAfterEachAnswer()
    {
        example.SaveImageTexture();
        var saved = Directory.GetFiles(Album).Single();
        // The name is built as ScreenShot_yyyy-MM-dd_HH-mm-ss-fff.png, for example
        // ScreenShot_2020-01-02_03-04-05-678.png. A copy is also expected under data/EZGallery,
        // and the log shows the saved path.
        Assert.Matches(@"ScreenShot_\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d-\d{3}\.png$", saved);
        Assert.True(File.Exists(Path.Combine(data, "EZGallery", Path.GetFileName(saved))));
        Assert.Equal("Saved image to: " + saved, example.m_log.text);
        var listener = GameObject.Find("UnityGalleryListener");
        Frames(1);
        // The listener must be gone one frame after it answers, and the next save must make a new
        // one.
        Assert.Null(GameObject.Find("UnityGalleryListener"));
        example.SaveImageTexture();
        Assert.NotSame(listener, GameObject.Find("UnityGalleryListener"));
        int files = Directory.GetFiles(Album).Length;
        // Names differ only by the millisecond, so the pause gives the third save a new name
        // instead of overwriting the second file, which the copy does when names match.
        System.Threading.Thread.Sleep(5);
        example.SaveImageTexture();
        Assert.Equal(files + 1, Directory.GetFiles(Album).Length);

        // With no texture, nothing is saved and the log stays empty.
        example.myTexture = null;
        example.m_log.text = "";
        example.SaveImageTexture();
        Assert.Equal("", example.m_log.text);
    }

    [Fact]
    public void SaveImagePathSavesTheLogo()
    {
        example.SaveImagePath();
        Assert.Equal(File.ReadAllBytes(Path.Combine(Application.streamingAssetsPath, "logo.jpg")), File.ReadAllBytes(Path.Combine(Album, "logo.jpg")));
    }

    [Fact]
    public void WebImageIsDownloadedAndSavedEvenWhenAnotherSaveFinishesFirstAndAFailedDownloadIsLogged()
    {
        int port = FreePort();
        var web = new HttpListener();
        web.Prefixes.Add($"http://127.0.0.1:{port}/");
        web.Start();
        var answer = new System.Threading.Tasks.TaskCompletionSource();
        // The server holds its answer until answer is set, so the texture save below finishes
        // first. The web image must still be saved, and it must be logged last.
        web.GetContextAsync().ContinueWith(t =>
        {
            answer.Task.Wait();
            t.Result.Response.OutputStream.Write(new byte[] { 1, 2, 3 });
            t.Result.Response.Close();
        });
        EZGallery.SaveMediaToGallery($"http://127.0.0.1:{port}/art.png", "EZGallery");
        example.SaveImageTexture();
        Frames(2);
        answer.SetResult();
        Assert.True(Frames(() => File.Exists(Path.Combine(Album, "art.png"))));
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(Album, "art.png")));
        Assert.EndsWith("art.png", example.m_log.text);
        web.Close();

        // The listener is closed, so this download fails and the failure must reach the log as
        // "Error :".
        EZGallery.SaveMediaToGallery($"http://127.0.0.1:{port}/gone.png", "EZGallery");
        Assert.True(Frames(() => log.ToString().Contains("Error :")));
    }

    [Fact]
    public void SaveScreenShotSavesTheScreenAtTheEndOfTheFrame()
    {
        example.SaveScreenShot();
        // Right after the call nothing is saved: the shot is taken at the end of the frame and has
        // the screen's size.
        Assert.False(Directory.Exists(Album));
        Frames(1);
        var shot = new Texture2D(1, 1);
        Assert.True(shot.LoadImage(File.ReadAllBytes(Directory.GetFiles(Album).Single())));
        Assert.Equal((Screen.width, Screen.height), (shot.width, shot.height));
    }

    [Fact]
    public void AFileThePluginCannotSaveRaisesOnSaveError()
    {
        string reason = null;
        EZGallery.OnSaveError += r => reason = r;
        example.SaveImageTexture();
        // The missing source makes the copy throw, and the exception message, which names the
        // file, must come back through OnSaveError.
        EZGallery.SaveMediaToGallery(Path.Combine(data, "missing.png"), "EZGallery");
        Assert.Contains("missing.png", reason);
    }

    [Fact]
    public void OpenGalleryOpensTheMediaAddress()
    {
        example.OpenGallery();
        // The log must show the device's video media address being opened.
        Assert.Contains("OpenURL: content://media/external/video/media", log.ToString());
    }
}
