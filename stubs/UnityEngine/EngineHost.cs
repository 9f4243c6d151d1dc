// Stand-in for the Unity engine (UnityEngine): what the engine itself does for a player, as public calls for
// the example host and the tests — run frames, deliver input, pause and quit, send a device message, find
// objects of the scene.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static bool QuitRequested { get; private set; }

        public static IReadOnlyList<GameObject> Roots
        {
            get { return Engine.s_Roots; }
        }

        /// <summary>Starts afresh: no log listeners, an empty scene, time at zero, PlayerPrefs from the given folder.</summary>
        public static void Reset(string persistentDataPath)
        {
            Application.ClearLogHandlers();
            Engine.Reset();
            AndroidDevice.Reset();
            PlayerPrefs.Unload();
            Random.Generator = new System.Random(12345);
            Application.s_PersistentDataPath = Path.GetFullPath(persistentDataPath);
            Input.s_Held.Clear();
            Input.s_Touches.Clear();
            Input.EndFrame();
            QuitRequested = false;
        }

        public static void Frame()
        {
            AndroidDevice.Deliver();
            Engine.Frame();
            Input.EndFrame();
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count && !QuitRequested; i++)
            {
                Frame();
            }
        }

        /// <summary>Runs frames until the given seconds of (unscaled) time have passed.</summary>
        public static void Wait(float seconds)
        {
            float until = Time.unscaledTime + seconds - Time.FrameLength / 2;
            while (Time.unscaledTime < until && !QuitRequested)
            {
                Frame();
            }
        }

        /// <summary>Holds a key down for the next frame.</summary>
        public static void PressKey(KeyCode key)
        {
            Input.s_Held.Add(key);
            Input.s_Down.Add(key);
            Frame();
            Input.s_Held.Remove(key);
            Input.s_Up.Add(key);
            Frame();
        }

        /// <summary>Puts the pointer (mouse button 0 and a single touch) at a screen position for the next frame.</summary>
        public static void Pointer(Vector2 position, TouchPhase phase)
        {
            Input.s_MousePosition = position;
            Input.s_MouseDown[0] = phase == TouchPhase.Began;
            Input.s_MouseUp[0] = phase == TouchPhase.Ended;
            Input.s_MouseHeld[0] = phase != TouchPhase.Ended;
            Input.s_Touches.Clear();
            Input.s_Touches.Add(new Touch { position = position, phase = phase });
            Frame();
            if (phase == TouchPhase.Ended)
            {
                Input.s_Touches.Clear();
            }
        }

        public static void Pause(bool paused)
        {
            Engine.Broadcast("OnApplicationFocus", false, !paused);
            Engine.Broadcast("OnApplicationPause", false, paused);
        }

        public static void Quit()
        {
            if (QuitRequested)
            {
                return;
            }
            Engine.Broadcast("OnApplicationQuit", false);
            Engine.DestroyScene();
            PlayerPrefs.Save();
            QuitRequested = true;
        }

        /// <summary>A message from the device to the game, as the Android side's UnitySendMessage delivers it.</summary>
        public static void UnitySendMessage(string objectName, string methodName, string message)
        {
            GameObject target = FindNamed(Engine.s_Roots, objectName);
            if (target == null)
            {
                Debug.LogWarning("UnitySendMessage: no object named " + objectName);
                return;
            }
            target.SendMessage(methodName, message);
        }

        private static GameObject FindNamed(IEnumerable<GameObject> objects, string name)
        {
            foreach (GameObject go in objects)
            {
                if (go.name == name)
                {
                    return go;
                }
                var children = new List<GameObject>();
                foreach (Transform t in go.transform.m_Children)
                {
                    children.Add(t.gameObject);
                }
                GameObject found = FindNamed(children, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>The object at a path of names from a root of the scene ("UIRoot/UIMainMenu/_btnTeach").</summary>
        public static GameObject Find(string path)
        {
            int slash = path.IndexOf('/');
            string rootName = slash < 0 ? path : path.Substring(0, slash);
            foreach (GameObject root in Engine.s_Roots)
            {
                if (root.name != rootName)
                {
                    continue;
                }
                if (slash < 0)
                {
                    return root;
                }
                Transform found = FindChild(root.transform, path.Substring(slash + 1));
                if (found != null)
                {
                    return found.gameObject;
                }
            }
            return null;
        }

        private static Transform FindChild(Transform parent, string path)
        {
            Transform current = parent;
            foreach (string part in path.Split('/'))
            {
                // "NAME#N" is the N-th active child of that name (items made from one template share its name).
                int hash = part.LastIndexOf('#'), nth = 0;
                string name = hash > 0 && int.TryParse(part.Substring(hash + 1), out nth) ? part.Substring(0, hash) : part;
                Transform next = null;
                foreach (Transform child in current.m_Children)
                {
                    if (child.name != name)
                    {
                        continue;
                    }
                    if (nth > 0)
                    {
                        if (child.gameObject.activeInHierarchy && --nth == 0)
                        {
                            next = child;
                        }
                    }
                    else if (next == null || child.gameObject.activeInHierarchy && !next.gameObject.activeInHierarchy)
                    {
                        next = child;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }
    }
}
