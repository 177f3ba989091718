/*
 * Feeds a gtScrollRect from a single pooled cell prefab. The scroll rect asks for the count, item
 * size and pool key, then calls ConfigureItem for each visible index, which sets up an option cell
 * from the current list. SetUp must run before any item is configured, because cell setup reads
 * the data source, the engine and the callbacks it stores. SetItems swaps in a new list and
 * rebuilds the container, while UpdateItems only refreshes the objects already shown.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SelfieCustListItemCreator : MonoBehaviour, gtScrollRectItemCreator
{
    [SerializeField]
    private gtScrollRect scrollRect;

    [SerializeField]
    protected GameObject cellPrefab;

    private List<ISelfieCustData> data;

    private SelfieCustOptionCell.CellDelegate onCellSelected;
    private SelfieCustOptionCell.CellDelegate onBuySelected;
    private SelfieCustDataSource selfieDataSource;
    private SelfieEngine selfieEngine;

    private const string CellKey = "cell";

    private void Awake()
    {
        // Every item uses the single "cell" pool, which matches the key returned by
        // GetItemIdentifier.
        scrollRect.SetItemPools(new Dictionary<string, GameObject> { { CellKey, cellPrefab } });
    }

    public void SetUp(SelfieCustDataSource selfieDataSource, SelfieEngine selfieEngine, 
                        SelfieCustOptionCell.CellDelegate onCellSelected, SelfieCustOptionCell.CellDelegate onBuySelected)
    {
        this.selfieDataSource = selfieDataSource;
        this.selfieEngine = selfieEngine;
        this.onCellSelected = onCellSelected;
        this.onBuySelected = onBuySelected;

    }

    public void SetItems(List<ISelfieCustData> data)
    {
        this.data = data;

        scrollRect.RefreshContainer(null, null, false);
    }

    public void UpdateItems()
    {
        scrollRect.RefreshObjects(false);
    }

    public virtual int GetCount()
    {
        return data == null ? 0 : data.Count;
    }

    public Vector2 GetItemSize(int index)
    {
        // Every index gets the prefab's rect size, so all rows are the same height.
        return cellPrefab.GetComponent<RectTransform>().rect.size;
    }

    public string GetItemIdentifier(int index)
    {
        return CellKey;
    }

    public void ConfigureItem(GameObject item, int index, bool isScrollSlowingDown)
    {
        if (index >= data.Count)
        {
            gtLogger.LogError("Trying to show an item that is out of bounds!");
            return;
        }

        SetUpCell(item, index);
    }

    protected virtual void SetUpCell(GameObject item, int index)
    {
        SetUpOptionCell(item.GetComponent<SelfieCustOptionCell>(), index);
    }

    protected void SetUpOptionCell(SelfieCustOptionCell cell, int index)
    {
        //Only show cell if it has data.
        cell.gameObject.SetActive(index < data.Count);
        if (index >= data.Count)
        {
            return;
        }

        // The reference check skips a full SetUp when a pooled cell already holds this option; its
        // selected and purchased state is still refreshed below.
        if (cell.CustOption != data[index])
        {
            cell.SetUp(data[index], onCellSelected, onBuySelected);
        }

        // An option with no positive hard or soft cost counts as purchased, so selecting it never
        // shows a buy button.
        var isPurchased = selfieDataSource.IsOptionPurchased(cell.CustOption) || (cell.CustOption.HardCost <= 0 && cell.CustOption.SoftCost <= 0);

        cell.SetSelected(selfieEngine.HasOption(cell.CustOption), isPurchased);
    }
}
