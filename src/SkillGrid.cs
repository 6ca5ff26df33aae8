/*
 * Places skill buttons into column containers. SetColumns activates the first count columns, and
 * Add puts a button under its column at a sibling index taken from row, ignoring any col at or
 * past the count.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkillGrid : MonoBehaviour
{
    public List<GameObject> columns;
    private int columnCount = 3;

    public void SetColumns(int count)
    {
        columnCount = count;

        for (int i = 0; i < columns.Count; i++)
        {
            columns[i].SetActive(i < columnCount);
        }
    }

    public void Add(GameObject button, int row, int col)
    {
        if (col < columnCount)
        {
            button.transform.SetParent(columns[col].transform, false);
            button.transform.SetSiblingIndex(row);
        }
    }
}
