// Stand-in for the Unity engine (UnityEngine.SceneManagement): the code only imports the namespace; the
// stand-in has one scene, so the namespace holds just the (empty) scene manager.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }
}
