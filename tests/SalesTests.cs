/*
 * Exercises the sales page. OpenSales stores a given number of server paintings, starts Main,
 * opens mode 3 and waits until the loading text is hidden. Tap sends a pointer press and release
 * on an item and runs one frame, so two Taps in a row form a double tap. Alipay fills both payment
 * fields and submits them, and OnSale finds the server's sales key for an account. The fields
 * manager and content are set by OpenSales and used by every test after it.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SalesTests : Game
{
    HTTPManager manager;
    Transform content;

    HTTPManager OpenSales(int paintings)
    {
        PlayerPrefs.SetString("Data_imgCount", paintings.ToString());
        for (int i = 0; i < paintings; i++) PlayerPrefs.SetString("GPGallery" + i, Painting("画" + i));
        manager = StartMain();
        content = GameObject.Find("SalesContent").transform;
        manager.ModeSelection(3);
        Assert.True(Frames(() => Scale("LoadingSalesObjText") == 0));
        return manager;
    }

    static void Tap(Transform item)
    {
        Player.Pointer(item.gameObject, TouchPhase.Began);
        Player.Pointer(item.gameObject, TouchPhase.Ended);
        Frames(1);
    }

    void Alipay(string account)
    {
        Find<InputField>("ZFBAccount").text = account;
        Find<InputField>("ZFBName").text = "张三";
        manager.ZFBBtnEvent();
    }

    /// <summary>
    /// Listing keys end with the marker, then the account and the name joined by +. The method
    /// returns null when no listing matches, which the tests use to confirm a takedown.
    /// </summary>
    string OnSale(string account) => server.sales.Keys.FirstOrDefault(k => k.EndsWith("上架" + account + "+张三"));

    [Fact]
    public void OpeningTheSalesPageListsThePaintingsOnceUntilTheGalleryChanges()
    {
        OpenSales(2);
        // Items are named after their gallery keys, in storage order.
        Assert.Equal(new[] { "GPGallery0", "GPGallery1" }, Enumerable.Range(0, content.childCount).Select(i => content.GetChild(i).name));
        Assert.NotNull(content.GetChild(0).GetComponent<SalesIMG>());
        var first = content.GetChild(0);
        // Reopening mode 3 with an unchanged gallery must keep the same item objects rather than
        // rebuild them.
        manager.ModeSelection(3);
        Frames(5);
        Assert.Same(first, content.GetChild(0));

        manager.CreatePaint();
        Assert.True(Frames(() => Scale("ClearBtn") == 1, 30));
        manager.UploadToGallery();
        manager.ModeSelection(3);
        // After an upload, reopening rebuilds the list: there are three items, and the old first
        // item is destroyed, which Unity's == reports as null.
        Assert.True(Frames(() => content.childCount == 3 && first == null));
    }

    [Fact]
    public void DoubleTapChoosesAPaintingSingleTapAndLongPressDoNot()
    {
        OpenSales(2);
        var box = Find<Image>("SalesBox");
        Tap(content.GetChild(0));
        // This waits for the CheckPressDown invoke from the first tap to lapse, so the next tap
        // counts as a new single tap and not as the second half of a double.
        Assert.True(Frames(() => !content.GetChild(0).GetComponent<SalesIMG>().IsInvoking("CheckPressDown"), 2));
        Tap(content.GetChild(0));
        Assert.Null(box.sprite);

        // A press held for 60 frames must log the long-press message. The Tap that follows still
        // chooses the painting, putting its sprite in SalesBox and showing both confirm buttons at
        // scale 2.4.
        Player.Pointer(content.GetChild(1).gameObject, TouchPhase.Began);
        Frames(60);
        Assert.Contains("长按", log.ToString());
        Tap(content.GetChild(1));
        Assert.Same(content.GetChild(1).GetComponent<Image>().sprite, box.sprite);
        Assert.Equal("GPGallery1", HTTPManager.SalesImgName);
        Assert.Equal(2.4f, Scale("QueRenShouMaiBtn"));
        Assert.Equal(2.4f, Scale("QuXiaoShouMaiBtn"));

        // With salesState set, a double tap on another item must leave SalesImgName unchanged.
        HTTPManager.salesState = true;
        Tap(content.GetChild(0));
        Tap(content.GetChild(0));
        Assert.Equal("GPGallery1", HTTPManager.SalesImgName);
    }

    [Fact]
    public void ZFBBtnEventKeepsAccountAndNameAndLocksThem()
    {
        OpenSales(0);
        Alipay("pay@example.com");
        // Account and name are stored joined by + under ZFBInfo, the same pair that ends the
        // server's listing key.
        Assert.Equal("pay@example.com+张三", PlayerPrefs.GetString("ZFBInfo"));
        Assert.False(Find<InputField>("ZFBAccount").interactable);
        Assert.False(Find<InputField>("ZFBName").interactable);
    }

    [Fact]
    public void ConformSaleSendsThePaintingAndXiaJiaAndCancelSaleTakeItDown()
    {
        OpenSales(1);
        Tap(content.GetChild(0));
        Tap(content.GetChild(0));
        // With no payment details stored, ConformSale must send nothing. XiaJia is then called
        // before the details are entered.
        manager.ConformSale();
        Frames(20);
        Assert.Null(OnSale("13800000000"));
        manager.XiaJia();

        Alipay("13800000000");
        Tap(content.GetChild(0));
        Tap(content.GetChild(0));
        manager.ConformSale();
        Assert.True(Frames(() => OnSale("13800000000") != null));
        // The key is 8 to 14 digits followed by the fixed marker, the account and the name. Its
        // value must equal the stored gallery string.
        Assert.Matches(new Regex(@"^\d{8,14}【上架&下架】上架13800000000\+张三$"), OnSale("13800000000"));
        Assert.Equal(PlayerPrefs.GetString("GPGallery0"), server.sales[OnSale("13800000000")]);
        Assert.Equal("审核中", Find<Text>("ReviewText").text);
        Assert.Equal(2.4f, Scale("XiaJiaBtn"));

        // XiaJia removes the listing on the server and resets the page: SalesBox is emptied, and
        // the XiaJia and confirm buttons are hidden.
        manager.XiaJia();
        Assert.True(Frames(() => OnSale("13800000000") == null));
        Assert.Null(Find<Image>("SalesBox").sprite);
        Assert.Equal(0, Scale("XiaJiaBtn"));
        Assert.Equal(0, Scale("QueRenShouMaiBtn"));

        Tap(content.GetChild(0));
        Tap(content.GetChild(0));
        manager.ConformSale();
        Assert.True(Frames(() => OnSale("13800000000") != null));
        // CancelSale also takes the listing down, and it clears salesState as well.
        manager.CancelSale();
        Assert.True(Frames(() => OnSale("13800000000") == null));
        Assert.False(HTTPManager.salesState);
    }

    [Fact]
    public void OpenURLOpensTheAddress()
    {
        OpenSales(0).OpenURL("https://example.com/shop");
        // Game routes console output into log, so the address passed to OpenURL is read back from
        // there.
        Assert.Contains("OpenURL: https://example.com/shop", log.ToString());
    }
}
