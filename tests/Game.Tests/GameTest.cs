using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using GameServerStandIn;
using UnityEngine;
using UnityFramework;

/// <summary>
/// Base of the tests that run the game: each starts as a fresh process would (the game's static state back to
/// its first values), with its own game server stand-in on a free loopback port that the settings point at.
/// </summary>
public abstract class GameTest : EngineTest
{
    private static readonly string Settings = Path.Combine(AppContext.BaseDirectory, "Resources", "ClientConfig.json");
    private static readonly string LessonVideos = Path.Combine(AppContext.BaseDirectory, "Resources", "data", "gamedata", "lessonVideo.xml");
    private static Dictionary<FieldInfo, object> s_Statics;
    private static HashSet<object> s_EmptyAtStart;
    protected readonly GameServer Server = new GameServer();

    protected GameTest()
    {
        ResetStatics();
        Server.Start(0);
        File.WriteAllText(Settings, Regex.Replace(File.ReadAllText(Settings), @"127\.0\.0\.1:\d+", "127.0.0.1:" + Server.Port));
        File.WriteAllText(LessonVideos, Regex.Replace(File.ReadAllText(LessonVideos), @"127\.0\.0\.1:\d+", "127.0.0.1:" + Server.Port));
    }

    public override void Dispose()
    {
        base.Dispose();
        Server.Stop();
    }

    /// <summary>Starts the game as the first scene does and runs it for the given seconds.</summary>
    protected void Boot(float seconds, Client.ClientMode mode = Client.ClientMode.Release)
    {
        var boot = new GameObject("Client");
        boot.SetActive(false);
        boot.AddComponent<Client>().mode = mode;
        boot.SetActive(true);
        EngineHost.Wait(seconds);
    }

    /// <summary>Boots past the privacy dialog, the start ad and the guest prompt (as a guest) to the main menu.</summary>
    protected void BootToMainMenu(Client.ClientMode mode = Client.ClientMode.Release)
    {
        Boot(2, mode);
        Do("click UIRoot/UIPrivacy/AgreeBtn", "wait 8", "click UIRoot/UILogin/touristsBtn", "click UIRoot/UITipWindow/Normal/BtnCancel", "wait 3");
    }

    /// <summary>Boots past the privacy dialog and the start ad and signs in at the login prompt.</summary>
    protected void SignInAtBoot(Client.ClientMode mode = Client.ClientMode.Release)
    {
        Boot(2, mode);
        Do("click UIRoot/UIPrivacy/AgreeBtn", "wait 8", "click UIRoot/UILogin/loginBtn", "wait 3");
    }

    /// <summary>Closes the home pop-up ad where the boot showed one.</summary>
    protected static void CloseAdIfShown()
    {
        if (Shown("UIRoot/UITipAd/CloseAdBtn"))
        {
            Do("click UIRoot/UITipAd/CloseAdBtn", "wait 1");
        }
    }

    /// <summary>Puts an empty folder in place of the packaged blank bundle games/NAME, for a test to fill with content.</summary>
    protected string GameBundleFolder(string bundle)
    {
        string dir = Path.Combine(DataDir, "Android", "games", bundle);
        File.Delete(dir);
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>Clicks the picture the parental lock's question names (its id per the shape table), or another one.</summary>
    protected static void PickShape(bool right)
    {
        string question = TextAt("UIRoot/UIParentLock/QuestionT");
        string id = XmlManager.Instance.ShapeData.List.First(s => s.Shape == question).Id.ToString();
        Transform pictures = EngineHost.Find("UIRoot/UIParentLock/bg").transform;
        Do("click UIRoot/UIParentLock/bg/" + (right ? id : pictures.Cast<Transform>().First(t => t.name != id).name), "wait 1");
    }

    /// <summary>The player quits the game; the next Boot starts it again on the same device (same persistent folder).</summary>
    protected void Restart()
    {
        EngineHost.Quit();
        EngineHost.Reset(DataDir);
        ResetStatics();
    }

    /// <summary>Host commands, one a string.</summary>
    protected static void Do(params string[] commands)
    {
        foreach (string command in commands)
        {
            Program.Run(command);
        }
    }

    protected static string TextAt(string path)
    {
        return EngineHost.Find(path).GetComponent<UnityEngine.UI.Text>().text;
    }

    protected static bool Shown(string path)
    {
        GameObject go = EngineHost.Find(path);
        return go != null && go.activeInHierarchy;
    }

    /// <summary>Puts every static field of the game back to the value it had before the first test.</summary>
    private static void ResetStatics()
    {
        if (s_Statics == null)
        {
            s_Statics = new Dictionary<FieldInfo, object>();
            s_EmptyAtStart = new HashSet<object>();
            foreach (Type type in typeof(GameManager).Assembly.GetTypes())
            {
                if (type.ContainsGenericParameters)
                {
                    continue;
                }
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsLiteral)
                    {
                        object value = f.GetValue(null);
                        s_Statics[f] = value;
                        if (value is ICollection collection && collection.Count == 0)
                        {
                            s_EmptyAtStart.Add(value);
                        }
                    }
                }
            }
        }
        foreach (KeyValuePair<FieldInfo, object> pair in s_Statics)
        {
            if (pair.Value != null && s_EmptyAtStart.Contains(pair.Value))
            {
                pair.Value.GetType().GetMethod("Clear", Type.EmptyTypes)?.Invoke(pair.Value, null);
            }
            if (!pair.Key.IsInitOnly)
            {
                pair.Key.SetValue(null, pair.Value);
            }
        }
    }
}
