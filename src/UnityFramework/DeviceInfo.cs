namespace UnityFramework
{
    /// <summary>
    /// The device's model, brand and system version, as DeviceManager.CurrentDevice gives them.
    /// </summary>
    public class DeviceInfo
    {
        public string Model { get; private set; }
        public string Brand { get; private set; }
        public string OSVersion { get; private set; }

        public DeviceInfo(string model, string brand, string osVersion)
        {
            Model = model;
            Brand = brand;
            OSVersion = osVersion;
        }
    }
}
