namespace UnityFramework
{
    /// <summary>
    /// Broadcast keys of the mini-game components.
    /// </summary>
    public static class ENotifyID
    {
        public const ushort CORE_GAME_CLICKSTATE = 2000;
        public const ushort BACK_INDEX_SCENE = 2001;
        public const ushort GAME_BACK = 2003;
        public const ushort SET_BACK_BTN_STATE = 2004;
    }
}
