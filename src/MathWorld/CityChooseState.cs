namespace MathWorld
{
    /// <summary>
    /// State of a city in the city list; the name is its animator trigger.
    /// </summary>
    public enum CityChooseState
    {
        Lock,
        WaitUnLock,
        UnLock,
        Develop,
    }
}
