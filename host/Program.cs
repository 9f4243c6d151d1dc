// The example host: does the engine's part for the game. It makes the first scene's boot object (Client, or the
// objects of a developers' test scene with --scene NAME, repeatable), runs frames, and takes commands from a
// script file or standard input:
// frames N | wait SECONDS | sleep MS | click PATH | tap X Y | menu PATH ITEM | type PATH TEXT |
// drag PATH DX DY [DX DY]... | key NAME | back | native METHOD ARG | device SETTING [VALUE] | account NAME | pause |
// resume | dump | quit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityFramework;

public static class Program
{
    private static readonly List<GameObject> s_Scene = new List<GameObject>();

    public static int Main(string[] args)
    {
        string data = "data", script = null;
        var scenes = new List<string>();
        Client.ClientMode mode = Client.ClientMode.Release;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--data": data = args[++i]; break;
                case "--mode": mode = Enum.Parse<Client.ClientMode>(args[++i]); break;
                case "--scene": scenes.Add(args[++i]); break;
                default: script = args[i]; break;
            }
        }
        EngineHost.Reset(data);
        if (scenes.Count == 0)
        {
            var boot = new GameObject("Client");
            boot.SetActive(false);
            Client client = boot.AddComponent<Client>();
            client.mode = mode;
            client.serverEnv = Client.ServerEnv.External;
            boot.SetActive(true);
        }
        scenes.ForEach(name => Scene(name));
        TextReader input = script == null ? Console.In : new StreamReader(script);
        string line;
        while (!EngineHost.QuitRequested && (line = input.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            Console.WriteLine("> " + line);
            try
            {
                Run(line);
            }
            catch (Exception e)
            {
                Console.WriteLine("! " + e.Message);
            }
        }
        EngineHost.Quit();
        return 0;
    }

    /// <summary>
    /// Makes a test scene's object: the view Resources/Scenes/NAME.prefab, or a placeholder carrying the
    /// MonoBehaviour class NAME.
    /// </summary>
    public static GameObject Scene(string name)
    {
        GameObject boot = GameObject.Instantiate(Resources.Load<GameObject>("Scenes/" + name));
        boot.name = name;
        s_Scene.Add(boot);
        return boot;
    }

    /// <summary>Runs one command, as a player (or the device) would act.</summary>
    public static void Run(string line)
    {
        string[] c = line.Split(' ', 3);
        switch (c[0])
        {
            case "frames": EngineHost.Frames(int.Parse(c[1])); break;
            case "wait": EngineHost.Wait(float.Parse(c[1])); break;
            case "sleep": System.Threading.Thread.Sleep(int.Parse(c[1])); break;
            case "click": Click(Find(c[1])); break;
            case "tap": Tap(new Vector2(float.Parse(c[1]), float.Parse(c[2]))); break;
            case "menu": Menu(Find(c[1]), c[2]); break;
            case "type": Type(Find(c[1]), c.Length > 2 ? c[2] : ""); break;
            case "drag": Drag(Find(c[1]), c[2]); break;
            case "key": EngineHost.PressKey(Enum.Parse<KeyCode>(c[1])); break;
            case "back": EngineHost.PressKey(KeyCode.Escape); break;
            case "device": Device(c[1], c.Length > 2 ? c[2] : ""); break;
            case "native": EngineHost.UnitySendMessage(DeviceEventHandle.Instance.name, c[1], c.Length > 2 ? c[2] : ""); EngineHost.Frame(); break;
            case "account": AndroidDevice.Account = c.Length > 1 ? c[1] : ""; break;
            case "pause": EngineHost.Pause(true); EngineHost.Frame(); break;
            case "resume": EngineHost.Pause(false); EngineHost.Frame(); break;
            case "dump": Dump(); break;
            case "quit": EngineHost.Quit(); break;
            default: throw new ArgumentException("unknown command " + c[0]);
        }
    }

    /// <summary>Tells the device stand-in how to answer from now on: debugger, rooted, refuse-permissions,
    /// never-ask, grant (the refused permissions), network N (0 none, 1 mobile data, 2 WIFI; the change reaches the
    /// game at the next frame), install PACKAGE.</summary>
    private static void Device(string setting, string value)
    {
        switch (setting)
        {
            case "debugger": AndroidDevice.DebuggerConnected = true; break;
            case "rooted": AndroidDevice.Rooted = true; break;
            case "refuse-permissions": AndroidDevice.RefusePermissionsOnce = true; break;
            case "never-ask": AndroidDevice.NeverAsk = true; break;
            case "grant": AndroidDevice.GrantPermissions(); break;
            case "network": AndroidDevice.NetworkType = int.Parse(value); EngineHost.Frame(); break;
            case "install": AndroidDevice.InstalledPackages.Add(value); break;
            default: throw new ArgumentException("unknown device setting " + setting);
        }
    }

    private static GameObject Find(string path)
    {
        GameObject go = EngineHost.Find(path);
        if (go == null || !go.activeInHierarchy)
        {
            throw new ArgumentException("no active object at " + path);
        }
        return go;
    }

    private static PointerEventData Pointer(GameObject go)
    {
        Vector2 position = go.transform.position;
        return new PointerEventData { position = position, pressPosition = position };
    }

    private static void Click(GameObject go)
    {
        PointerEventData e = Pointer(go);
        foreach (IPointerDownHandler h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(e);
        foreach (IPointerUpHandler h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(e);
        foreach (IPointerClickHandler h in go.GetComponents<IPointerClickHandler>()) h.OnPointerClick(e);
        Button button = go.GetComponents<Button>().FirstOrDefault();
        Toggle toggle = go.GetComponents<Toggle>().FirstOrDefault();
        if (button != null && button.interactable)
        {
            button.onClick.Invoke();
        }
        else if (toggle != null && toggle.interactable)
        {
            toggle.isOn = toggle.group == null || !toggle.isOn ? !toggle.isOn : true;
        }
        EngineHost.Frame();
    }

    /// <summary>Presses and releases the pointer at a screen point (what reaches the immediate-mode GUI).</summary>
    private static void Tap(Vector2 position)
    {
        EngineHost.Pointer(position, TouchPhase.Began);
        EngineHost.Pointer(position, TouchPhase.Ended);
    }

    /// <summary>Runs the [ContextMenu(ITEM)] methods of the object's behaviours, as the editor's context menu does.</summary>
    private static void Menu(GameObject go, string item)
    {
        foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
        {
            foreach (MethodInfo m in mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (m.GetCustomAttribute<ContextMenu>()?.menuItem == item)
                {
                    m.Invoke(mb, null);
                }
            }
        }
        EngineHost.Frame();
    }

    private static void Type(GameObject go, string text)
    {
        InputField field = go.GetComponents<InputField>().First();
        field.OnSelect(new BaseEventData());
        field.text = text;
        field.onEndEdit.Invoke(text);
        EngineHost.Frame();
    }

    /// <summary>Drags from the object's position by (DX, DY), then by each further (DX, DY), each leg in five steps,
    /// as events and as the pointer (down before the press event, the release before the end of the drag, as in
    /// Unity).</summary>
    private static void Drag(GameObject go, string delta)
    {
        string[] d = delta.Split(' ');
        Vector2 start = go.transform.position;
        var e = new PointerEventData { position = start, pressPosition = start };
        EngineHost.Pointer(start, TouchPhase.Began);
        foreach (IPointerDownHandler h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(e);
        foreach (IBeginDragHandler h in go.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(e);
        for (int leg = 0; leg + 1 < d.Length; leg += 2)
        {
            Vector2 from = e.position, step = new Vector2(float.Parse(d[leg]), float.Parse(d[leg + 1])) / 5;
            for (int i = 1; i <= 5; i++)
            {
                e.delta = step;
                e.position = from + step * i;
                foreach (IDragHandler h in go.GetComponents<IDragHandler>()) h.OnDrag(e);
                EngineHost.Pointer(e.position, TouchPhase.Moved);
            }
        }
        foreach (IPointerUpHandler h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(e);
        foreach (IEndDragHandler h in go.GetComponents<IEndDragHandler>()) h.OnEndDrag(e);
        EngineHost.Pointer(e.position, TouchPhase.Ended);
    }

    /// <summary>The UI root, then the game controller with the running mini-game, then the objects of the test scene,
    /// then the sound effects playing.</summary>
    private static void Dump()
    {
        GameObject game = EngineHost.Find("[Game]/GameManager/GameController");
        foreach (GameObject root in s_Scene.Prepend(game).Prepend(EngineHost.Find("UIRoot")).Where(go => go != null))
        {
            Dump(root.transform, 0);
        }
        AudioManager audio = EngineHost.Find("[Game]/AudioManager")?.GetComponent<AudioManager>();
        if (audio != null && audio.PlayingSounds.Count > 0)
        {
            Console.WriteLine("sounds: " + string.Join(", ", audio.PlayingSounds.Select(clip => clip.name)));
        }
    }

    /// <summary>One line per active object under the UI root, indented by depth, with its text and its picture's name.</summary>
    private static void Dump(Transform t, int depth)
    {
        if (!t.gameObject.activeInHierarchy)
        {
            return;
        }
        var line = new StringBuilder(new string(' ', depth * 2)).Append(t.name);
        foreach (Text text in t.GetComponents<Text>()) line.Append(" \"").Append(text.text.Replace("\n", "\\n")).Append('"');
        foreach (Image image in t.GetComponents<Image>()) if (image.sprite != null) line.Append(" <").Append(image.sprite.name).Append('>');
        foreach (InputField field in t.GetComponents<InputField>()) line.Append(" [").Append(field.text).Append(']');
        foreach (Toggle toggle in t.GetComponents<Toggle>()) line.Append(toggle.isOn ? " (on)" : " (off)");
        foreach (RawImage image in t.GetComponents<RawImage>()) if (image.texture != null) line.Append(" <").Append(image.texture.width).Append('x').Append(image.texture.height).Append('>');
        if (t.localPosition != Vector3.zero) line.Append(" @").Append(t.localPosition);
        Console.WriteLine(line);
        foreach (Transform child in t)
        {
            Dump(child, depth + 1);
        }
    }
}
