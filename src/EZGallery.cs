/*
 * Saves images to the device gallery through an Android Java class. The source can be a file path,
 * a web or streaming-assets address, a Texture2D or a screenshot. Addresses are downloaded, and
 * textures and screenshots are PNG-encoded, into persistentDataPath/album. Every route ends in
 * SendToPlugin, which does nothing in the editor. A hidden listener GameObject with this component
 * runs the coroutines and turns the plugin's finish and error results into static events. The
 * pending counter keeps that listener alive until every download, frame wait and plugin answer is
 * done.
 */
using System;
using System.IO;
using System.Collections;
using System.Text.RegularExpressions;
using UnityEngine;

public class EZGallery : MonoBehaviour
{
    private static EZGallery instance;
    private static GameObject listener;
    // Answers the listener still waits for; it is torn down only when none is left.
    private static int pending;

    public delegate void SaveFinishedHandler(string result);
    public static event SaveFinishedHandler OnSaveFinished;

    public delegate void SaveErrorHandler(string result);
    public static event SaveErrorHandler OnSaveError;

    static EZGallery Instance
    {
        get
        {
            // Unity's equality treats a destroyed component as null, so once a callback destroys
            // the listener the next access builds a new one.
            if (instance == null)
            {
                listener = new GameObject("UnityGalleryListener");
                instance = listener.AddComponent<EZGallery>();
            }
            return instance;
        }
    }
    private static AndroidJavaClass gallery;
    private static AndroidJavaClass JavaGalleryClass
    {
        get
        {
            if (gallery == null)
            {
                gallery = new AndroidJavaClass("com.draft.ezgallery.EZGallery");
            }
            return gallery;
        }
    }
    #region Simple Exposed APIs
    /// <summary>
    /// Send file path to plugin
    /// </summary>
    static void SendToPlugin(string path, string fileName, string album)
    {
        if (Application.isEditor)
            return;
        // Counts an answer only when a listener exists; a plain file path given to
        // SaveMediaToGallery does not create one.
        if (listener != null)
            pending++;
        JavaGalleryClass.CallStatic("Native_SaveMediaToGallery", path, fileName, album);
    }

    //Save image with path
    public static void SaveMediaToGallery(string path, string album= null)
    {
        // The download coroutine copies web and streaming-assets addresses under
        // persistentDataPath; other paths go straight to the plugin.
        if (DetectURL(path))
        {
            Instance.StartCoroutine(Instance.LoadAndSave(path, album));
        }
        else
        {
            FileInfo file = new FileInfo(path);
            SendToPlugin(path, file.Name, album);
        }
    }

    IEnumerator LoadAndSave(string _path, string album)
    {
        if (string.IsNullOrEmpty(album))
        {
            album = Application.productName;
        }

       
        string path = "";
        string persistentPath = "";
        // Held during the download so that an answer to an earlier save cannot drop the count to
        // zero and destroy the listener running this coroutine.
        pending++;
        using WWW www = new WWW(_path);
        yield return www;
        pending--;
        // A failed download is only logged: nothing is written and the plugin is not called.
        if (string.IsNullOrEmpty(www.error))
        {
            FileInfo info = new FileInfo(_path);
            path = Path.Combine(Application.persistentDataPath, album);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            persistentPath = Path.Combine(path, info.Name);
            try
            {
                File.WriteAllBytes(persistentPath, www.bytes);
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
               

            }
            finally
            {
                SendToPlugin(persistentPath, info.Name, album);
            }
        }
        else
        {
            Debug.Log("Error :" + www.error);
        }
    }

    #endregion
    #region SaveScreenShot
    public static void SaveScreenShotToGallery(string album = null)
    {
        if (!Application.isEditor)
        {
            Instance.StartCoroutine(Instance.SavingScreenShot(album));
        }
    }
    IEnumerator SavingScreenShot(string album = null)
    {
        pending++;
        yield return new WaitForEndOfFrame();

        Texture2D screenShot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        screenShot.ReadPixels(new Rect(0f, 0f, Screen.width, Screen.height), 0, 0);
        screenShot.Apply();

        pending--;
        // The count is released just before SendToPlugin raises it again. The texture can be
        // destroyed right after, because encoding and writing finish inside this call.
        SaveTextureToGallery(screenShot, album);
        Destroy(screenShot);
    }
    #endregion
    public static void SaveTextureToGallery(Texture2D texture, string album = null)
    {
        if (instance == null)
        {
            listener = new GameObject("UnityGalleryListener");
            instance = listener.AddComponent<EZGallery>();
        }

        if (string.IsNullOrEmpty(album))
        {
            album = Application.productName;
        }
        
        string path = Path.Combine(Application.persistentDataPath, album);
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }

        // Names go down to the millisecond, so saves a moment apart keep their own files.
        string filename = GenerateName() + ".png";
        var persistentPath = Path.Combine(path, filename);

        byte[] textureBytes = texture.EncodeToPNG();
        try
        {
            File.WriteAllBytes(persistentPath, textureBytes);
        }
        catch (Exception ex)
        {
            Debug.Log(ex.Message);


        }
        finally
        {
            SendToPlugin(persistentPath, filename, album);
        }
    }
    //generate a file name with a timestamp
    private static string GenerateName(string baseName = "")
    {
        if (string.IsNullOrEmpty(baseName))
        {
            baseName = "ScreenShot";
        }
        // Yields ScreenShot_ plus the local date and time to milliseconds, with dashes in place of
        // colons.
        return baseName + "_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff");
    }
    //Detect image form URL
    static bool DetectURL(string url)
    {
        bool valid = false;


        string Url = @"\b(?:https?|ftp://www\.)\S+\b";
        Regex reg = new Regex(Url);
        if (reg.IsMatch(url))
        {
            valid = true;
        }
        else
        {
            string directoryName = new FileInfo(url).DirectoryName;
            string streamingPath = Application.streamingAssetsPath;
            // Otherwise the file's folder minus its first 11 characters is compared with the
            // streaming-assets path minus its first 12; the length checks keep Substring from
            // throwing.
            if (directoryName != null && directoryName.Length >= 11 && streamingPath.Length >= 12
                && directoryName.Substring(11) == streamingPath.Substring(12))
            {
                valid = true;
            }
        }
        return valid;
    }
    #region event callback from gallery plugin
    void EZGallery_SaveFinnish(string result)
    {
        if (OnSaveFinished != null)
        {
            OnSaveFinished(result);
        }
        // The listener is torn down once the last awaited result is in.
        if (--pending <= 0 && listener != null)
        {
            // Example: with two saves in flight pending is 2; the first answer leaves 1 and keeps
            // the listener, and the second reaches 0 and destroys it.
            Destroy(listener);
            listener = null;
        }
    }
    void EZGallery_Error(string result)
    {
        if (OnSaveError != null)
        {
            OnSaveError(result);
        }
        if (--pending <= 0 && listener != null)
        {
            Destroy(listener);
            listener = null;
        }
    }
    #endregion
}
