using System.Collections.Generic;

namespace MathWorld
{
    /// <summary>
    /// The player's math world record held in memory: each city's record by city id.
    /// </summary>
    public class MathWorldArchive
    {
        public Dictionary<string, CityArchive> CityInfoDic { get; private set; }

        public MathWorldArchive()
        {
            CityInfoDic = new Dictionary<string, CityArchive>();
        }
    }
}
