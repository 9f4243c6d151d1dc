namespace UnityFramework
{
    /// <summary>
    /// Kind of item a "new" mark belongs to; the name is part of its PlayerPrefs key.
    /// </summary>
    public enum EMARK_TYPE
    {
        TeachLesson,
        TeachLevel,
        TeachVideoLevel,
        Exercise,
    }
}
