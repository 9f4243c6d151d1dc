/*
 * Keeps each made screen by type and an ordered stack of the opened ones, whose last entry is the
 * top. Init must run first so Load can place new screens under the UI root; Load makes a screen
 * once and reuses it until CloseUI drops it. OpenUI moves a screen to the top, pausing the
 * previous top. CloseUI removes a screen from both the stack and the loaded set, destroys it after
 * its disappear animation and resumes the new top only when the closed screen was on top.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UnityFramework
{
    /// <summary>
    /// The stack of screens. A screen EUITYPE.X is the prefab and class UIX, loaded through ResourcesManager
    /// and placed under the UI root; a screen opened over another pauses it, and closing the top one resumes the
    /// one below.
    /// </summary>
    public class UIManager
    {
        private static UIManager _instance;

        public static UIManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new UIManager();
                }
                return _instance;
            }
        }

        private Transform _root;
        private Camera _camera;
        /// <summary>
        /// _loaded holds every made screen, shown or hidden; _stack holds only opened ones, in
        /// opening order.
        /// </summary>
        private readonly Dictionary<EUITYPE, UIBase> _loaded = new Dictionary<EUITYPE, UIBase>();
        private readonly List<UIBase> _stack = new List<UIBase>();

        public Vector2 UIRootSize
        {
            get { return UIRoot.UIRootSize; }
        }

        public IEnumerator Init()
        {
            // Runs only while there is no root (also after the root is destroyed), dropping
            // records of screens made under an old root; a second call keeps everything.
            if (_root == null)
            {
                _loaded.Clear();
                _stack.Clear();
                GameObject root = new GameObject("UIRoot", typeof(RectTransform), typeof(Canvas), typeof(UnityEngine.UI.CanvasScaler), typeof(UIRoot));
                _root = root.transform;
                _camera = new GameObject("UICamera", typeof(Camera)).GetComponent<Camera>();
                _camera.transform.SetParent(_root, false);
            }
            yield break;
        }

        public Camera UICamera()
        {
            return _camera;
        }

        /// <summary>Loads a screen without showing it.</summary>
        public void LoadUI(EUITYPE type)
        {
            UIBase ui = Load(type);
            // A screen already on the stack stays visible; only screens not yet opened are hidden.
            if (ui != null && !_stack.Contains(ui))
            {
                ui.gameObject.SetActive(false);
            }
        }

        public UIBase GetLoadedUI(EUITYPE type)
        {
            UIBase ui;
            _loaded.TryGetValue(type, out ui);
            // The comparison uses Unity's null check, so a destroyed screen comes back as a plain
            // null and Load makes it again.
            return ui != null ? ui : null;
        }

        public void OpenUI(EUITYPE type, Callback<UIBase> loadDone = null)
        {
            OpenUI(new UIIntent(type) { LoadDoneCallback = loadDone });
        }

        public void OpenUI(UIIntent intent)
        {
            UIBase ui = Load(intent.UIType);
            if (ui == null)
            {
                return;
            }
            UIBase top = Top();
            // Removing before adding keeps one entry per screen: with stack [A, B], opening A
            // pauses B and leaves [B, A]; opening B again after that pauses nothing, since B is
            // already on top.
            _stack.Remove(ui);
            if (top != null && top != ui)
            {
                top.OnPause();
            }
            _stack.Add(ui);
            ui.gameObject.SetActive(true);
            ui.transform.SetAsLastSibling();
            ui.Open(intent);
            intent.LoadDoneCallback?.Invoke(ui);
        }

        public void CloseUI(EUITYPE type, Callback closeDone = null)
        {
            UIBase ui = GetLoadedUI(type);
            if (ui != null)
            {
                CloseUI(ui, closeDone);
            }
        }

        public void CloseUI(UIBase ui, Callback closeDone = null)
        {
            if (ui == null || !_loaded.ContainsValue(ui))
            {
                return;
            }
            // Taken before removal, because only closing the top resumes the one below: from [A,
            // B, C], closing B resumes nothing, while closing C resumes B.
            bool wasTop = Top() == ui;
            _stack.Remove(ui);
            // Dropped from the loaded set, so opening this type again instantiates a fresh prefab
            // while the old object may still be animating out.
            _loaded.Remove(ui.UIType);
            ui.OnStop();
            ui.DisappearAnimation(() =>
            {
                Object.Destroy(ui.gameObject);
                closeDone?.Invoke();
            });
            UIBase top = Top();
            if (wasTop && top != null)
            {
                top.OnResume();
            }
        }

        /// <summary>The Android back key: the top screen handles it.</summary>
        internal void OnBackPressed()
        {
            Top()?.OnBackPressed();
        }

        private UIBase Top()
        {
            // Drops entries whose objects were destroyed without CloseUI, so the top is always a
            // live screen.
            _stack.RemoveAll(ui => ui == null);
            return _stack.Count > 0 ? _stack[_stack.Count - 1] : null;
        }

        private UIBase Load(EUITYPE type)
        {
            UIBase ui = GetLoadedUI(type);
            if (ui != null)
            {
                return ui;
            }
            string name = "UI" + type;
            AssetItem item = new AssetItem("UI", name).SetHotUpdate(false);
            ResourcesManager.Instance.Load(item);
            // The prefab is null when the load did not finish or the asset is not a GameObject.
            GameObject prefab = item.AssetStage == EASSETSTAGE.FINISH ? item.AssetObjectDic[name] as GameObject : null;
            if (prefab == null)
            {
                Debug.LogError("UIManager: no prefab for " + name);
                return null;
            }
            GameObject go = Object.Instantiate(prefab, _root);
            go.name = name;
            ui = go.GetComponent<UIBase>();
            ui.UIType = type;
            _loaded[type] = ui;
            // OnCreate runs once per made object, before any Open.
            ui.OnCreate();
            return ui;
        }
    }
}
