using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UnityFramework
{
    /// <summary>
    /// The on-screen log console of the GM page: keeps the latest lines logged since it was first reached,
    /// and Log() shows them in a panel over the screens (a second call hides it again).
    /// </summary>
    public class ULogConsole : MonoSingleton<ULogConsole>
    {
        private const int MaxLines = 30;

        private readonly Queue<string> _lines = new Queue<string>();
        private Text _panel;

        protected override void Awake()
        {
            base.Awake();
            Application.logMessageReceived += OnLogMessage;
        }

        private void OnDestroy()
        {
            Application.logMessageReceived -= OnLogMessage;
        }

        public void Log()
        {
            if (_panel == null)
            {
                _panel = new GameObject("LogConsole", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
                GameObject uiRoot = GameObject.Find("UIRoot");
                if (uiRoot != null)
                {
                    _panel.transform.SetParent(uiRoot.transform, false);
                }
                _panel.text = string.Join("\n", _lines);
            }
            else
            {
                _panel.gameObject.SetActive(!_panel.gameObject.activeSelf);
            }
        }

        private void OnLogMessage(string condition, string stackTrace, LogType type)
        {
            _lines.Enqueue("[" + type + "] " + condition);
            if (_lines.Count > MaxLines)
            {
                _lines.Dequeue();
            }
            if (_panel != null)
            {
                _panel.text = string.Join("\n", _lines);
            }
        }
    }
}
