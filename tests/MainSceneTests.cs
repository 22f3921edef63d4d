/*
 * Drives the Main scene through the shared Game base. Each test either seeds PlayerPrefs or calls
 * StartMain, then calls HTTPManager methods directly and steps frames with Frames until the UI
 * reaches the expected state. Paintings come from the in-process server through Painting, so
 * stored gallery entries and created paintings share one source. Visibility is read from
 * localScale through Scale, where 0 means hidden and 1 means shown. Tests rely on Game's
 * constructor for a reset player and a fresh data folder.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MainSceneTests : Game
{
    [Fact]
    public void StoredPaintingsLoadWhileTheBarFillsThenStyle65()
    {
        // Data_imgCount is stored as a string; with "2" the gallery is expected to hold the
        // entries under keys GPGallery0 and GPGallery1.
        PlayerPrefs.SetString("Data_imgCount", "2");
        PlayerPrefs.SetString("GPGallery0", Painting("一"));
        PlayerPrefs.SetString("GPGallery1", Painting("二"));
        Scenes.Main();
        var manager = Object.FindObjectOfType<HTTPManager>();
        var bar = Find<Image>("LoadingScrollbar");
        var content = GameObject.Find("GalleryContent").transform;
        var fills = new List<float>();
        // The predicate records fillAmount on every frame until the panel disappears, so
        // intermediate values are captured; 0.5 is the halfway value for two paintings.
        Assert.True(Frames(() => { fills.Add(bar.fillAmount); return GameObject.Find("LoadingPanel") == null; }, 10));
        Assert.Contains(0.5f, fills);
        Assert.Equal(2, content.childCount);
        // Children keep their storage key as their name and follow load order. The width of 64
        // matches the default 64*48 size passed to Painting.
        Assert.Equal("GPGallery1", content.GetChild(1).name);
        Assert.Equal(64, content.GetChild(1).GetComponent<Image>().sprite.texture.width);
        // With stored paintings the style ends as "65" and BGBtn sits on the button named 65,
        // compared here by x. With none stored, the next test expects "34".
        Assert.Equal("65", manager.textStype);
        Assert.Equal(GameObject.Find("65").transform.position.x, GameObject.Find("BGBtn").transform.position.x);
    }

    [Fact]
    public void WithNoneStoredTheBarGoesAtOnce()
    {
        // StartMain already waited for LoadingPanel to vanish, so an empty gallery must finish
        // within that wait without creating any children.
        Assert.Equal("34", StartMain().textStype);
        Assert.Equal(0, GameObject.Find("GalleryContent").transform.childCount);
    }

    [Fact]
    public void CreatePaintShowsTheServersPainting()
    {
        var manager = StartMain();
        Find<InputField>("InputText").text = "天空之城";
        manager.CreatePaint();
        // The first state is read right after CreatePaint, before any frame runs. Later states are
        // added only when the text changes, so states holds each distinct message in order.
        var states = new List<string> { Find<Text>("StateText").text };
        Assert.False(Find<Button>("CreateBtn").interactable);
        Assert.True(Frames(() =>
        {
            var text = Find<Text>("StateText").text;
            if (text != states[^1]) states.Add(text);
            return text == "创作完成";
        }, 30));
        // Only the first two messages are fixed; the counting text may continue before the final
        // message appears.
        Assert.Equal(new[] { "开始绘制", "已等待1s" }, states.GetRange(0, 2));
        // Two more frames let the finished painting reach Image_Main and the finish clip start.
        Frames(2);
        var sprite = manager.Image_Main.sprite;
        Assert.Equal((1536, 1024), (sprite.texture.width, sprite.texture.height));
        var audio = manager.GetComponent<AudioSource>();
        Assert.True(audio.isPlaying && audio.clip == manager.clip_finish);
        Assert.Equal(1, Scale("AddToGallery"));
        Assert.Equal(1, Scale("ClearBtn"));
        Assert.True(Find<Button>("CreateBtn").interactable);
    }

    [Fact]
    public void CreatePaintWithTheServerDownGivesNoPainting()
    {
        var manager = StartMain();
        // FreePort stops its listener before returning, so requests to this port find nothing
        // listening.
        manager.serverAddress = "http://127.0.0.1:" + FreePort();
        manager.CreatePaint();
        // The test waits on the button instead of the state text, because the button becomes
        // interactable again after a failure. The five extra frames give any late handler time to
        // set a sprite.
        Assert.True(Frames(() => Find<Button>("CreateBtn").interactable, 10));
        Frames(5);
        Assert.Null(manager.Image_Main.sprite);
        Assert.Equal(0, Scale("AddToGallery"));
    }

    [Fact]
    public void UploadToGalleryKeepsThePaintingAcrossStarts()
    {
        var manager = StartMain();
        manager.CreatePaint();
        // ClearBtn at scale 1 marks a finished painting, which UploadToGallery needs.
        Assert.True(Frames(() => Scale("ClearBtn") == 1, 30));
        manager.UploadToGallery();
        Assert.Equal("1", PlayerPrefs.GetString("Data_imgCount"));
        Assert.Equal(1, GameObject.Find("GalleryContent").transform.childCount);
        Assert.Equal(0, Scale("AddToGallery"));

        // Reset followed by StartMain acts as a relaunch. PlayerPrefs and the data folder are
        // kept, so the gallery reloads from stored data.
        Player.Reset();
        manager = StartMain();
        var content = GameObject.Find("GalleryContent").transform;
        Assert.Equal(1536, content.GetChild(0).GetComponent<Image>().sprite.texture.width);
        // Calling LoadGallery again adds another copy rather than replacing the children, so the
        // count goes from 1 to 2.
        manager.LoadGallery();
        Assert.True(Frames(() => content.childCount == 2));
    }

    [Fact]
    public void SelectStylesMovesBGBtnAndClearHidesThePainting()
    {
        var manager = StartMain();
        manager.SelectStyles(47);
        Assert.Equal("47", manager.textStype);
        Assert.Equal(GameObject.Find("47").transform.position.y, GameObject.Find("BGBtn").transform.position.y);

        // A small sprite and a shown ClearBtn give ClearBtnEvent a finished painting to clear
        // without a server call.
        manager.Image_Main.sprite = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
        GameObject.Find("ClearBtn").transform.localScale = Vector3.one;
        manager.ClearBtnEvent();
        Assert.Null(manager.Image_Main.sprite);
        Assert.Equal(0, Scale("ClearBtn"));
        Assert.Equal(0, Scale("AddToGallery"));
    }

    [Fact]
    public void ModeSelectionShowsOnePageAndColoursItsButton()
    {
        var manager = StartMain();
        // GCode is set after start-up, so the settings page must read it when mode 4 is chosen
        // rather than at load.
        PlayerPrefs.SetString("GCode", "AGENT001");
        var pages = new[] { manager.CreatePage, manager.GalleryPage, manager.SalesPage, manager.SettingPage, manager.HelpPage };
        var buttons = new[] { manager.modebtn_Create, manager.modebtn_Gallery, manager.modebtn_Sales, manager.modebtn_Settings, manager.modebtn_Help };
        // Modes are 1-based. Mode n shows pages[n-1] at scale 1 and colours buttons[n-1] with
        // selectedColor. Every other page is at scale 0 and every other button is white.
        for (int mode = 1; mode <= 5; mode++)
        {
            manager.ModeSelection(mode);
            for (int i = 0; i < 5; i++)
            {
                Assert.Equal(i == mode - 1 ? 1 : 0, pages[i].transform.localScale.x);
                Assert.Equal(i == mode - 1 ? manager.selectedColor : Color.white, buttons[i].GetComponent<Image>().color);
            }
        }
        manager.ModeSelection(4);
        Assert.Equal("AGENT001", manager.UserGcode.text);
    }
}
