namespace UnityFramework
{
    /// <summary>
    /// Broadcast keys of the handwriting component.
    /// </summary>
    public enum EditerBroadcastType
    {
        ModuleHandleAble = 2000,
        DemoStop = 2010,
    }
}
