namespace UnityFramework
{
    /// <summary>
    /// Broadcast keys of the apk download window and the exercise chooser.
    /// </summary>
    public enum EBROADCAST
    {
        DownLoadReturn = 2,
        DeviceEvent = 9,
        GotoLoginAfterUpdate = 1017,
        ExerciseGameOnClick = 1025,
    }
}
