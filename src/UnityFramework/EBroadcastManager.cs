namespace UnityFramework
{
    /// <summary>
    /// Holder of the report page's broadcast keys.
    /// </summary>
    public class EBroadcastManager
    {
        public enum EMessageType
        {
            MsgView_MainMenuBack = 1004,
            MsgLoginAccount = 3005,
        }
    }
}
