/// <summary>
/// Kind of lesson level, the study record's "type" number (records without it are Normal).
/// </summary>
public enum ELEVELTYPE
{
    Normal = 0,
    Video = 1,
}
