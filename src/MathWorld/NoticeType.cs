namespace MathWorld
{
    /// <summary>
    /// Broadcast keys of the math world proxy.
    /// </summary>
    public static class NoticeType
    {
        public const ushort MathWorldUpdateLand = 3015;
        public const ushort MathWorldUpdateDress = 3016;
    }
}
