namespace UnityFramework
{
    /// <summary>
    /// Holder of the teaching enums.
    /// </summary>
    public class TeachEnum
    {
        public enum UserSexType
        {
            Girl = 2,
        }
    }
}
