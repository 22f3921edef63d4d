/*
 * Decides whether the Main scene opens at once or an activation panel is shown first. On start it
 * makes an 8-character code once per app run and shows it. If PlayerPrefs already holds Active =
 * On, it loads Main; otherwise it shows the panel. Activation DES-decrypts the typed hex text,
 * using the shown code as key and IV, and compares the plaintext with Key. On iOS the very first
 * launch goes straight to Main, and EnterScene lets a caller choose between Main and the same
 * activation flow.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Security.Cryptography;
using System;

public class Loadings : MonoBehaviour
{
    /// <summary>
    /// The plaintext that a valid activation string must decrypt to; it can be changed in the
    /// Inspector.
    /// </summary>
    public string Key = "ACTIVATION_KEY";
    string tmp = "";
    /// <summary>
    /// Static fields outlive scene loads, so qrcodeStr (put back into the input field) and GCode
    /// survive a trip to the scan scene and back.
    /// </summary>
    public static string qrcodeStr = "";
    /// <summary>
    /// Starts true and is cleared after the first code is made, so GCode is generated once per app
    /// run rather than on every load of this scene.
    /// </summary>
    public static bool activeKey = true;
    public static string GCode = "";

    private int btn1;
    private int btn2;

    public Text code;
    public InputField inputText;
    public GameObject activeGroup;
    public bool iosKey;
    private void Start()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)//iOS设备先检查是否是第一次启动
        {
            // A missing FirstOpen key means first launch: the key is written and Main loads with
            // no activation step.
            if (PlayerPrefs.GetString("FirstOpen","NULL")== "NULL")//进入续的第一个场景并设置第一次启动标识
            {
                PlayerPrefs.SetString("FirstOpen", "TRUE");
                SceneManager.LoadScene("Main");
                return;
            }
            else
            {
                if (activeKey)
                {
                    activeKey = false;
                    GCode = GenerateUniqueText(8);
                    // PlayerPrefs keeps only the first GCode ever saved, while the label shows the
                    // code made in this run.
                    if (PlayerPrefs.GetString("GCode", "NULL") == "NULL")
                    {
                        PlayerPrefs.SetString("GCode", GCode);
                    }
                }
                inputText.text = qrcodeStr;
                code.text = "动态码:" + GCode;
                if (PlayerPrefs.GetString("Active", "Off") == "On")
                {
                    SceneManager.LoadScene("Main");
                    return;
                }
                else
                {
                    // The panel stays up until Activation succeeds and loads Main.
                    activeGroup.SetActive(true);
                    return;
                }
            }
        }
        // Reached only off iOS; these are the same steps the iOS branch takes after its first
        // launch.
        if (activeKey)
        {
            activeKey = false;
            GCode = GenerateUniqueText(8);
            if (PlayerPrefs.GetString("GCode", "NULL") == "NULL")
            {
                PlayerPrefs.SetString("GCode", GCode);
            }
        }
        inputText.text = qrcodeStr;
        code.text = "动态码:" + GCode;
        if (PlayerPrefs.GetString("Active", "Off") == "On")
        {
            SceneManager.LoadScene("Main");
            return;
        }
        else
        {
            activeGroup.SetActive(true);
        }
    }

    void Update()
    {
        // Keyboard shortcuts: 2 runs Activation, and Space sets Active back to Off so the next
        // start shows the panel again.
        if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            Activation();
        }
        if (Input.GetKeyDown(KeyCode.Space))
        {
            PlayerPrefs.SetString("Active", "Off");
        }
    }

    public void Activation()
    {
        try
        {
            Debug.Log(inputText.text.Length);
            // The key is the code label with its prefix stripped, i.e. GCode. Bad hex, a key of
            // the wrong length or a padding error throws into the catch, and a wrong plaintext
            // just leaves the panel open.
            if (Decrypt((inputText.text.Trim()),(code.text.Replace("动态码:",""))) == Key)
            {
                Debug.Log("解密成功");
                PlayerPrefs.SetString("Active", "On");
                SceneManager.LoadScene("Main");
            }

        }
        catch (Exception)
        {
            Debug.Log("解密失败!");
        }

    }

    public void Btn1Event()
    {
        btn1++;
    }
    public void Btn2Event()
    {
    }

    /// <summary>
    /// Builds num characters from one new GUID's 16 bytes: character i uses bytes i and num+i, so
    /// num must be at most 8. Example: bytes 200 and 100 give 300 % 35 = 20, which picks 'K'.
    /// </summary>
    public static string GenerateUniqueText(int num)
    {
        string text = string.Empty;
        const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        var cs = new char[num];
        Guid g = Guid.NewGuid();
        byte[] arry = g.ToByteArray();
        for (int i = 0; i < num; i++)
        {
            int j = (arry[i] + arry[num + i]) % 35;
            cs[i] = chars[j];
        }
        foreach (var i in cs)
            text += i.ToString();
        return text;
    }

    #region DES加密解密 
    /// <summary>
    /// DES needs an 8-byte key, so shortKey must be 8 single-byte UTF-8 characters, such as a
    /// GCode, and the same bytes serve as the IV. The ciphertext is returned as uppercase hex, two
    /// characters per byte.
    /// </summary>
    public static string Encrypt(string stringToEncrypt, string shortKey)
    {
        var des = new DESCryptoServiceProvider();
        var inputByteArray = System.Text.Encoding.GetEncoding("UTF-8").GetBytes(stringToEncrypt);
        des.Key = System.Text.Encoding.UTF8.GetBytes(shortKey);
        des.IV = System.Text.Encoding.UTF8.GetBytes(shortKey);
        var ms = new System.IO.MemoryStream();
        var cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);
        cs.Write(inputByteArray, 0, inputByteArray.Length);
        cs.FlushFinalBlock();
        var ret = new System.Text.StringBuilder();
        foreach (byte b in ms.ToArray())
        {
            ret.AppendFormat("{0:X2}", b);
        }
        return ret.ToString();
    }

    /// <summary>
    /// Takes the hex form Encrypt produces: each pair of hex characters becomes one byte, and an
    /// odd trailing character is dropped. The bytes are then DES-decrypted with sKey as key and IV
    /// and decoded with Encoding.Default.
    /// </summary>
    public static string Decrypt(string stringToDecrypt, string sKey)
    {
        var des = new DESCryptoServiceProvider();
        int len;
        len = stringToDecrypt.Length / 2;
        var inputByteArray = new byte[len];
        int x, i;
        for (x = 0; x < len; x++)
        {
            i = Convert.ToInt32(stringToDecrypt.Substring(x * 2, 2), 16);
            inputByteArray[x] = (byte)i;
        }
        des.Key = System.Text.Encoding.UTF8.GetBytes(sKey);
        des.IV = System.Text.Encoding.UTF8.GetBytes(sKey);
        var ms = new System.IO.MemoryStream();
        CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write);
        cs.Write(inputByteArray, 0, inputByteArray.Length);
        cs.FlushFinalBlock();
        return System.Text.Encoding.Default.GetString(ms.ToArray());

    }
    #endregion

    /// <summary>
    /// Leaves for the scan scene; qrcodeStr is static, so whatever it holds goes into the input
    /// field when this scene starts again.
    /// </summary>
    public void ScanQRCode()
    {
        SceneManager.LoadScene("QRScanScene");
    }

    /// <summary>
    /// Read.CheckReviewMode sends each row's value here. Off iOS nothing happens. On iOS "ON" loads
    /// Main directly, and any other value runs the start-up activation flow, except that a newly
    /// made GCode always overwrites the saved one.
    /// </summary>
    public void EnterScene(string str)
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            if (str == "ON")
            {
                SceneManager.LoadScene("Main");
                return;
            }
            else
            {
                if (activeKey)
                {
                    activeKey = false;
                    GCode = GenerateUniqueText(8);
                    PlayerPrefs.SetString("GCode", GCode);
                }
                inputText.text = qrcodeStr;
                code.text = "动态码:" + GCode;
                if (PlayerPrefs.GetString("Active", "Off") == "On")
                {
                    SceneManager.LoadScene("Main");
                    return;
                }
                else
                {
                    activeGroup.SetActive(true);
                    return;
                }
            }
        }
    }
}
