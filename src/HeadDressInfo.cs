/*
 * Keeps the ids of owned head dresses, refilled from the "have_head_dress" array of a server
 * Hashtable and emptied on network failure.
 */
using System.Collections;
using System.Collections.Generic;

public class HeadDressInfo
{
    public List<string> HaveDressIdList;

    public HeadDressInfo()
    {
        HaveDressIdList = new List<string>();
    }

    public void InitFromHashtable(Hashtable hashtable)
    {
        HaveDressIdList.Clear();

        if (hashtable != null)
        {
            // This swaps in a new list object instead of filling the cleared one, so anyone
            // holding the old list reference sees it empty.
            HaveDressIdList = HashtableUtility.GetListValueByArrayList<string>(hashtable, "have_head_dress", new List<string>());
        }
        else
        {
            XMDebug.LogError("头像装扮挂件获取为空!");
        }
    }

    public void NetworkErrorHandle()
    {
        HaveDressIdList.Clear();
    }
}
