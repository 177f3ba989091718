/*
 * Packs several option cells into each scroll item, taking the number of cells per item from the
 * prefab's CellsSet and falling back to 1.
 */
using UnityEngine;

public class SelfieCustListItemSetCreator : SelfieCustListItemCreator
{
    public override int GetCount()
    {
        // Rounds up so a partial last row still gets an item: 7 options at 3 per item give 3
        // items.
        return Mathf.CeilToInt((float)base.GetCount() / (float)GetNumCellsPerItem());
    }

    protected override void SetUpCell(GameObject item, int index)
    {
        // Converts the item index to its first option index; item 2 with 3 cells covers options 6
        // to 8, and cells past the end are hidden.
        index *= GetNumCellsPerItem();

        var cells = item.GetComponent<CellsSet>();
        for (int i = 0; i < cells.Items.Length; i++)
        {
            SetUpOptionCell(cells.Items[i].GetComponent<SelfieCustOptionCell>(), index);
            ++index;
        }
    }

    private int GetNumCellsPerItem()
    {
        int numCellsPerItem = 1;

        var cellsSet = cellPrefab.GetComponent<CellsSet>();
        if (cellsSet != null && cellsSet.Items != null && cellsSet.Items.Length > 0)
        {
            numCellsPerItem = cellsSet.Items.Length;
        }

        return numCellsPerItem;
    }
}
