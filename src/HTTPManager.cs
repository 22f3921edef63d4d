/*
 * Runs a single-scene Unity app that posts a text prompt to a server, shows the returned base64
 * image, keeps a gallery of saved images and switches between five pages. PlayerPrefs is the
 * shared store: Data_imgCount holds how many images were saved and GPGallery0 to GPGallery(n-1)
 * hold their base64 strings. UploadToGallery writes these keys, and NewIMG, AsynLoadImg and
 * UpdateSalePage read them back. Network work runs in coroutines that post '@'-delimited UTF-8
 * text to serverAddress and then update UI objects looked up by name. Public static fields such as
 * galleryHasChange, lockImage and balance hold state that is not tied to one instance.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using UnityEngine.Android;
using System;
using System.Security.Policy;

/// <summary>
/// Expects to sit on a GameObject that also has an AudioSource, because completion and error sounds
/// use GetComponent&lt;AudioSource&gt;().
/// </summary>
public class HTTPManager : MonoBehaviour
{
    //定义为全局变量
    int count = 0;
    /// <summary>
    /// Prompt text sent as the first payload field; Start resets it to "空" and CreatePaint
    /// overwrites it from inputtext.
    /// </summary>
    public string text = "天空之城";
    /// <summary>
    /// Style id sent as the second payload field; Start sets "34" and SelectStyles replaces it with
    /// the chosen number.
    /// </summary>
    public string textStype = "未来主义";
    /// <summary>
    /// Sent unchanged as the third payload field of every drawing request.
    /// </summary>
    public string textResolution = "1536*1024";
    /// <summary>
    /// Holds the latest raw server reply until Base64ToIMG strips its data-URI prefix and decodes
    /// it.
    /// </summary>
    public string base64 = "hausdfhisuhd...................";            //收到的信息
    public Image Image_Main;
    public InputField inputtext;
    public InputField styletext;
    public GameObject[] Styles;
    public AudioClip clip_finish, clip_error;
    public Color selectedColor;
    public Button modebtn_Create, modebtn_Gallery, modebtn_Sales, modebtn_Settings, modebtn_Help;
    /// <summary>
    /// Records the last mode passed to ModeSelection, even a value outside 1 to 5 that changes no
    /// page.
    /// </summary>
    public int currentState = 1;//1:创建 2:图库 3：销售 4：设置 5：帮助
    /// <summary>
    /// Mirrors the Data_imgCount PlayerPrefs entry and grows by one per UploadToGallery call.
    /// </summary>
    private int imgCount = 0;//图库里面图片数量
    /// <summary>
    /// Next gallery index NewIMG will load; it increases on every tick, including ticks after
    /// loading is finished.
    /// </summary>
    private int indexCount = 0;//载入图库图片的顺序
    public GameObject LoadingScrollbar,CreatePage,GalleryPage,SalesPage, SettingPage, HelpPage;//传入页面
    public Transform galleryContent, salesContent;//传入图库列表中的content
    /// <summary>
    /// Set by UnityWebRequestPostSale to true on a successful reply and false on a network or HTTP
    /// error.
    /// </summary>
    private bool shangjiaxiajiaKey = false;//上架下架是否成功
    public GameObject drawingObj;
    public AudioSource saveimgAudio;
    public GameObject settingGroup1, settingGroup2, qianbaoGroup, zhangdanGroup, yonghuGroup;
    public Button yonghuBtn, zhangdanBtn, qianbaoBtn;
    public Text qianbaoText, alipayInfoText,UserGcode;
    /// <summary>
    /// The literal "NULL" means no account is stored, and ShouMaiOrXiaJia sends nothing while it
    /// holds that value.
    /// </summary>
    private string zfbInfo = "NULL";
    /// <summary>
    /// The last image decoded by Base64ToIMG, without its data-URI prefix; UploadToGallery saves
    /// exactly this string.
    /// </summary>
    private string currentImgBase64 = "";
    /// <summary>
    /// Both drawing coroutines are kept here so the first successful response can stop them with
    /// StopCoroutine.
    /// </summary>
    private Coroutine[] paintRequests = new Coroutine[2];//同时发出的两次绘制请求
    /// <summary>
    /// UpdateSalePage rebuilds the sales list only while this is true and then clears it; Start and
    /// UploadToGallery set it again.
    /// </summary>
    public static bool galleryHasChange = true;//通知有图片更改或有新图片新增
    /// <summary>
    /// Set to false when a press starts on the UI object named "Image" and back to true when the
    /// mouse button is released.
    /// </summary>
    public static bool lockImage = true;//图片暂停换场景用
    public static bool salesState = false;
    /// <summary>
    /// Used as a PlayerPrefs key whose stored base64 is sent with a sales request, so it must name
    /// a saved GPGallery entry.
    /// </summary>
    public static string SalesImgName = "";
    /// <summary>
    /// Shown with two decimals by QianbaoBtnEvent and zeroed by TiXianBtnEvent.
    /// </summary>
    public static float balance = 0f;//记录余额
    public static string alipayInfo = "";
    public string AdminUserFileName = "";
    public string AdminUserState = "";
    /// <summary>
    /// Every request in this class posts to this address.
    /// </summary>
    public string serverAddress = "http://203.0.113.10:8003";//服务器地址
    // Start is called before the first frame update
    void Start()
    {
        // Resetting the statics matters because static fields keep their values while the app
        // runs, even when this component is created again.
        salesState = false;
        galleryHasChange = true;
        //默认数据
        text = "空";
        textStype = "34";
        textResolution = "1536*1024";
        // int.Parse throws if the stored value is not an integer; a missing key reads as "0",
        // which means an empty gallery.
        imgCount = int.Parse(PlayerPrefs.GetString("Data_imgCount","0"));//获取图库数量
        // NewIMG first runs after 1 s and then every 0.2 s, one image per tick; for 10 saved
        // images the last one loads at about 1 + 9 × 0.2 = 2.8 s.
        InvokeRepeating("NewIMG", 1, 0.2f);
        zfbInfo = PlayerPrefs.GetString("ZFBInfo", "NULL");

        //iPad屏幕适配
        if (SystemInfo.deviceModel.Contains("iPad"))
        {
            // On iPad the create and gallery scroll views are moved and the main image is shrunk
            // to 0.8 scale.
            GameObject.Find("CreatePageScrollView").transform.localPosition = new Vector3(0, 253, 0);
            GameObject.Find("GalleryPageScrollView").transform.localPosition = new Vector3(0, -450, 0);
            Image_Main.gameObject.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
        }
    }

    private void LoadSaleIMG()
    {
    }//加载我上架的

    #region 数据更新

    //加载图库
    public void LoadGallery()
    {
        // Builds gallery entries in one coroutine, independent of the timed NewIMG loading, and
        // places them in the same galleryContent.
        StartCoroutine(AsynLoadImg());
    }

    /// <summary>
    /// Waits one frame before creating each image so decoding is spread over frames, and skips
    /// entries of 100 characters or fewer.
    /// </summary>
    IEnumerator AsynLoadImg()
    {
        for (int i = 0; i < imgCount; i++)
        {
            string base64 = PlayerPrefs.GetString("GPGallery" + i);
            if (base64.Length > 100)
            {
                //创建图片
                yield return new WaitForEndOfFrame();
                GameObject gm = (GameObject)Instantiate(Resources.Load("GalleryImg"), galleryContent);
                // The object name keeps the storage index, so GPGallery3 is still named GPGallery3
                // even when earlier entries were skipped.
                gm.name = "GPGallery" + i.ToString();
                byte[] imageBytes = Convert.FromBase64String(base64);
                // The initial size does not matter, because LoadImage resizes the texture to the
                // decoded image's own dimensions.
                Texture2D tempTexture = new Texture2D(960, 1568); // need to know the size of the sprite
                tempTexture.LoadImage(imageBytes);
                // The pivot is (0.5, 0.5), which is the sprite's centre.
                gm.GetComponent<Image>().sprite = Sprite.Create(tempTexture, new Rect(0, 0, tempTexture.width, tempTexture.height), new Vector2(0.5f, 0.5f));
            }
        }
    }//异步加载图片

    /// <summary>
    /// Called by InvokeRepeating; each call adds at most one stored image and advances the loading
    /// bar.
    /// </summary>
    private void NewIMG()
    {
        if (indexCount < imgCount)
        {
            string base64 = PlayerPrefs.GetString("GPGallery" + indexCount);
            if (base64.Length > 100)
            {
                //创建图片
                GameObject gm = (GameObject)Instantiate(Resources.Load("GalleryImg"), galleryContent);
                gm.name = "GPGallery" + indexCount.ToString();
                byte[] imageBytes = Convert.FromBase64String(base64);
                Texture2D tempTexture = new Texture2D(960, 1568); // need to know the size of the sprite
                tempTexture.LoadImage(imageBytes);
                gm.GetComponent<Image>().sprite = Sprite.Create(tempTexture, new Rect(0, 0, tempTexture.width, tempTexture.height), new Vector2(0.5f, 0.5f));
            }
            // Progress is indexCount / imgCount before the increment, so 4 images show 0, 0.25,
            // 0.5 and 0.75; the bar is destroyed on the last tick and never shows 1.
            float loadingDegree = (float)indexCount / imgCount;
            LoadingScrollbar.GetComponent<Image>().fillAmount = loadingDegree;
            // Completion work runs on the tick for the last index: it removes the loading bar
            // after 0.2 s, sends CheckDLMode and selects style 65.
            if (indexCount == imgCount - 1)
            {
                Destroy(LoadingScrollbar.transform.parent.gameObject, 0.2f);
                // SendMessage with its default options reports an error if no component on this
                // GameObject has a CheckDLMode method.
                gameObject.SendMessage("CheckDLMode");
                SelectStyles(65);
            }
        }
        else
            CancelInvoke("NewIMG");
        // The increment happens on every tick, so each stored index is processed only once.
        indexCount++;
        // With an empty gallery the first tick stops the timer and removes the loading bar at
        // once, without calling SelectStyles.
        if (imgCount < 1)
        {
            CancelInvoke("NewIMG");
            Destroy(LoadingScrollbar.transform.parent.gameObject, 0.2f);
            gameObject.SendMessage("CheckDLMode");
        }
    }


    private void Update()
    {
        #region 按键调试，用来获取用户列表或更改用户状态
        // Keys 1 and 2 send the admin user-list and user-state requests with the current
        // AdminUserFileName and AdminUserState.
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            GetUserList();
        }
        if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            SetUserState();
        }
        #endregion


        if (Input.GetKeyDown(KeyCode.C))
        {
            ChaXunShouMai();
        }

        #region 手指按下的时候检测有没有按在图片上，按在图片上的时候将图片上的特效隐藏
        if (Input.GetKeyDown(KeyCode.Mouse0))
        {
            // Only the lockImage side effect is used; the returned bool is not read here.
            IsPointerOverGameObject(Input.mousePosition);
        }
        if (Input.GetKeyUp(KeyCode.Mouse0))
        {
            lockImage = true;
        }
        #endregion
    }
    #endregion

    #region 创建图片&下载图片
    //文字转图片
    public void CreatePaint()
    {
        //把图片清空并隐藏自己
        GameObject.Find("Image").GetComponent<Image>().sprite = null;
        // The button stays disabled until a response arrives or CountTime reaches 120 s.
        GameObject.Find("CreateBtn").GetComponent<Button>().interactable = false;

        GameObject.Find("AddToGallery").transform.localScale = new Vector3(0, 0, 0);
        GameObject.Find("ClearBtn").transform.localScale = new Vector3(0, 0, 0);
        text = inputtext.text;
        count = 0;
        // Fields are wrapped in '@'; for example text "cat", style "65" and resolution "1536*1024"
        // give "@cat@65@1536*1024@".
        string json = "@" + text + "@" + textStype + "@" + textResolution + "@";
        GameObject.Find("StateText").GetComponent<Text>().text = "开始绘制";
        //按格子顺序显示
        drawingObj.SetActive(true);
        drawingObj.transform.localScale = new Vector3(130, 130, 130);
        GameObject.Find("Image").transform.localPosition = new Vector3(0, -760, 0);
        // Scaling to zero hides the image but keeps it active, so GameObject.Find("Image") can
        // still find it.
        GameObject.Find("Image").transform.localScale = new Vector3(0, 0, 0);//隐藏按钮
        
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(json);
        //显示创建总时长
        InvokeRepeating("CountTime", 0, 1);
        //下载
        paintRequests[0] = StartCoroutine(UnityWebRequestPost(serverAddress, bytes));
        paintRequests[1] = StartCoroutine(UnityWebRequestPost(serverAddress, bytes));
    }

    /// <summary>
    /// The using declaration disposes the request when the coroutine ends or is stopped.
    /// </summary>
    IEnumerator UnityWebRequestPost(string url, byte[] postBytes)
    {
        using UnityWebRequest request = new UnityWebRequest(url, "POST");
        // 上传处理
        request.uploadHandler = new UploadHandlerRaw(postBytes);
        request.downloadHandler = new DownloadHandlerBuffer();
        // The 120 s timeout matches the limit at which CountTime reports a timeout.
        request.timeout = 120;//120s超时
        request.SetRequestHeader("Content-Type", "application/json");
        // 发送请求等待获得回应
        yield return request.SendWebRequest();
        //提示是否创作超时
        CancelInvoke("CountTime");

        GameObject.Find("CreateBtn").GetComponent<Button>().interactable = true;

        count = 0;
        GameObject.Find("Image").transform.localPosition = new Vector3(0, -760, 0);
        GameObject.Find("Image").transform.localScale = new Vector3(1, 1, 1);//还原按钮
        drawingObj.transform.localScale = new Vector3(0, 0, 0);
        drawingObj.SetActive(false);
        if (request.isNetworkError || request.isHttpError)
        {
            GameObject.Find("StateText").GetComponent<Text>().text = "创作失败，请重试";
            GetComponent<AudioSource>().clip = clip_error;
            GetComponent<AudioSource>().Play();
        }
        else
        {
            // A null sprite means no image is on display yet; after one response sets it, later
            // successful responses are ignored until ClearBtnEvent clears it.
            if (Image_Main.sprite == null)
            {
                //创建完成的音效
                GetComponent<AudioSource>().clip = clip_finish;
                GetComponent<AudioSource>().Play();
                GameObject.Find("AddToGallery").transform.localScale = new Vector3(1, 1, 1);
                GameObject.Find("StateText").GetComponent<Text>().text = "创作完成";
                // 显示反馈
                string base64get = request.downloadHandler.text;
                // Removes a b'...' wrapper, so "b'xyz'" becomes "xyz"; the second Replace removes
                // every apostrophe in the reply.
                base64get = base64get.Replace("b'", "");
                base64get = base64get.Replace("'", "");
                base64 = base64get;

                //加载图片
                Base64ToIMG();
                // Stops both stored coroutines, so neither request runs any further completion
                // code.
                StopCoroutine(paintRequests[0]);
                StopCoroutine(paintRequests[1]);
            }
        }

    }
    /// <summary>
    /// Runs once per second; it shows "已等待Ns" and, at exactly 120 s with no image shown, reports a
    /// timeout and re-enables CreateBtn.
    /// </summary>
    private void CountTime()
    {
        count += 1;

        GameObject.Find("StateText").GetComponent<Text>().text = "已等待" + count + "s";
        // The check uses equality, so the timeout branch runs only once, and CancelInvoke then
        // stops further ticks.
        if( count == 120 && Image_Main.sprite == null)//如果超时则
        {
            CancelInvoke("CountTime");
            GameObject.Find("StateText").GetComponent<Text>().text = "创作超时，请重试";
            GetComponent<AudioSource>().clip = clip_error;
            GetComponent<AudioSource>().Play();
            GameObject.Find("CreateBtn").GetComponent<Button>().interactable = true;
        }
    }


    //下载图片
    IEnumerator DownloadPic(string url)
    {
        using (UnityWebRequest request = UnityWebRequestTexture.GetTexture(url))
        {
            yield return request.SendWebRequest();

            Texture2D t = (request.downloadHandler as DownloadHandlerTexture).texture;

            // The pivot Vector2.zero is the bottom-left corner, unlike the centred pivot used
            // elsewhere in this class.
            Sprite sp = Sprite.Create(t, new Rect(0, 0, t.width, t.height), Vector2.zero);
            
            Image_Main.sprite = sp;
        }
    }

    private void Base64ToIMG()
    {
        // Strips known data-URI prefixes, so "data:image/png;base64,xyz" becomes "xyz"; a string
        // without a prefix is left unchanged.
        base64 = base64.Replace("data:image/png;base64,", "").Replace("data:image/jgp;base64,", "").Replace("data:image/jpg;base64,", "").Replace("data:image/jpeg;base64,", "");
        // Saved before decoding, so UploadToGallery stores the prefix-free string.
        currentImgBase64 = base64;
        // Convert.FromBase64String throws FormatException on text that is not valid base64, which
        // stops this method before the sprite is set.
        byte[] imageBytes = Convert.FromBase64String(base64);
        Texture2D tempTexture = new Texture2D(960, 1568); // need to know the size of the sprite
        tempTexture.LoadImage(imageBytes);
        Sprite sp = Sprite.Create(tempTexture, new Rect(0, 0, tempTexture.width, tempTexture.height), new Vector2(0.5f, 0.5f));
        Image_Main.sprite = sp;
        // The clear button appears only after an image has been decoded.
        GameObject.Find("ClearBtn").transform.localScale = new Vector3(1, 1, 1);
    }

    #endregion

    #region 其它功能
    //选择风格&展示
    //选择风格
    public void SelectStyles(int style)
    {
        // The chosen number is sent as the style field of the next CreatePaint payload.
        textStype = style.ToString();
        // Moves the highlight BGBtn onto the active GameObject whose name is the style number, so
        // an object named, for example, "65" must exist.
        GameObject.Find("BGBtn").transform.position = GameObject.Find(style.ToString()).transform.position;
    }

    //清除图像
    public void ClearBtnEvent()
    {
        GameObject.Find("AddToGallery").transform.localScale = new Vector3(0, 0, 0);
        GameObject.Find("ClearBtn").transform.localScale = new Vector3(0, 0, 0);
        // Clearing the sprite lets the next successful drawing response be displayed, as
        // UnityWebRequestPost checks for null.
        Image_Main.sprite = null;
    }
    //鼠标指针是否在界面上
    private bool IsPointerOverGameObject(Vector2 mousePosition)
    {
        // Runs a UI raycast at the pointer through the current EventSystem.
        PointerEventData eventData = new PointerEventData(EventSystem.current);
        eventData.position = mousePosition;
        List<RaycastResult> raycastResults = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, raycastResults);

        if (raycastResults.Count > 0)
        {
            // Only the first hit, which is the topmost result in EventSystem.RaycastAll's sorted
            // order, is checked against the name "Image".
            if (raycastResults[0].gameObject.name == "Image")
            {
                lockImage = false;
            }

            return true;
        }
        return false;
    }
    #endregion

    #region 几个页面之间的移动
    //几个页面之间的移动
    //选择模式
    public void ModeSelection(int mode)
    {
        //1:创建 2:图库 3：销售 4：设置 5：帮助
        currentState = mode;
        // Each branch colours its own button with selectedColor, scales its page to 1 and the rest
        // to 0; scaling hides pages while leaving their objects active.
        if (mode == 1)
        {
            modebtn_Create.GetComponent<Image>().color = selectedColor;
            modebtn_Gallery.GetComponent<Image>().color = Color.white;
            modebtn_Sales.GetComponent<Image>().color = Color.white;
            modebtn_Settings.GetComponent<Image>().color = Color.white;
            modebtn_Help.GetComponent<Image>().color = Color.white;
            CreatePage.transform.localScale = new Vector3(1, 1, 1);
            GalleryPage.transform.localScale = new Vector3(0, 0, 0);
            SalesPage.transform.localScale = new Vector3(0, 0, 0);
            SettingPage.transform.localScale = Vector3.zero;
            HelpPage.transform.localScale = Vector3.zero;

        }
        else if (mode == 2)
        {
            modebtn_Create.GetComponent<Image>().color = Color.white;
            modebtn_Gallery.GetComponent<Image>().color = selectedColor;
            modebtn_Sales.GetComponent<Image>().color = Color.white;
            modebtn_Settings.GetComponent<Image>().color = Color.white;
            modebtn_Help.GetComponent<Image>().color = Color.white;
            CreatePage.transform.localScale = Vector3.zero;
            CreatePage.transform.localScale = new Vector3(0, 0, 0);
            GalleryPage.transform.localScale = new Vector3(1, 1, 1);
            SalesPage.transform.localScale = new Vector3(0, 0, 0);
            SettingPage.transform.localScale = Vector3.zero;
            HelpPage.transform.localScale = Vector3.zero;
        }
        else if (mode == 3)
        {
            modebtn_Create.GetComponent<Image>().color = Color.white;
            modebtn_Gallery.GetComponent<Image>().color = Color.white;
            modebtn_Sales.GetComponent<Image>().color = selectedColor;
            modebtn_Settings.GetComponent<Image>().color = Color.white;
            modebtn_Help.GetComponent<Image>().color = Color.white;
            CreatePage.transform.localScale = Vector3.zero;
            GalleryPage.transform.localScale = new Vector3(0, 0, 0);
            SalesPage.transform.localScale = new Vector3(1, 1, 1);
            SettingPage.transform.localScale = Vector3.zero;
            HelpPage.transform.localScale = Vector3.zero;
            // Opening the sales page refreshes its list, and the refresh only does work when
            // galleryHasChange is true.
            UpdateSalePage1();
        }
        else if (mode == 4)
        {
            modebtn_Create.GetComponent<Image>().color = Color.white;
            modebtn_Gallery.GetComponent<Image>().color = Color.white;
            modebtn_Sales.GetComponent<Image>().color = Color.white;
            modebtn_Settings.GetComponent<Image>().color = selectedColor;
            modebtn_Help.GetComponent<Image>().color = Color.white;
            CreatePage.transform.localScale = Vector3.zero;
            GalleryPage.transform.localScale = new Vector3(0, 0, 0);
            SalesPage.transform.localScale = new Vector3(0, 0, 0);
            SettingPage.transform.localScale = new Vector3(1, 1, 1);
            HelpPage.transform.localScale = Vector3.zero;
            // Shows the GCode string from PlayerPrefs; it is empty if the key was never set.
            UserGcode.text = PlayerPrefs.GetString("GCode");

        }
        else if (mode == 5)
        {
            modebtn_Create.GetComponent<Image>().color = Color.white;
            modebtn_Gallery.GetComponent<Image>().color = Color.white;
            modebtn_Sales.GetComponent<Image>().color = Color.white;
            modebtn_Settings.GetComponent<Image>().color = Color.white;
            modebtn_Help.GetComponent<Image>().color = selectedColor;
            CreatePage.transform.localScale = Vector3.zero;
            GalleryPage.transform.localScale = new Vector3(0, 0, 0);
            SalesPage.transform.localScale = new Vector3(0, 0, 0);
            SettingPage.transform.localScale = Vector3.zero;
            HelpPage.transform.localScale = new Vector3(1, 1, 1);
        }
    }//1:创建 2:图库 3：销售 4：设置 5：帮助

    #endregion


    #region  打开上架页面之后的
    private void UpdateSalePage1()
    {
        // Wraps the coroutine so it can be started by a plain method call.
        StartCoroutine(UpdateSalePage());
    }
    IEnumerator UpdateSalePage()
    {
        if (galleryHasChange == true)
        {
            

            // Destroy takes effect at the end of the frame, so childCount and the child indexes
            // stay stable while this loop runs.
            for (int i = 0; i < salesContent.childCount; i++)
            {
                Destroy(salesContent.GetChild(i).gameObject);
            }
            // Rebuilds the sales list from the same PlayerPrefs entries as the gallery, using the
            // SalesImg prefab and the same 100-character skip rule.
            for (int i = 0; i < imgCount; i++)
            {
                string base64 = PlayerPrefs.GetString("GPGallery" + i);
                if (base64.Length > 100)
                {
                    //创建图片
                    yield return new WaitForEndOfFrame();
                    GameObject gm = (GameObject)Instantiate(Resources.Load("SalesImg"), salesContent);
                    gm.name = "GPGallery" + i.ToString();
                    byte[] imageBytes = Convert.FromBase64String(base64);
                    Texture2D tempTexture = new Texture2D(960, 1568); // need to know the size of the sprite
                    tempTexture.LoadImage(imageBytes);
                    gm.GetComponent<Image>().sprite = Sprite.Create(tempTexture, new Rect(0, 0, tempTexture.width, tempTexture.height), new Vector2(0.5f, 0.5f));
                }
            }
            // The loading text is hidden only after every stored entry has been added.
            GameObject.Find("LoadingSalesObjText").transform.localScale = Vector3.zero;
            galleryHasChange = false;
        }
    }//上架页面销售方式一，异步加载图片
    public void UploadToGallery()
    {
        // Marks the sales list as stale so the next visit to page 3 rebuilds it with the new
        // image.
        galleryHasChange = true;
        //如果点击了“添加到图库”按钮
        GameObject.Find("AddToGallery").transform.localScale = new Vector3(0, 0, 0);
        //添加到图库里面并显示
        imgCount++;
        // The count is written before the image; for example imgCount 3 becomes 4 and the image is
        // stored under GPGallery3.
        PlayerPrefs.SetString("Data_imgCount", imgCount.ToString());
        PlayerPrefs.SetString("GPGallery" + (imgCount - 1), currentImgBase64);

        //创建图片
        GameObject gm = (GameObject)Instantiate(Resources.Load("GalleryImg"), galleryContent);
        // The name comes from the child count, so it matches the storage index only when
        // galleryContent holds one child per saved image.
        gm.name = "GPGallery" + (galleryContent.childCount - 1);
        string base64 = PlayerPrefs.GetString("GPGallery" + (imgCount - 1));
        byte[] imageBytes = Convert.FromBase64String(base64);
        Texture2D tempTexture = new Texture2D(960, 1568); // need to know the size of the sprite
        tempTexture.LoadImage(imageBytes);
        gm.GetComponent<Image>().sprite = Sprite.Create(tempTexture, new Rect(0, 0, tempTexture.width, tempTexture.height), new Vector2(0.5f, 0.5f));
    }


    public void CancelSale()
    {
        XiaJia();
    }//取消销售*
    public void ConformSale()
    {
        // The request is sent asynchronously, so the review text and buttons change right away,
        // before any reply arrives.
        ShouMaiOrXiaJia("上架");//上架
        salesState = true;
        GameObject.Find("ReviewText").GetComponent<Text>().text = "审核中";    
        GameObject.Find("ReviewText").transform.localScale = new Vector3(4, 4, 4);
        GameObject.Find("QueRenShouMaiBtn").transform.localScale = Vector3.zero;
        GameObject.Find("QuXiaoShouMaiBtn").transform.localScale = Vector3.zero;
        GameObject.Find("XiaJiaBtn").transform.localScale = new Vector3(2.4f, 2.4f, 2.4f);
        // Saves the current SalesImgName so it is kept across sessions.
        PlayerPrefs.SetString("SalesIMGName", SalesImgName);//保存当前已售出的图片
    }//确认销售
    public void XiaJia()
    {
        // ShouMaiOrXiaJia reads the SalesBox sprite and SalesImgName before returning, so it must
        // run before both are cleared below.
        ShouMaiOrXiaJia("下架");//下架
        GameObject.Find("SalesBox").GetComponent<Image>().sprite = null;
        GameObject.Find("QueRenShouMaiBtn").transform.localScale = Vector3.zero;
        GameObject.Find("QuXiaoShouMaiBtn").transform.localScale = Vector3.zero;
        GameObject.Find("XiaJiaBtn").transform.localScale = Vector3.zero;
        GameObject.Find("ReviewText").transform.localScale = Vector3.zero;
        salesState = false;
        SalesImgName = "";
        // "NULL" is stored as the marker for no image on sale.
        PlayerPrefs.SetString("SalesIMGName", "NULL");//重置当前已售出的图片
    }//下架

    
    public void ZFBBtnEvent()
    {
        string zfb = GameObject.Find("ZFBAccount").GetComponent<InputField>().text;
        string name = GameObject.Find("ZFBName").GetComponent<InputField>().text;
        GameObject.Find("ZFBAccount").GetComponent<InputField>().interactable = false;
        GameObject.Find("ZFBName").GetComponent<InputField>().interactable = false;
        // Stored as "account+name", for example "a" and "b" give "a+b"; both input fields are
        // locked afterwards.
        PlayerPrefs.SetString("ZFBInfo", zfb + "+" + name);
        zfbInfo = zfb + "+" + name;
        // PlayerPrefs.Save writes the preferences to disk now rather than when the app quits.
        PlayerPrefs.Save();
    }//保存支付宝信息


    public void OpenURL(string url)
    {
        Application.OpenURL(url);
    }//打开链接



    /// <summary>
    /// Writes a PNG copy of the texture into the device camera folder and then asks Android to
    /// index it.
    /// </summary>
    private void SaveImages(Texture2D texture,string name)
    {
        string dirPath = Application.streamingAssetsPath;
        dirPath = "/sdcard/DCIM/Camera";//保存文件路径
        //判断是否存在
        if (!Directory.Exists(dirPath))
        {
            // Directory.CreateDirectory also creates any missing parent folders.
            Directory.CreateDirectory(dirPath);
        }
        string filePath = dirPath + "/" + name + ".png";
        try
        {
            Application.HasUserAuthorization(UserAuthorization.Microphone);
            // DeCompress produces a CPU-readable copy, because EncodeToPNG needs readable pixel
            // data.
            byte[] bytes = DeCompress(texture).EncodeToPNG();
            File.WriteAllBytes(filePath, bytes);
            // Exceptions from encoding, writing or the media scan are caught and discarded, so the
            // caller receives no result.
            OnSaveImagesPlatform(filePath);//平台适配图片路径刷新
        }
        catch
        {
        }
    }

    /// <summary>
    /// Calls Android's MediaScannerConnection.scanFile for the new file so that gallery apps can
    /// list it.
    /// </summary>
    private void OnSaveImagesPlatform(string filePath)
    {
        //创建被扫描的文件数组
        string[] filePathArr = { filePath };
        //通过包名+类名（路径名）获取类
        //com.unity3d.player.UnityPlayer
        using (AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            //获取名为currentActivity的变量
            AndroidJavaObject currentActivity = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity");
            //android.media.MediaScannerConnection
            using (AndroidJavaObject scanner = new AndroidJavaObject("android.media.MediaScannerConnection", currentActivity, null))
            {
                // scanFile is a static Java method, called here through the object with the
                // activity as context and no MIME types or callback.
                scanner.CallStatic("scanFile", currentActivity, filePathArr, null, null);
            }
        }
    }

    //降低图片大小
    public Texture2D DeCompress(Texture2D source)
    {
        //压缩后对接的参数
        RenderTexture renderTex = RenderTexture.GetTemporary(source.width, source.height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Linear);
        Graphics.Blit(source, renderTex);
        RenderTexture previous = RenderTexture.active;
        // ReadPixels reads from RenderTexture.active, so the temporary texture must be made active
        // first.
        RenderTexture.active = renderTex;
        Texture2D readableText = new Texture2D(source.width, source.height);
        readableText.ReadPixels(new Rect(0, 0, renderTex.width, renderTex.height), 0, 0);
        readableText.Apply();
        // The previous active target is restored before the temporary texture is released back to
        // Unity's pool.
        RenderTexture.active = previous;
        RenderTexture.ReleaseTemporary(renderTex);
        return readableText;
    }//从source截取一张readableText

    #endregion


    #region 上架&下架
    public void ShouMaiOrXiaJia(string state)
    {
        // Does nothing when no account is stored, so no request is sent and UI changes made by
        // callers are not confirmed by the server.
        if (zfbInfo != "NULL")
        {
            //保存图片
            string Base64 = Convert.ToBase64String(GameObject.Find("SalesBox").GetComponent<Image>().sprite.texture.GetRawTextureData());

            System.DateTime dt = System.DateTime.Now;
            // The name is a 14-digit timestamp (four-digit year, then two digits each for month,
            // day, hour, minute and second) followed by "【上架&下架】", the state string and zfbInfo.
            string imgName = string.Format("{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second) + "【上架&下架】" + state + zfbInfo; 
            // The default payload is "@name@" plus the base64 stored under SalesImgName.
            string json = "@" + imgName + "@"  + PlayerPrefs.GetString(SalesImgName);
            if (state == "上架")
            {
                // The name is kept under ChaXun so that a later call with another state can refer
                // to the same record.
                PlayerPrefs.SetString("ChaXun", imgName);
            }
            else
            {
                // Any other state sends "DeletImg@<stored ChaXun name>@<base64>" and then resets
                // ChaXun to "NULL".
                json = "DeletImg@" +  PlayerPrefs.GetString("ChaXun") + "@" +PlayerPrefs.GetString(SalesImgName);
                PlayerPrefs.SetString("ChaXun", "NULL");
            }
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(json);
            //调用webRequest返回URL
            StartCoroutine(UnityWebRequestPostSale(serverAddress, bytes));
        }
    }
    IEnumerator UnityWebRequestPostSale(string url, byte[] postBytes)
    {
        using UnityWebRequest request = new UnityWebRequest(url, "POST");
        // 上传处理
        request.uploadHandler = new UploadHandlerRaw(postBytes);
        // No timeout is set here, so Unity's default of 0, which means no timeout, applies.
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");
        // 发送请求等待获得回应
        yield return request.SendWebRequest();
        if (request.isNetworkError || request.isHttpError)
        {
            shangjiaxiajiaKey = false;
        }
        else
        {
            shangjiaxiajiaKey = true;
        }
    }
    #endregion
    #region 销售情况
    public void ChaXunShouMai()
    {
    }//查询销售结果（废弃）
    //查询销售情况
    IEnumerator UnityWebRequestPostSaleState(string url, byte[] postBytes)
    {
        using UnityWebRequest request = new UnityWebRequest(url, "POST");
        // 上传处理
        request.uploadHandler = new UploadHandlerRaw(postBytes);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");
        // 发送请求等待获得回应
        yield return request.SendWebRequest();
        if (request.isNetworkError || request.isHttpError)
        {
        }
        else
        {
            string json = request.downloadHandler.text;
            // "已拒绝" is checked before "已出售"; a reply containing neither leaves ReviewText
            // unchanged.
            if (json.Contains("已拒绝"))
            {
                GameObject.Find("ReviewText").GetComponent<Text>().text = "审核不通过";
            }
            else if (json.Contains("已出售"))
            {
                GameObject.Find("ReviewText").GetComponent<Text>().text = "已上架";
            }
        }
    }
    #endregion
    #region 管理员控制台
    public void GetUserList()
    {
        // A fixed payload; the reply is only written to the log.
        string json = "@管理员&用户列表@";
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(json);
        StartCoroutine(UnityWebRequestPostUserList(serverAddress, bytes));
    }
    IEnumerator UnityWebRequestPostUserList(string url, byte[] postBytes)
    {
        using UnityWebRequest request = new UnityWebRequest(url, "POST");
        // 上传处理
        request.uploadHandler = new UploadHandlerRaw(postBytes);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");
        // 发送请求等待获得回应
        yield return request.SendWebRequest();
        if (request.isNetworkError || request.isHttpError)
        {
            
        }
        else
        {
            string json = request.downloadHandler.text;
            Debug.Log(json);
        }
    }

    public void SetUserState()
    {
        AdminUserFileName = AdminUserFileName.Replace(".Txt", ".txt");
        string json = "管理员&更改状态@" + AdminUserFileName +  "@" + AdminUserState + "@";
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(json);
        StartCoroutine(UnityWebRequestPostUserState(serverAddress, bytes));
    }
    IEnumerator UnityWebRequestPostUserState(string url, byte[] postBytes)
    {
        using UnityWebRequest request = new UnityWebRequest(url, "POST");
        // 上传处理
        request.uploadHandler = new UploadHandlerRaw(postBytes);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");
        // 发送请求等待获得回应
        yield return request.SendWebRequest();
        if (request.isNetworkError || request.isHttpError)
        {

        }
        else
        {
            string json = request.downloadHandler.text;
            Debug.Log(json);
        }
    }
    #endregion
    #region 设置界面的基本操作

    public void PlaySaveImgAudio()
    {
        saveimgAudio.Play();
    }

    public void DLSBtnEvent()
    {
        // Swaps to the second settings group and then opens the wallet tab through
        // QianbaoBtnEvent.
        settingGroup1.SetActive(false);
        settingGroup2.SetActive(true);
        qianbaoGroup.SetActive(true);
        zhangdanGroup.SetActive(false);
        yonghuGroup.SetActive(false);
        qianbaoBtn.GetComponent<Image>().color = selectedColor;
        zhangdanBtn.GetComponent<Image>().color = Color.white;
        yonghuBtn.GetComponent<Image>().color = Color.white;
        qianbaoGroup.SetActive(true);
        zhangdanGroup.SetActive(false);
        yonghuGroup.SetActive(false);
        QianbaoBtnEvent();
    }//打开代理设置
    public void DLSBackBtnEvent()
    {
        settingGroup1.SetActive(true);
        settingGroup2.SetActive(false);
    }//关闭代理设置
    public void YonghuBtnEvent()
    {
        qianbaoGroup.SetActive(false);
        zhangdanGroup.SetActive(false);
        yonghuGroup.SetActive(true);
        qianbaoBtn.GetComponent<Image>().color = Color.white;
        zhangdanBtn.GetComponent<Image>().color = Color.white;
        yonghuBtn.GetComponent<Image>().color = selectedColor;
        qianbaoGroup.SetActive(false);
        zhangdanGroup.SetActive(false);
        yonghuGroup.SetActive(true);
        //更新用户列表
        this.gameObject.SendMessage("GetYongHuData");
    }//用户列表
    public void ZhangdanBtnEvent()
    {
        qianbaoGroup.SetActive(false);
        zhangdanGroup.SetActive(true);
        yonghuGroup.SetActive(false);
        qianbaoBtn.GetComponent<Image>().color = Color.white;
        zhangdanBtn.GetComponent<Image>().color = selectedColor;
        yonghuBtn.GetComponent<Image>().color = Color.white;
        qianbaoGroup.SetActive(false);
        zhangdanGroup.SetActive(true);
        yonghuGroup.SetActive(false);
        //更新账单
        this.gameObject.SendMessage("GetZhangDanData");
    }//主要用于显示账户的审核以及强制下架，用于管理员账号
    public void QianbaoBtnEvent()
    {
        qianbaoGroup.SetActive(true);
        zhangdanGroup.SetActive(false);
        yonghuGroup.SetActive(false);
        qianbaoBtn.GetComponent<Image>().color = selectedColor;
        zhangdanBtn.GetComponent<Image>().color = Color.white;
        yonghuBtn.GetComponent<Image>().color = Color.white;
        qianbaoGroup.SetActive(true);
        zhangdanGroup.SetActive(false);
        yonghuGroup.SetActive(false);
        // SendMessage runs the receiver before returning, so values it sets synchronously appear
        // in the balance and account texts below.
        this.gameObject.SendMessage("GetQianBaoData");
        qianbaoText.text = "账户余额(元):" + balance.ToString("0.00");//获得余额
        alipayInfoText.text = alipayInfo;

    }
    public void TiXianBtnEvent()
    {
        // The balance and its display are zeroed locally before TixianUpdateData is sent to the
        // other component.
        balance = 0;
        qianbaoText.text = "账户余额(元):" + balance.ToString("0.00");//获得余额
        this.gameObject.SendMessage("TixianUpdateData");
    }
    #endregion
}
