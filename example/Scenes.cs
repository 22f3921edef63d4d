// The scenes, built in code where Unity would load them from scene files. Missing art (sprites,
// textures, clips) is blank. The painting server and the database come from the environment.
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// Gives the fallback only when the variable is not set at all.
    /// </summary>
    public static string Env(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;

    /// <summary>
    /// The names here are the ones SceneManager.LoadScene and the command line can ask for.
    /// </summary>
    public static void Register()
    {
        Player.RegisterScene("Loading", Loading);
        Player.RegisterScene("Main", Main);
        Player.RegisterScene("Samples", Samples);
    }

    /// <summary>
    /// Parents first, then sets position and scale, so both are local to the parent; a null parent
    /// keeps the object at the root.
    /// </summary>
    static GameObject Obj(string name, Transform parent, float x = 0, float y = 0, float scale = 1)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        go.transform.localPosition = new Vector3(x, y, 0);
        go.transform.localScale = new Vector3(scale, scale, scale);
        return go;
    }

    static T Add<T>(string name, Transform parent, float x = 0, float y = 0, float scale = 1) where T : Component =>
        Obj(name, parent, x, y, scale).AddComponent<T>();

    /// <summary>
    /// A sprite over a whole 4 by 4 texture, pivot at its centre.
    /// </summary>
    static Sprite Blank() => Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));

    /// <summary>
    /// Every connection setting of the Read component comes from an environment variable, with a
    /// local fallback.
    /// </summary>
    static void Database(Read read)
    {
        read.host = Env("DB_HOST", "127.0.0.1");
        read.database = Env("DB_NAME", "painting");
        read.user = Env("DB_USER", "painting");
        read.password = Env("DB_PASSWORD", "painting");
        read.charset = Env("DB_CHARSET", "utf8mb4");
    }

    public static void Loading()
    {
        var go = new GameObject("Loading");
        var loadings = go.AddComponent<Loadings>();
        Database(go.AddComponent<Read>());
        // Inactive from the start, so the group and its children are left out of the scene walk:
        // GameObject.Find cannot reach code or inputText and their scripts get no Start or Update
        // until it is activated.
        loadings.activeGroup = Obj("activeGroup", null);
        loadings.activeGroup.SetActive(false);
        loadings.code = Add<Text>("code", loadings.activeGroup.transform);
        loadings.inputText = Add<InputField>("inputText", loadings.activeGroup.transform);
    }

    public static void Main()
    {
        new GameObject("EventSystem").AddComponent<EventSystem>();
        // A plain object as the root of the pages; it carries no canvas component.
        var canvas = new GameObject("Canvas").transform;
        var go = new GameObject("HTTPManager");
        var m = go.AddComponent<HTTPManager>();
        Database(go.AddComponent<Read>());
        go.AddComponent<AudioSource>();
        m.serverAddress = Env("PAINT_SERVER", "http://127.0.0.1:8003");
        m.clip_finish = new AudioClip { name = "finish" };
        m.clip_error = new AudioClip { name = "error" };
        m.selectedColor = new Color(1, 0.75f, 0.25f);
        m.saveimgAudio = new GameObject("SaveImgAudio").AddComponent<AudioSource>();
        m.saveimgAudio.clip = new AudioClip { name = "saveimg" };

        // The assignment stores the page in CreatePage and the expression gives its transform for
        // the children below.
        var create = (m.CreatePage = Obj("CreatePage", canvas)).transform;
        Obj("CreatePageScrollView", create);
        m.Image_Main = Add<Image>("Image", create);
        m.Image_Main.gameObject.AddComponent<TouchScreen>();
        m.inputtext = Add<InputField>("InputText", create, 0, 600);
        m.styletext = Add<InputField>("StyleText", create, 0, 500);
        Add<Button>("CreateBtn", create, 0, -1200);
        Add<Button>("AddToGallery", create, -300, -1200, 0);
        Add<Button>("ClearBtn", create, 300, -1200, 0);
        Add<Text>("StateText", create, 0, -1100);
        var styles = Obj("Styles", create, 0, 900).transform;
        Obj("BGBtn", styles);
        // Range(30, 40) gives 30 to 69, forty objects named by number on a grid 110 apart: x from
        // the last digit, y from the tens, so 47 lands at (770, 440).
        m.Styles = Enumerable.Range(30, 40).Select(i => Obj(i.ToString(), styles, (i % 10) * 110, (i / 10) * 110)).ToArray();
        // Drawing gets LoadingImgAN, then an Image and three blank frames, and starts inactive.
        m.drawingObj = Add<LoadingImgAN>("Drawing", create, 0, -760).gameObject;
        m.drawingObj.AddComponent<Image>();
        m.drawingObj.GetComponent<LoadingImgAN>().imgs = new[] { Blank(), Blank(), Blank() };
        m.drawingObj.SetActive(false);

        // GalleryPage, SalesPage, SettingPage and HelpPage start at scale 0, CreatePage at 1; a
        // zero-scaled parent puts every child's world position on its own, since the local offset
        // is multiplied by 0.
        m.GalleryPage = Obj("GalleryPage", canvas, 0, 0, 0);
        // Two levels down: GalleryPage holds GalleryPageScrollView, which holds GalleryContent,
        // and only the innermost transform is kept.
        m.galleryContent = Obj("GalleryContent", Obj("GalleryPageScrollView", m.GalleryPage.transform).transform).transform;

        var sales = (m.SalesPage = Obj("SalesPage", canvas, 0, 0, 0)).transform;
        m.salesContent = Obj("SalesContent", sales, 0, -600).transform;
        Add<Text>("LoadingSalesObjText", sales).text = "加载中";
        Add<Image>("SalesBox", sales, 0, 500);
        Add<Button>("QueRenShouMaiBtn", sales, -300, 200, 0);
        Add<Button>("QuXiaoShouMaiBtn", sales, 300, 200, 0);
        Add<Button>("XiaJiaBtn", sales, 0, 200, 0);
        Add<Text>("ReviewText", sales, 0, 300, 0);
        Add<InputField>("ZFBAccount", sales, 0, 900);
        Add<InputField>("ZFBName", sales, 0, 800);

        var setting = (m.SettingPage = Obj("SettingPage", canvas, 0, 0, 0)).transform;
        m.UserGcode = Add<Text>("UserGcode", setting, 0, 800);
        m.settingGroup1 = Obj("SettingGroup1", setting);
        Add<Button>("DLSBtn", m.settingGroup1.transform, 0, 0, 0);
        m.settingGroup2 = Obj("SettingGroup2", setting);
        // Inactive like the Loading group, so Find and the frame loop skip its buttons and groups
        // until it is activated.
        m.settingGroup2.SetActive(false);
        var group2 = m.settingGroup2.transform;
        m.qianbaoBtn = Add<Button>("QianbaoBtn", group2, -300, 600);
        m.zhangdanBtn = Add<Button>("ZhangdanBtn", group2, 0, 600);
        m.yonghuBtn = Add<Button>("YonghuBtn", group2, 300, 600);
        m.qianbaoGroup = Obj("QianbaoGroup", group2);
        m.qianbaoText = Add<Text>("QianbaoText", m.qianbaoGroup.transform);
        m.alipayInfoText = Add<Text>("AlipayInfoText", m.qianbaoGroup.transform, 0, -100);
        m.zhangdanGroup = Obj("ZhangdanGroup", group2);
        Obj("ZhangDanContent", m.zhangdanGroup.transform);
        m.yonghuGroup = Obj("YonghuGroup", group2);
        Obj("YongHuContent", m.yonghuGroup.transform);

        m.HelpPage = Obj("HelpPage", canvas, 0, 0, 0);
        var modes = Obj("ModeButtons", canvas, 0, -1800).transform;
        m.modebtn_Create = Add<Button>("CreateModeBtn", modes, -400);
        m.modebtn_Gallery = Add<Button>("GalleryModeBtn", modes, -200);
        m.modebtn_Sales = Add<Button>("SalesModeBtn", modes, 0);
        m.modebtn_Settings = Add<Button>("SettingsModeBtn", modes, 200);
        m.modebtn_Help = Add<Button>("HelpModeBtn", modes, 400);
        // Every button gets an Image: the five mode buttons and the three in SettingGroup2.
        foreach (var b in new[] { m.modebtn_Create, m.modebtn_Gallery, m.modebtn_Sales, m.modebtn_Settings, m.modebtn_Help, m.qianbaoBtn, m.zhangdanBtn, m.yonghuBtn })
            b.gameObject.AddComponent<Image>();

        m.LoadingScrollbar = Add<Image>("LoadingScrollbar", Obj("LoadingPanel", canvas, 0, 1800).transform).gameObject;
        m.LoadingScrollbar.GetComponent<Image>().fillAmount = 0;
    }

    public static void Samples()
    {
        // Samples builds three unrelated root objects, one per sample script.
        var gallery = Add<Gallery_Example>("Gallery_Example", null);
        gallery.myTexture = new Texture2D(64, 64);
        gallery.m_log = Add<Text>("Log", gallery.transform);

        var dropdown = Add<DropdownSample>("DropdownSample", null);
        // DropdownSample keeps these in private fields, so they are set by reflection through Set.
        Set(dropdown, "text", Add<TextMeshProUGUI>("DropdownText", dropdown.transform));
        Set(dropdown, "dropdownWithoutPlaceholder", Add<TMP_Dropdown>("Dropdown", dropdown.transform));
        var placeholder = Add<TMP_Dropdown>("DropdownWithPlaceholder", dropdown.transform);
        // Its value is -1, unlike the other dropdown, which keeps its default.
        placeholder.value = -1;
        Set(dropdown, "dropdownWithPlaceholder", placeholder);

        // One object carries both JSExecute and InAppBrowserBridge, so a SendMessage to it reaches
        // both.
        Add<JSExecute>("JSExecute", null).gameObject.AddComponent<InAppBrowserBridge>();
    }

    // What the scene file would fill in: a [SerializeField] private field.
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
}
