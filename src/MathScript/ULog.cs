using System.IO;
using UnityEngine;

namespace MathScript.Game
{
    /// <summary>
    /// The log file: after Init every line the game logs is also written to log.txt in the persistent data
    /// folder (begun afresh by Init).
    /// </summary>
    public class ULog
    {
        private static ULog _instance;

        public static ULog Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ULog();
                }
                return _instance;
            }
        }

        private string _path;

        public void Init()
        {
            if (_path == null)
            {
                Application.logMessageReceived += OnLogMessage;
            }
            _path = Path.Combine(Application.persistentDataPath, "log.txt");
            File.WriteAllText(_path, "");
        }

        private void OnLogMessage(string condition, string stackTrace, LogType type)
        {
            File.AppendAllText(_path, "[" + type + "] " + condition + "\n");
        }
    }
}
