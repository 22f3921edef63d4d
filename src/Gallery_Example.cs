using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Demo buttons for each EZGallery save path, with the result shown in m_log.
/// </summary>
public class Gallery_Example : MonoBehaviour 
{
    public Texture2D myTexture;
    public Text m_log;

    // Use this for initialization
    void Start () 
	{
        // The saved location arrives later through CallBack, so subscribe before any save is
        // started.
        EZGallery.OnSaveFinished += CallBack;

    }

    void OnDestroy()
    {
        EZGallery.OnSaveFinished -= CallBack;
    }

    //Save image form Texture2D to gallery
    public void SaveImageTexture()
    {
        // A null texture is skipped without any log text and without saving.
        if(myTexture != null)
        {
            m_log.text = "Saving Texture2D to gallery";
            EZGallery.SaveTextureToGallery(myTexture, "EZGallery");
        }
        
    }

    //save media form path to gallery
    public void SaveImagePath()
    {
        // This file is under streamingAssetsPath, so EZGallery reads it through WWW instead of
        // passing the path straight on.
        EZGallery.SaveMediaToGallery(Application.streamingAssetsPath + "/logo.jpg","EZGallery");
    }

    //save any format media on internet
    public void SaveImageURL()
    {
        m_log.text = "Saving image form URL to gallery";
        EZGallery.SaveMediaToGallery("https://unity3d.com/files/images/ogimg.jpg", "EZGallery");
    }

    //save screen shot for any grapics quality
    public void SaveScreenShot()
    {
        m_log.text = "Saving screenshot to gallery";
        EZGallery.SaveScreenShotToGallery("EZGallery");
    }

    //comback path image saved in gallery
    void CallBack(string result)
    {
        m_log.text = "Saved image to: " + result;
        Debug.Log("Saved image to: " + result);
    }
    public void OpenGallery()
    {
        Application.OpenURL("content://media/external/video/media");
    }
}
