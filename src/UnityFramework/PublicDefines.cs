namespace UnityFramework
{
    /// <summary>
    /// Holder of shared definitions.
    /// </summary>
    public class PublicDefines
    {
        public enum ENETWORK_TYPE
        {
            NONE = 0,
        }
    }
}
