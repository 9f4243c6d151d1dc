namespace UnityFramework
{
    /// <summary>
    /// Entry kind in ResourceHotUpdateInfo, its "FileType" number.
    /// </summary>
    public enum ResourcePackageFileType
    {
        File = 0,
        Folder = 1,
    }
}
