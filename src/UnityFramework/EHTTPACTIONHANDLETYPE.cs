namespace UnityFramework
{
    /// <summary>
    /// Kind of HTTP request an HttpHandle makes.
    /// </summary>
    public enum EHTTPACTIONHANDLETYPE
    {
        Get,
        Post,
        File,
        FILEFILLER,
    }
}
