// The host: chooses the data folder, starts the Loading scene (or a sample scene), runs about 60
// frames a second and does the typed commands between frames (see README).
// Usage: Example [--data DIR] [--platform IPhonePlayer] [Loading|Samples]
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Clock time in seconds before which no typed command is taken; set by wait.
    /// </summary>
    static double waitUntil;
    static readonly Stopwatch clock = Stopwatch.StartNew();

    public static void Main(string[] args)
    {
        // By default the Loading scene and a data folder named data under the current directory,
        // made absolute.
        string scene = "Loading", data = Path.GetFullPath("data");
        for (int i = 0; i < args.Length; i++)
        {
            // The ++i takes the next argument as the value, so a flag given last with nothing
            // after it throws.
            if (args[i] == "--data") data = Path.GetFullPath(args[++i]);
            else if (args[i] == "--platform") Application.platform = Enum.Parse<RuntimePlatform>(args[++i]);
            else scene = args[i];
        }
        if (scene == "Main")
        {
            Console.WriteLine("Main is reached only through the Loading scene");
            return;
        }
        // Set before any scene is built, so PlayerPrefs opens its file under the chosen folder.
        Application.persistentDataPath = data;
        com.draft.ezgallery.EZGallery.galleryPath = Path.Combine(data, "gallery");
        Console.WriteLine("data: " + data);

        var lines = new BlockingCollection<string>();
        // Console.ReadLine blocks, so input is read on its own background thread and handed over
        // through the collection; the thread does not keep the process alive.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            // End of input becomes a quit command, so piped input ends the program after its last
            // line.
            lines.Add("quit");
        }) { IsBackground = true }.Start();

        Scenes.Register();
        // This only queues the scene; it is built at the end of the first Player.Frame.
        SceneManager.LoadScene(scene);
        while (true)
        {
            // At most one command per frame, none while a wait runs; TryTake never blocks, so
            // frames go on without input, and only quit makes Do return false.
            if (clock.Elapsed.TotalSeconds >= waitUntil && lines.TryTake(out var line) && !Do(line.Trim()))
                return;
            Player.Frame();
            Thread.Sleep(16);
        }
    }

    static bool Do(string line)
    {
        var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return true;
        var target = w.Length > 1 ? GameObject.Find(w[1]) : null;
        // The second word is looked up as an object except for key, wait and touch, where it is a
        // key name, a number or pinch.
        if (w.Length > 1 && target == null && w[0] != "key" && w[0] != "wait" && w[0] != "touch")
        {
            Console.WriteLine(w[1] + ": not found (missing or inactive)");
            return true;
        }
        switch (w[0])
        {
            case "click":
                // A fourth word that parses as an integer is passed as an int, otherwise all words
                // from the fourth on are joined: "click Obj Set 3" passes 3, "click Obj Set red
                // sky" passes "red sky".
                object arg = w.Length > 3 ? (int.TryParse(w[3], out var n) ? n : (object)string.Join(" ", w.Skip(3))) : null;
                target.SendMessage(w[2], arg);
                break;
            case "type":
                target.GetComponent<InputField>().text = string.Join(" ", w.Skip(2));
                break;
            case "key":
                var key = Enum.Parse<KeyCode>(w[1]);
                // The key is down for the frame run here and up in the next frame of the main
                // loop, since Frame clears the down set before Release adds to the up set.
                Player.Press(key);
                Player.Frame();
                Player.Release(key);
                break;
            case "press":
            case "release":
                Input.mousePosition = target.transform.position;
                if (w[0] == "press") Player.Press(KeyCode.Mouse0); else Player.Release(KeyCode.Mouse0);
                Player.Pointer(target, w[0] == "press" ? TouchPhase.Began : TouchPhase.Ended);
                break;
            case "touch":
                if (w[1] == "pinch")
                {
                    // A second finger lands 100 to the right of a still one, then one frame later
                    // moves to 100 plus d, changing their gap by d; the main loop runs that second
                    // frame.
                    Player.Touch(new Touch { phase = TouchPhase.Stationary }, new Touch { phase = TouchPhase.Began, position = new Vector2(100, 0) });
                    Player.Frame();
                    Player.Touch(new Touch { phase = TouchPhase.Stationary }, new Touch { phase = TouchPhase.Moved, position = new Vector2(100 + float.Parse(w[2]), 0) });
                }
                else
                    Player.Touch(new Touch { phase = TouchPhase.Moved, deltaPosition = new Vector2(float.Parse(w[1]), float.Parse(w[2])) });
                break;
            case "wait":
                waitUntil = clock.Elapsed.TotalSeconds + double.Parse(w[1]);
                break;
            case "show":
                var sprite = target.GetComponent<Image>()?.sprite;
                var text = target.GetComponent<Text>()?.text ?? target.GetComponent<InputField>()?.text ?? target.GetComponent<TextMeshProUGUI>()?.text;
                Console.WriteLine(w[1] + ": text=" + text + " sprite=" + (sprite == null ? "none" : sprite.texture.width + "x" + sprite.texture.height)
                    + " scale=" + target.transform.localScale + " position=" + target.transform.position + " active=" + target.activeInHierarchy);
                break;
            case "quit":
                return false;
            default:
                Console.WriteLine("commands: click <object> <method> [arg], type <object> <text>, key <KeyCode>, press|release <object>, touch <dx> <dy>, touch pinch <d>, wait <seconds>, show <object>, quit");
                break;
        }
        return true;
    }
}
