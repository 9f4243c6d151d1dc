namespace UnityFramework
{
    /// <summary>
    /// Broadcast keys of the exercise game's HUD.
    /// </summary>
    public enum EBroadcastType
    {
        EXAMINATION_OVER = 2002,
        GAME_EXERCISE_HP_CHANGE = 2006,
        GAME_EXERCISE_SCORE_CHANGE = 2007,
        GAME_EXERCISE_TOPIC_SWITCH = 2008,
        GAME_EXERCISE_UI_INFO_SHOW = 2009,
    }
}
