namespace UnityFramework
{
    /// <summary>
    /// A component singleton made by MonoSingletonProperty; OnSingletonInit runs once when it is made.
    /// </summary>
    public interface ISingleton
    {
        void OnSingletonInit();
    }
}
