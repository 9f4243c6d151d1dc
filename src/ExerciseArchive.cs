using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Exercise progress for one user, keyed by exercise ID. Like TeachArchive it is mirrored to PlayerPrefs,
/// under "ExerciseArchive" followed by the uid.
/// </summary>
public class ExerciseArchive
{
    private const string SAVE_KEY_EXERCISE_ARCHIVE = "ExerciseArchive";

    private string _currentUid;
    private Dictionary<string, ExerciseArchiveData> _allArchive = new Dictionary<string, ExerciseArchiveData>();

    /// <summary>
    /// Loads what is stored for this uid; with nothing stored (or JSON that is not an array) it starts
    /// empty.
    /// </summary>
    public ExerciseArchive(string uid)
    {
        _currentUid = uid;
        ArrayList list = MiniJSON.jsonDecode(PlayerPrefs.GetString(SAVE_KEY_EXERCISE_ARCHIVE + uid, "")) as ArrayList;
        if (list != null)
        {
            foreach (object item in list)
            {
                ExerciseArchiveData data = new ExerciseArchiveData(item as Hashtable);
                _allArchive[data.ID] = data;
            }
        }
    }

    /// <summary>The record of an exercise; one never played gives a new empty record (not stored).</summary>
    public ExerciseArchiveData GetArchive(string id)
    {
        ExerciseArchiveData data;
        if (!_allArchive.TryGetValue(id, out data))
        {
            data = new ExerciseArchiveData { ID = id };
        }
        return data;
    }

    /// <summary>Replaces the exercise's record and rewrites the whole archive for this uid.</summary>
    public void SaveArchive(ExerciseArchiveData data)
    {
        _allArchive[data.ID] = data;

        ArrayList list = new ArrayList();
        foreach (ExerciseArchiveData item in _allArchive.Values)
        {
            list.Add(item.ToHashtable());
        }
        PlayerPrefs.SetString(SAVE_KEY_EXERCISE_ARCHIVE + _currentUid, MiniJsonExtensions.toJson(list));
    }

    /// <summary>Sums the topic counts of all saved exercises; 0 when nothing is saved.</summary>
    public int GetAlreadyDoneTopicCount()
    {
        int cnt = 0;
        foreach (ExerciseArchiveData data in _allArchive.Values)
        {
            cnt += data.TopicCount;
        }
        return cnt;
    }
}
