namespace UnityFramework
{
    /// <summary>
    /// Analytics: starts the device's analytics SDK and forwards events and level starts, finishes and
    /// failures to it through DeviceEventHandle (the event id is the UmengEvent name).
    /// </summary>
    public class UmengHandle
    {
        private static UmengHandle _instance;

        public static UmengHandle Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new UmengHandle();
                }
                return _instance;
            }
        }

        public void Init()
        {
            DeviceEventHandle.Instance.CallFunction("UmengInit");
        }

        public void Event(UmengEvent umengEvent, string label = null)
        {
            DeviceEventHandle.Instance.CallFunction("UmengEvent", umengEvent.ToString(), label ?? "");
        }

        public void StartLevel(string level)
        {
            DeviceEventHandle.Instance.CallFunction("UmengStartLevel", level);
        }

        public void FinishLevel(string level)
        {
            DeviceEventHandle.Instance.CallFunction("UmengFinishLevel", level);
        }

        public void FailLevel(string level)
        {
            DeviceEventHandle.Instance.CallFunction("UmengFailLevel", level);
        }
    }
}
