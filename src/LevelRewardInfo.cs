/*
 * Keeps two lists of level reward ids, those already claimed and those waiting, rebuilt from a
 * server Hashtable. Each array element is converted with Convert.ToInt32.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class LevelRewardInfo
{
    public List<int> HavedGetRewardIdList;
    public List<int> WaitGetRewardIdList;

    public LevelRewardInfo()
    {
        HavedGetRewardIdList = new List<int>();
        WaitGetRewardIdList = new List<int>();
    }

    public void InitFromHashtable(Hashtable hashtable)
    {
        // Both lists are cleared first, so a null table or a missing key leaves them empty instead
        // of keeping earlier data.
        HavedGetRewardIdList.Clear();
        WaitGetRewardIdList.Clear();

        if (hashtable != null)
        {
            ArrayList arrayList = HashtableUtility.GetSafeArrayListValue(hashtable, "haveget_level_reward", null);

            if (arrayList != null)
            {
                foreach (object arrData in arrayList)
                {
                    // Convert.ToInt32 accepts numbers or numeric strings; a non-numeric element
                    // throws and leaves the rebuild half done.
                    HavedGetRewardIdList.Add(Convert.ToInt32(arrData));
                }
            }

            arrayList = HashtableUtility.GetSafeArrayListValue(hashtable, "waitget_level_reward", null);

            if (arrayList != null)
            {
                foreach (object arrData in arrayList)
                {
                    WaitGetRewardIdList.Add(Convert.ToInt32(arrData));
                }
            }
        }
    }
}
