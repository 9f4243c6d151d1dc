namespace MathWorld
{
    /// <summary>
    /// Broadcast keys heard by the DIY screen.
    /// </summary>
    public enum EBroadType
    {
        PlayerInfoUpdate = 3005,
        MathWorldDataUpdate = 3016,
    }
}
