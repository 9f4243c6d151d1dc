namespace UnityFramework
{
    /// <summary>
    /// Broadcast keys of the head dress screens.
    /// </summary>
    public enum EBroadcastEvents
    {
        UpdateUserIcon = 1011,
        LoginDone = 3005,
        GetHeadDress = 3021,
        BuyHeadDress = 3022,
        UpdateHeadDress = 3023,
    }
}
