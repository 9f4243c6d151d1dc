namespace UnityFramework
{
    /// <summary>
    /// Sends the game's HTTP requests: HttpAction sends a handle once (the callers set its headers, body and
    /// file target first) and runs it to its answer on this object's coroutines.
    /// </summary>
    public class NetworkManager : MonoSingleton<NetworkManager>
    {
        public void HttpAction(HttpHandle handle)
        {
            if (handle == null || handle.Started)
            {
                return;
            }
            StartCoroutine(handle.Send());
        }

        /// <summary>A download of url into dir/fileName, to be sent with HttpAction.</summary>
        public static HttpHandle HttpLoadFileAction(string url, string dir, string fileName)
        {
            HttpHandle handle = new HttpHandle(url, null, EHTTPACTIONHANDLETYPE.File);
            handle.Path = dir;
            handle.FileName = fileName;
            return handle;
        }
    }
}
