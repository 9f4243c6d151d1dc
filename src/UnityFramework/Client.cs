using System.Collections;

namespace UnityFramework
{
    /// <summary>
    /// The boot object of the first scene: its mode and server environment are set in the scene, and its Start
    /// reads the settings and runs the game's start-up sequence.
    /// </summary>
    public class Client : MonoSingleton<Client>
    {
        public enum ClientMode
        {
            Develop,
            Release,
        }

        public enum ServerEnv
        {
            Internal,
            External,
            Test_Internal,
        }

        public ClientMode mode = ClientMode.Release;
        public ServerEnv serverEnv = ServerEnv.External;

        private void Start()
        {
            StartCoroutine(Launch());
        }

        private IEnumerator Launch()
        {
            yield return ConfigManager.Instance.Init();
            yield return GameManager.Instance.Init();
        }
    }
}
