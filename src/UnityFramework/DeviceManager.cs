namespace UnityFramework
{
    /// <summary>
    /// What the game knows of the device: its network state (asked from the device; a change is toasted and
    /// broadcast as key 1024 with the last and the current state) and its model, brand and system version.
    /// </summary>
    public class DeviceManager : MonoSingleton<DeviceManager>
    {
        private ENETWORKTYPE _networkState;
        private bool _networkKnown;
        private DeviceInfo _currentDevice;

        public ENETWORKTYPE NetworkState
        {
            get
            {
                if (!_networkKnown)
                {
                    _networkState = AskNetworkState();
                    _networkKnown = true;
                }
                return _networkState;
            }
        }

        public DeviceInfo CurrentDevice
        {
            get
            {
                if (_currentDevice == null)
                {
                    DeviceEventHandle device = DeviceEventHandle.Instance;
                    _currentDevice = new DeviceInfo(device.CallFunction<string>("GetDeviceModel"),
                        device.CallFunction<string>("GetDeviceBrand"), device.CallFunction<string>("GetOSVersion"));
                }
                return _currentDevice;
            }
        }

        /// <summary>Asks the device for its network state; when it changed, broadcasts (last, current).</summary>
        public ENETWORKTYPE CheckNetworkState()
        {
            ENETWORKTYPE last = NetworkState;
            ENETWORKTYPE current = AskNetworkState();
            _networkState = current;
            if (current != last)
            {
                CmdNetStageWarring.NetworkStageChangedToast(last, current);
                BroadcastManager.Broadcast<ENETWORKTYPE, ENETWORKTYPE>(ConstDefine.OnMonitorNetworkChanged, last, current);
            }
            return current;
        }

        private static ENETWORKTYPE AskNetworkState()
        {
            return (ENETWORKTYPE)DeviceEventHandle.Instance.CallFunction<int>("GetNetworkType");
        }
    }
}
