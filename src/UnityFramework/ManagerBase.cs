using UnityEngine;

namespace UnityFramework
{
    /// <summary>
    /// Base of the game's manager components.
    /// </summary>
    public abstract class ManagerBase : MonoBehaviour
    {
    }
}
