/*
 * Drives the Loading scene's Loadings component through the activation flow. It checks the
 * 8-character dynamic code shown and kept under the GCode pref, the refusal of a wrong or empty
 * key, the Space key resetting Active, the jump to the main scene when Active is On or on a first
 * iPhone open, the missing QR scene, and that Decrypt undoes Encrypt. Each test enters the scene
 * through Start, which loads "Loading" and lets two frames pass before it looks up Loadings.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ActivationTests : Game
{
    Loadings Start()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("Loading");
        Frames(2);
        return Object.FindObjectOfType<Loadings>();
    }

    [Fact]
    public void StartShowsCodeKeepsFirstCodeAndAsksForActivation()
    {
        var loadings = Start();
        // The label is "动态码:" followed by exactly 8 digits or capital letters, for example
        // 动态码:7K3Q9XZA, and the same 8 characters are saved as GCode.
        Assert.Matches("^动态码:[0-9A-Z]{8}$", loadings.code.text);
        Assert.Equal(loadings.code.text.Replace("动态码:", ""), PlayerPrefs.GetString("GCode"));
        Assert.True(loadings.activeGroup.activeSelf);

        // The scene starts a second time after Player.Reset with activeKey set, and GCode must
        // still hold the first code, so a code is made only when none is stored.
        var first = PlayerPrefs.GetString("GCode");
        Player.Reset();
        Loadings.activeKey = true;
        Start();
        Assert.Equal(first, PlayerPrefs.GetString("GCode"));
    }

    [Fact]
    public void WrongOrEmptyKeyIsRefusedAndKeysDoWhatUpdateSays()
    {
        var loadings = Start();
        loadings.inputText.text = "not a key";
        // Pressing Alpha2 with a string that is not a key in the field must log 解密失败!.
        Player.Press(KeyCode.Alpha2);
        Frames(1);
        Assert.Contains("解密失败!", log.ToString());
        loadings.inputText.text = "";
        loadings.Activation();
        Frames(2);
        // An empty key leaves Active unset, so it reads as the "Off" default, and the Loading
        // object is still in the scene.
        Assert.Equal("Off", PlayerPrefs.GetString("Active", "Off"));
        Assert.NotNull(GameObject.Find("Loading"));

        PlayerPrefs.SetString("Active", "On");
        // With Active set to On, pressing Space must set it back to Off.
        Player.Press(KeyCode.Space);
        Frames(1);
        Assert.Equal("Off", PlayerPrefs.GetString("Active"));
    }

    [Fact]
    public void ActivatedStartGoesToMain()
    {
        PlayerPrefs.SetString("Active", "On");
        Start();
        Assert.NotNull(Object.FindObjectOfType<HTTPManager>());
        Assert.Null(GameObject.Find("Loading"));
    }

    [Fact]
    public void FirstOpenOnIPhoneGoesToMainThenAsksForActivation()
    {
        // With no FirstOpen stored on iPhone, the first start goes to the main scene and stores
        // FirstOpen as TRUE, and the next start shows the activation group.
        Application.platform = RuntimePlatform.IPhonePlayer;
        Start();
        Assert.NotNull(Object.FindObjectOfType<HTTPManager>());
        Assert.Equal("TRUE", PlayerPrefs.GetString("FirstOpen"));

        Player.Reset();
        Assert.True(Start().activeGroup.activeSelf);
    }

    [Fact]
    public void ScanQRCodeSceneIsMissingAndScreenStays()
    {
        Start().ScanQRCode();
        Frames(2);
        // The scene name shows up in the log and Loadings is still found, so the screen does not
        // change.
        Assert.Contains("QRScanScene", log.ToString());
        Assert.NotNull(Object.FindObjectOfType<Loadings>());
    }

    [Fact]
    public void DecryptReversesEncrypt()
    {
        Assert.Equal("天空之城 painting", Loadings.Decrypt(Loadings.Encrypt("天空之城 painting", "7K3Q9XZA"), "7K3Q9XZA"));
    }
}
