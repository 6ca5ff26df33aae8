using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ReleaseNote
{
    public string title;

    [Serializable]
    private class ReleaseNoteList
    {
        public List<ReleaseNote> notes = new List<ReleaseNote>();
    }

    /// <summary>
    /// Reads the notes from the Resources text "releasenotes" ({"notes":[{"title":"..."}]});
    /// empty when there is none.
    /// </summary>
    public static List<ReleaseNote> GetReleaseList()
    {
        TextAsset asset = Resources.Load("releasenotes") as TextAsset;
        if (asset == null || string.IsNullOrEmpty(asset.text))
        {
            return new List<ReleaseNote>();
        }

        ReleaseNoteList list = JsonUtility.FromJson<ReleaseNoteList>(asset.text);
        return (list != null && list.notes != null) ? list.notes : new List<ReleaseNote>();
    }
}
