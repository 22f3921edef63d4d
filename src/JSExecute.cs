/*
 * Listens for messages from an in-app browser page and, when one equals "ping", logs it and runs
 * the configured JavaScript in the browser.
 */
using UnityEngine;

public class JSExecute : MonoBehaviour
{
    public string javaScriptCode = "alert('pong!')";

    void Start()
    {
        FindObjectOfType<InAppBrowserBridge>().onJSCallback.AddListener(OnMessageFromJS);
    }

    void OnMessageFromJS(string jsMessage)
    {
        if (jsMessage.Equals("ping"))
        {
            Debug.Log("Ping message received!");

            InAppBrowser.ExecuteJS(javaScriptCode);
        }
    }
}
