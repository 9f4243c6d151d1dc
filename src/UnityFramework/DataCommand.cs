/*
 * Server-reply keys for tasks, head dresses and level rewards. LevelRewardInfoDone and
 * GetLevelRewardDone reuse 3024 and 3025 from CmdConfig, so they reach the same listeners.
 */
namespace UnityFramework
{
    /// <summary>
    /// Broadcast keys of the task proxy's server replies.
    /// </summary>
    public static class DataCommand
    {
        public const ushort TaskInfoDone = 3018;
        public const ushort GetTaskRewardDone = 3019;
        public const ushort GetAllTaskRewardDone = 3020;
        public const ushort HeadDressInfoDone = 3021;
        public const ushort BuyHeadDressDone = 3022;
        public const ushort UpdateHeadDressDone = 3023;
        public const ushort LevelRewardInfoDone = 3024;
        public const ushort GetLevelRewardDone = 3025;
    }
}
