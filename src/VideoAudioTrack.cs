/// <summary>
/// Audio track index used with the video player.
/// </summary>
public static class VideoAudioTrack
{
    public const ushort DEFAULT_TRACK_INDEX = 0;
}
