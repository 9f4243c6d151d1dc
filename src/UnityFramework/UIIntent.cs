using System.Collections.Generic;

namespace UnityFramework
{
    /// <summary>
    /// What a screen is opened with: its type, named extras the screen reads in GetIntentHandle, and a callback
    /// for when it has opened.
    /// </summary>
    public class UIIntent
    {
        private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public EUITYPE UIType { get; private set; }

        public Callback<UIBase> LoadDoneCallback;

        public UIIntent(EUITYPE type)
        {
            UIType = type;
        }

        public void PutExtra(string key, object value)
        {
            _extras[key] = value;
        }

        public bool ExistExtra(string key)
        {
            return _extras.ContainsKey(key);
        }

        public object GetExtra(string key)
        {
            object value;
            _extras.TryGetValue(key, out value);
            return value;
        }
    }
}
