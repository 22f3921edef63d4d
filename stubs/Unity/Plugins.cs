// Stand-ins for what the app carries inside its Unity build: TextMeshPro (TMPro), the in-app browser
// asset (InAppBrowser, InAppBrowserBridge), Unity's Android bridge (AndroidJavaClass/Object,
// com.unity3d.player.UnityPlayer) and the Java gallery plug-in com.draft.ezgallery.EZGallery.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace TMPro
{
    public abstract class TMP_InputValidator : ScriptableObject
    {
        public abstract char Validate(ref string text, ref int pos, char ch);
    }

    public class TextMeshProUGUI : MonoBehaviour { public string text = ""; }
    public class TMP_Dropdown : MonoBehaviour { public int value; }
}

// The page's messages arrive on onJSCallback.
public class InAppBrowserBridge : MonoBehaviour
{
    public UnityEvent<string> onJSCallback = new UnityEvent<string>();
}

// No browser here: the script that would run in the page is printed.
public static class InAppBrowser
{
    public static void ExecuteJS(string JSCommand) => Console.WriteLine("ExecuteJS: " + JSCommand);
}

namespace UnityEngine
{
    // A Java class is served by the C# class of the same full name.
    public class AndroidJavaObject : IDisposable
    {
        protected readonly Type type;

        public AndroidJavaObject(string className, params object[] args) : this(className) => Activator.CreateInstance(type, args);

        protected AndroidJavaObject(string className)
        {
            type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).FirstOrDefault(t => t != null)
                ?? throw new Exception("java.lang.ClassNotFoundException: " + className);
        }

        public void CallStatic(string methodName, params object[] args) => type.GetMethod(methodName).Invoke(null, args);
        public T GetStatic<T>(string fieldName) => (T)type.GetField(fieldName).GetValue(null);
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}

namespace UnityEngine.Android
{
    // Present so that `using UnityEngine.Android;` resolves; the scripts call nothing of it.
    public static class Permission { }
}

namespace com.unity3d.player
{
    public static class UnityPlayer
    {
        public static void UnitySendMessage(string gameObject, string methodName, string message) =>
            GameObject.Find(gameObject)?.SendMessage(methodName, message);
    }
}

namespace com.draft.ezgallery
{
    // Copies the file into <galleryPath>/<album>/<fileName> and answers the object UnityGalleryListener.
    public static class EZGallery
    {
        public static string galleryPath = Path.Combine(AppContext.BaseDirectory, "gallery");

        public static void Native_SaveMediaToGallery(string path, string fileName, string album)
        {
            string saved;
            try
            {
                var dir = Path.Combine(galleryPath, album ?? "");
                Directory.CreateDirectory(dir);
                saved = Path.Combine(dir, fileName);
                File.Copy(path, saved, true);
            }
            catch (Exception e)
            {
                com.unity3d.player.UnityPlayer.UnitySendMessage("UnityGalleryListener", "EZGallery_Error", e.Message);
                return;
            }
            com.unity3d.player.UnityPlayer.UnitySendMessage("UnityGalleryListener", "EZGallery_SaveFinnish", saved);
        }
    }
}
