/*
 * Covers the sample scene's components along with two helpers used by the Main scene. The Samples
 * scene is loaded through SceneManager, while other tests build their own GameObjects or
 * validators or start Main. Console output captured in log shows calls such as ExecuteJS. Timing
 * and input checks step frames and compare sprites, positions or scales after each step.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SamplesTests : Game
{
    void Samples()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("Samples");
        // Two frames let the loaded scene's objects start before they are looked up.
        Frames(2);
    }

    [Fact]
    public void DropdownShowsBothValuesOrAsksForASelection()
    {
        Samples();
        var sample = Object.FindObjectOfType<DropdownSample>();
        // No selection has been made yet, so the button must report the error text.
        sample.OnButtonClick();
        Assert.Equal("Error: Please make a selection", Find<TextMeshProUGUI>("DropdownText").text);
        Find<TMP_Dropdown>("Dropdown").value = 2;
        Find<TMP_Dropdown>("DropdownWithPlaceholder").value = 0;
        sample.OnButtonClick();
        // The text gives the first dropdown's value and then the placeholder dropdown's value,
        // joined by a dash.
        Assert.Equal("Selected values:\n2 - 0", Find<TextMeshProUGUI>("DropdownText").text);
    }

    [Fact]
    public void PingFromThePageRunsTheScript()
    {
        Samples();
        var bridge = Object.FindObjectOfType<InAppBrowserBridge>();
        // Only "ping" triggers a reply, so "pong" must run no script.
        bridge.onJSCallback.Invoke("pong");
        Assert.DoesNotContain("ExecuteJS", log.ToString());
        bridge.onJSCallback.Invoke("ping");
        Assert.Contains("Ping message received!", log.ToString());
        Assert.Contains("ExecuteJS: alert('pong!')", log.ToString());
    }

    [Fact]
    public void ValidatorsTakeDigitsAndFormatAPhoneNumber()
    {
        string text = "12";
        int pos = 2;
        // For a non-digit the validator returns 0 and leaves the text unchanged. A digit is
        // appended and the caret moves past it, so "12" at 2 becomes "123" at 3.
        Assert.Equal((char)0, new TMP_DigitValidator().Validate(ref text, ref pos, 'a'));
        Assert.Equal('3', new TMP_DigitValidator().Validate(ref text, ref pos, '3'));
        Assert.Equal(("123", 3), (text, pos));

        var phone = new TMP_PhoneNumberValidator();
        text = "";
        // The phone validator drops the x and formats the ten digits into brackets, a space and a
        // dash.
        foreach (var ch in "12x34567890") phone.Validate(ref text, ref pos, ch);
        Assert.Equal("(123) 456-7890", text);
    }

    [Fact]
    public void LoadingAnimationShowsEverySpriteInTurn()
    {
        var image = new GameObject("Drawing").AddComponent<Image>();
        var animation = image.gameObject.AddComponent<LoadingImgAN>();
        animation.imgs = new[] { Sprite.Create(new Texture2D(1, 1), new Rect(), Vector2.zero), Sprite.Create(new Texture2D(1, 1), new Rect(), Vector2.zero) };
        // The bounded waits time each sprite. The second sprite must not appear within 2.5 s but
        // must appear within 1.5 s more, and then the sequence returns to the first.
        Assert.True(Frames(() => image.sprite == animation.imgs[0], 4));
        Assert.False(Frames(() => image.sprite == animation.imgs[1], 2.5));
        Assert.True(Frames(() => image.sprite == animation.imgs[1], 1.5));
        Assert.True(Frames(() => image.sprite == animation.imgs[0], 3.5));
    }

    [Fact]
    public void PressingThePaintingFreesItToMoveAndScale()
    {
        var painting = StartMain().Image_Main.transform;
        // Before the painting is pressed, a touch move must not shift it.
        Player.Touch(new Touch { phase = TouchPhase.Moved, deltaPosition = new Vector2(10, 20) });
        Frames(1);
        Assert.Equal(0, painting.localPosition.x);

        Input.mousePosition = painting.position;
        Player.Press(KeyCode.Mouse0);
        Frames(1);
        Player.Touch(new Touch { phase = TouchPhase.Moved, deltaPosition = new Vector2(10, 20) });
        Frames(1);
        // A delta of (10, 20) moves the painting by (6, 12), which is 0.6 of the delta.
        Assert.Equal((6f, 12f), (painting.localPosition.x, painting.localPosition.y));

        Player.Touch(new Touch(), new Touch { phase = TouchPhase.Began, position = new Vector2(100, 0) });
        Frames(1);
        // Each move is checked against its listed scale, which stays at 2 as the touches spread
        // and drops to 0.8 as they close.
        foreach (var (x, scale) in new[] { (600, 2f), (1600, 2f), (1000, 0.8f), (500, 0.8f) })
        {
            Player.Touch(new Touch(), new Touch { phase = TouchPhase.Moved, position = new Vector2(x, 0) });
            Frames(1);
            Assert.Equal(scale, painting.localScale.x, 3);
        }

        Player.Release(KeyCode.Mouse0);
        Frames(1);
        Player.Touch(new Touch { phase = TouchPhase.Moved, deltaPosition = new Vector2(10, 20) });
        Frames(1);
        // After the release, moves no longer apply, so x stays at 6.
        Assert.Equal(6f, painting.localPosition.x);
    }

    [Fact]
    public void SaveImgAudioPlaysAndDeCompressCopiesTheTexture()
    {
        var manager = StartMain();
        manager.PlaySaveImgAudio();
        Assert.True(manager.saveimgAudio.isPlaying);

        var source = new Texture2D(1, 1);
        Assert.True(source.LoadImage(System.Convert.FromBase64String(Painting("副本", "7*5"))));
        // DeCompress must return a separate texture with the same size and the same raw data.
        var copy = manager.DeCompress(source);
        Assert.NotSame(source, copy);
        Assert.Equal((7, 5), (copy.width, copy.height));
        Assert.Equal(source.GetRawTextureData(), copy.GetRawTextureData());
    }
}
