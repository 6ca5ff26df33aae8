/*
 * Saved stats for one character: a base value per characteristic plus a history of signed
 * adjustments. Get adds all history amounts for a stat to its base. Set changes only the base.
 * ClearInjuries drops Injury-type entries, which undoes their effect on Get.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class StatHistoryData
{
    public StatHistoryType type;
    /// <summary>
    /// The Characteristic index, stored as an int.
    /// </summary>
    public int stat;
    public int amount;
    public string data;
}

[System.Serializable]
public class StatLineData
{
    public List<int> stat = new List<int>();
    public List<StatHistoryData> history = new List<StatHistoryData>();
    public bool CanRun = true;

    public StatLineData()
    {
        for(int i = 0; i < StatLine.statStrings.Count; i++)
        {
            stat.Add(0);
        }
    }

    /// <summary>
    /// A base strength of 3 with history entries of +1 and -2 gives 2.
    /// </summary>
    public int Get(Characteristic id)
    {
        List<StatHistoryData> list = history.FindAll(x => x.stat == (int)id);

        int result = stat[(int)id];

        for(int i=0; i<list.Count; i++)
            result += list[i].amount;

        return result;
    }

    public void Set(Characteristic id, int val)
    {
        stat[(int)id] = val;
    }

    public void AddHistory(Characteristic id, StatHistoryType type, int amount, string data)
    {
        StatHistoryData history = new StatHistoryData();

        history.stat = (int)id;
        history.type = type;
        history.amount = amount;
        history.data = data;

        this.history.Add(history);
    }

    public List<StatHistoryData> GetHistory(Characteristic id)
    {
        return history.FindAll(x => x.stat == (int)id);
    }

    public void ClearInjuries()
    {
        List<StatHistoryData> list = history.FindAll(x => x.type == StatHistoryType.Injury);

        if(list != null)
        {
            for(int i=0; i<list.Count; i++)
            {
                // Entries are removed by reference, so only the injury entries found above leave
                // the list.
                history.Remove(list[i]);
            }
        }
    }
}
