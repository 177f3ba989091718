using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Scroll control for scrollable elements.
/// </summary>
public class gtScrollRect : ScrollRect
{
  /// <summary>
  /// Compared against the per-second change in squared speed, so it is in squared units per second
  /// rather than plain speed.
  /// </summary>
  private const float DECELERATION_THRESHOLD = 29000000.0f;
  private const float FALL_OFF_SPEED_THRESHOLD = 50000000.0f;
  private const int TAP_TEST_NUM_FRAMES = 2;

  private struct ItemInstance
  {
    public int index;
    public GameObject instance;
    public bool hasNotifiedSlowdown;
  }

  public enum GridFillType
  {
    FIXED_LENGTH,
    BEST_FIT
  }

  public enum Axis
  {
    X,
    Y
  }

  // The rects corresponding to each item.
  private List<Rect> itemsRects = new List<Rect>();

  // The instances to remove when updating the visible items.
  private List<ItemInstance> instancesToRemove = new List<ItemInstance>();

  // The indices of the new items to add when updating the visible items.
  private HashSet<int> indicesToAdd = new HashSet<int>();

  // The dictionary of pools. One for each item type.
  private Dictionary<string, gtObjectPooler> itemPoolers = new Dictionary<string, gtObjectPooler>();

  // The list of active item instances.
  private List<ItemInstance> itemInstances = new List<ItemInstance>();

  // The velocity in the previous frame.
  private Vector2 prevVelocity = Vector2.zero;

  // The scroll size in the previous frame.
  private Vector2 prevScrollSize = Vector2.zero;

  // The rect transform cached for best fit calculations.
  private RectTransform scrollRectT;

  // The ScrollRect's item creator.
  private gtScrollRectItemCreator scrollRectItemCreator;

  // The rects added before the items in the last refresh.
  private RectTransform[] prevRectsToAddTop;

  // The rects added after the items in the last refresh.
  private RectTransform[] prevRectsToAddBottom;

  // The object holding the item creator.
  public GameObject ItemCreator;

  // Whether ot not we are waiting for a drag to start.
  private bool waitingForDrag = false;

  // The duration of scroll falloff.
  public float maxFallOffDuration = 3.0f;

  // The minimum deceleration rate allowed as the scroll falls off.
  public float minDecelerationRate = 0.2f;

  // Multiplier that determines when the scrollRect is considered to be slowing down.
  public float isSlowingDownMiltiplier = 1.0f;

  // The tap test coroutine.
  private Coroutine tapTestCoroutine = null;

  // The time spent falling off.
  private float fallOffTimeElapsed = 0.0f;

  // The maximum items along the fill axis.
  [SerializeField] int gridSize = 1;
  public int GridSize
  {
    get
    {
      return gridSize;
    }
    set
    {
      int oldValue = gridSize;
      gridSize = value;
      if (oldValue != gridSize)
      {
        RefreshContainer(prevRectsToAddTop, prevRectsToAddBottom);
      }
    }
  }

  // The method of grid filling.
  [SerializeField] GridFillType gridFillType = GridFillType.FIXED_LENGTH;
  public GridFillType GridFill
  {
    get
    {
      return gridFillType;
    }
    set
    {
      GridFillType oldValue = gridFillType;
      gridFillType = value;
      if (oldValue != gridFillType)
      {
        RefreshContainer(prevRectsToAddTop, prevRectsToAddBottom);
      }
    }
  }

  // The axis used to determine the variable size of the items.
  [SerializeField] Axis variableAxis = Axis.Y;
  public Axis VariableAxis
  {
    get
    {
      return variableAxis;
    }
    set
    {
      Axis oldValue = variableAxis;
      variableAxis = value;
      if (oldValue != variableAxis)
      {
        RefreshContainer(prevRectsToAddTop, prevRectsToAddBottom);
      }
    }
  }

  // Whether or not the scroll view's scrolling is something lick slowing inertia.
  public bool IsSlowingDown { get; private set; }
  protected override void Awake()
  {
    base.Awake();

    if (Application.isPlaying)
    {
      scrollRectItemCreator = ItemCreator.GetComponent<gtScrollRectItemCreator>();

      if (scrollRectItemCreator == null)
      {
        gtLogger.LogError("gui", "gtScrollRect Container does not implement the gtScrollRectContainer interface.");
        return;
      }

      onValueChanged.AddListener(Scrolled);

      scrollRectT = gameObject.GetComponent<RectTransform>();
      prevScrollSize = scrollRectT.rect.size;

      if (scrollRectT == null)
      {
        gtLogger.LogError("gui", "No RectTransform attached to the gtScrollRect GameObject");
      }

      content.anchoredPosition = new Vector2(0.0f, 0.0f);
    }

    if (minDecelerationRate >= decelerationRate)
    {
      minDecelerationRate = decelerationRate;
    }

    IsSlowingDown = true;
  }

  protected override void LateUpdate()
  {
    prevVelocity = velocity;

    float localDecelerationRate = decelerationRate;
    if (maxFallOffDuration > 0.0f)
    {
      // Falloff length grows with squared speed and reaches maxFallOffDuration at
      // FALL_OFF_SPEED_THRESHOLD, so slow flicks get a short falloff and a rest velocity gives
      // none.
      float fallOffDuration = Mathf.Lerp(0.0f, maxFallOffDuration, Mathf.InverseLerp(0.0f, FALL_OFF_SPEED_THRESHOLD, velocity.sqrMagnitude));
      if (fallOffDuration > 0.0f)
      {
        // The rate moves from the configured rate toward minDecelerationRate as falloff time
        // passes. For example, halfway through a 2 second falloff with rates 0.135 and 0.2, it is
        // about 0.17.
        base.decelerationRate = Mathf.Lerp(localDecelerationRate, minDecelerationRate, Mathf.Clamp01(fallOffTimeElapsed / fallOffDuration));
        // Elapsed time stops growing once the falloff ends, and only OnBeginDrag resets it.
        if (fallOffTimeElapsed <= fallOffDuration)
        {
          fallOffTimeElapsed += Time.unscaledDeltaTime;
        }
      }
    }

    // The base update must run with the temporary rate so this frame's velocity is damped by it.
    base.LateUpdate();

    // Positive when speeding up. Only a gentle negative change below the threshold counts as
    // slowing, so a sharp stop does not trigger it.
    float deceleration = (velocity.sqrMagnitude - prevVelocity.sqrMagnitude) / Time.unscaledDeltaTime;
    if (deceleration < 0.0f && Mathf.Abs(deceleration) < DECELERATION_THRESHOLD * isSlowingDownMiltiplier)
    {
      for (int i = 0; i < itemInstances.Count; ++i)
      {
        ItemInstance instance = itemInstances[i];
        IsSlowingDown = true;
        // Each item is told about the slowdown once, so ConfigureItem is not repeated every frame
        // while inertia continues.
        if (!itemInstances[i].hasNotifiedSlowdown)
        {
          scrollRectItemCreator.ConfigureItem(instance.instance, instance.index, IsSlowingDown);
          instance.hasNotifiedSlowdown = true;
          // ItemInstance is a struct, so the changed copy must be written back into the list.
          itemInstances[i] = instance;
        }
      }
    }

    // Restores the configured rate, so the serialized value never keeps the temporary falloff
    // rate.
    base.decelerationRate = localDecelerationRate;

    if (gridFillType == GridFillType.BEST_FIT && scrollRectT != null)
    {
      // In best fit, row breaks depend on the view's own size, so a resize has to lay the items
      // out again.
      if (scrollRectT.rect.size != prevScrollSize)
      {
        prevScrollSize = scrollRectT.rect.size;
        RefreshContainer(prevRectsToAddTop, prevRectsToAddBottom);
      }
    }
  }

  public override void OnInitializePotentialDrag(PointerEventData eventData)
  {
    // Only the left button can start a drag or the tap test.
    if (eventData.button != PointerEventData.InputButton.Left)
    {
      return;
    }

    waitingForDrag = true;
    if (tapTestCoroutine != null)
    {
      StopCoroutine(tapTestCoroutine);
    }
    // A new press restarts the tap test, so only one test is running at a time.
    tapTestCoroutine = StartCoroutine(TapTest());
  }

  public override void OnBeginDrag(PointerEventData eventData)
  {
    if (eventData.button != PointerEventData.InputButton.Left)
    {
      return;
    }

    if (!IsActive())
    {
      return;
    }

    waitingForDrag = false;
    // A new drag starts a new falloff and ends the slowing state until scrolling decelerates
    // again.
    fallOffTimeElapsed = 0.0f;
    IsSlowingDown = false;

    base.OnBeginDrag(eventData);
  }

  /// <summary>
  /// Any pool already registered under the same key is replaced.
  /// </summary>
  public void SetItemPools(Dictionary<string, GameObject> prefabMap)
  {
    foreach (KeyValuePair<string, GameObject> pair in prefabMap)
    {
      // Create a pool for this object using the initial size of 5.
      itemPoolers[pair.Key] = new gtObjectPooler(5, pair.Value, true, true, false);
    }
  }

  /// <summary>
  /// Rebuilds every item rect from the creator's sizes, sizes the content to fit them, then shows
  /// the ones in view. The optional top rects push the items down, or right when the variable axis
  /// is X, by their summed size.
  /// </summary>
  public void RefreshContainer(RectTransform[] rectsToAddTop = null, RectTransform[] rectsToAddBottom = null, bool activateScrollSlowing = false)
  {
    // Items are hidden first, so an early return leaves the view empty rather than holding stale
    // items.
    DisableAllItems();

    if (scrollRectItemCreator == null || content == null)
    {
      // We don't have elements to fill the container with.
      return;
    }

    // Get the count of items.
    int itemCount = scrollRectItemCreator.GetCount();

    itemsRects.Clear();

    if (itemCount <= 0)
    {
      // We need at least 1 item in the container.
      return;
    }

    // Cache variables for later.
    prevRectsToAddTop = rectsToAddTop;
    prevRectsToAddBottom = rectsToAddBottom;

    // A grid size below 1 would make every item start a new row. Setting it through the property
    // can trigger a nested refresh when the value changes.
    GridSize = Mathf.Clamp(GridSize, 1, int.MaxValue);

    // Calculate initial position.
    Vector2 currPosition = Vector2.zero;

    if (rectsToAddTop != null)
    {
      foreach (RectTransform rect in rectsToAddTop)
      {
        if (VariableAxis == Axis.Y)
        {
          currPosition.y += rect.rect.height;
        }
        else
        {
          currPosition.x += rect.rect.width;
        }
      }
    }

    Vector2 containerSize = Vector3.zero;
    int itemsOnCrossAxisCount = 0;

    // Keep track of our largest items so we can calculate bestFit.
    float maxPrimaryItemDim = 0.0f;

    for (int i = 0; i < itemCount; ++i)
    {
      // Get computed rect for this item.
      Rect itemRect = new Rect(currPosition, scrollRectItemCreator.GetItemSize(i));

      itemsRects.Add(itemRect);

      containerSize.x = Mathf.Max(containerSize.x, itemRect.xMax);
      containerSize.y = Mathf.Max(containerSize.y, itemRect.yMax);

      Vector2 nextItemSize = Vector2.zero;
      if (GridFill == GridFillType.BEST_FIT)
      {
        // The last item has no following item, so it is checked with a zero next size.
        bool isLastItem = i >= (itemCount - 1);
        if (!isLastItem)
        {
          nextItemSize = scrollRectItemCreator.GetItemSize(i + 1);
        }
      }

      if (VariableAxis == Axis.Y)
      {
        maxPrimaryItemDim = Mathf.Max(maxPrimaryItemDim, itemRect.height);

        bool isBestFit = GridFill == GridFillType.BEST_FIT;
        // The row continues only if both this item and the next one fit inside the view width. For
        // example, in a 300 wide view with 100 wide items placed at x 0 and 100, the third item at
        // x 200 closes the row.
        bool bestFitSpaceAvailable = isBestFit && (currPosition.x + itemRect.width + nextItemSize.x <= scrollRectT.rect.width);

        // With grid size 3, the count runs 0 and 1 before the third item wraps, giving three items
        // per row.
        bool fixedLengthSpaceAvailable = GridFill == GridFillType.FIXED_LENGTH && itemsOnCrossAxisCount < GridSize - 1;

        if (fixedLengthSpaceAvailable || bestFitSpaceAvailable)
        {
          // Set the position of the next item to the right.
          currPosition.x += itemRect.width;

          // We have a new item along our cross-axis.
          itemsOnCrossAxisCount++;
        }
        else
        {
          // We need a new row. Set the position to the far left and go to the next row.
          currPosition.x = 0.0f;
          // The row advances by its tallest item, so mixed heights do not overlap.
          currPosition.y += maxPrimaryItemDim;
          itemsOnCrossAxisCount = 0;
          maxPrimaryItemDim = 0.0f;
        }
      }
      else // Variable axis == Axis.X
      {
        maxPrimaryItemDim = Mathf.Max(maxPrimaryItemDim, itemRect.width);
        
        bool isBestFit = GridFill == GridFillType.BEST_FIT;
        bool bestFitSpaceAvailable = isBestFit && (currPosition.y + itemRect.height + nextItemSize.y <= scrollRectT.rect.height);

        bool fixedLengthSpaceAvailable = GridFill == GridFillType.FIXED_LENGTH && itemsOnCrossAxisCount < GridSize - 1;

        if (fixedLengthSpaceAvailable || bestFitSpaceAvailable)
        {
          // Set the position of the next item below.
          currPosition.y += itemRect.height;

          // We have a new item along our cross-axis.
          itemsOnCrossAxisCount++;
        }
        else
        {
          // We need a new column. Set the position to the top and go to the next column.
          currPosition.x += maxPrimaryItemDim;
          currPosition.y = 0.0f;
          itemsOnCrossAxisCount = 0;
          maxPrimaryItemDim = 0.0f;
        }
      }
    }

    // The summed size of the bottom rects is added to containerSize, so they get scroll space after
    // the items.
    if (rectsToAddBottom != null)
    {
      foreach (RectTransform rect in rectsToAddBottom)
      {
        if (VariableAxis == Axis.Y)
        {
          containerSize.y += rect.rect.height;
        }
        else
        {
          containerSize.x += rect.rect.width;
        }
      }
    }
    
    try
    {
      // The item extents and the bottom rects set the content size, because containerSize tracks
      // the largest xMax and yMax of the items plus the bottom rects.
      content.sizeDelta = containerSize;
    }
    catch (Exception ex)
    {
      gtCrittercism.LogHandledException(ex);
    }

    // Go through the created display items and remove any not included in the viewport.
    UpdateItems(activateScrollSlowing);
  }

  public void Scrolled(Vector2 scrollPos)
  {
    UpdateItems();
  }

  public void RefreshObjects(bool activateScrollSlowing = false)
  {
    DisableAllItems();
    UpdateItems(activateScrollSlowing);
  }

  public List<GameObject> GetVisibleObjects()
  {
    List<GameObject> output = new List<GameObject>();
    foreach (ItemInstance itemInstance in itemInstances)
    {
      output.Add(itemInstance.instance);
    }
    return output;
  }

  private void UpdateItems(bool activateScrollSlowing = false)
  {
    indicesToAdd.Clear();

    // Content y is measured downward in item space, while x scrolls the opposite way, hence the
    // different signs.
    Rect viewportRect = new Rect(new Vector2(-content.anchoredPosition.x, content.anchoredPosition.y), scrollRectT.rect.size);

    // Keep track of our new items to add
    for (int i = 0; i < itemsRects.Count; ++i)
    {
      if (itemsRects[i].Overlaps(viewportRect))
      {
        indicesToAdd.Add(i);
      }
    }

    // Clear the instances to remove list.
    instancesToRemove.Clear();
    // Instances that are still visible are taken out of indicesToAdd, so the same index is never
    // drawn twice.
    for (int i = 0; i < itemInstances.Count; ++i)
    {
      ItemInstance itemInstance = itemInstances[i];
      // If we don't need the item anymore, disable it.
      if (!indicesToAdd.Contains(itemInstance.index))
      {
        itemInstance.instance.SetActive(false);
        // Add it to the list to remove after we've iterated.
        instancesToRemove.Add(itemInstance);
      }
      // We already have objects in the viewport. Remove them from the indices list.
      indicesToAdd.Remove(itemInstance.index);
    }

    // Removal runs after the loop so the list is not changed while it is being iterated.
    itemInstances.RemoveAll(delegate(ItemInstance instance) { return instancesToRemove.Contains(instance); });

    // If we're not coming off user drag, then we've come to a natural slowdown.
    IsSlowingDown = activateScrollSlowing;
    if(!IsSlowingDown)
    {
      float deceleration = (velocity.sqrMagnitude - prevVelocity.sqrMagnitude) / Time.unscaledDeltaTime;
      // The list counts as slowing when it has come to rest or is decelerating gently. New items
      // are then configured with the slowing flag.
      if (velocity.magnitude == 0.0f || (deceleration < 0.0f && Mathf.Abs(deceleration) < DECELERATION_THRESHOLD * isSlowingDownMiltiplier))
      {
        IsSlowingDown = true;
      }
    }

    // Create new objects that need to be added into the viewport.
    foreach (int viewportIndex in indicesToAdd)
    {
      int itemDataIndex = viewportIndex;

      // Get a pooled instance of this item
      string identifier = scrollRectItemCreator.GetItemIdentifier(itemDataIndex);
      GameObject pooledInstance = GetPooledItem(identifier);
      if (pooledInstance != null)
      {
        // Configure the item for renderering.
        scrollRectItemCreator.ConfigureItem(pooledInstance, viewportIndex, IsSlowingDown);

        // Set the position for fast-scrolling.
        RectTransform itemRectTransform = pooledInstance.GetComponent<RectTransform>();
        if (itemRectTransform != null)
        {
          // A top-left pivot and anchor make anchoredPosition match the rect's x, with y negated
          // because UI y points up.
          itemRectTransform.pivot = new Vector2(0.0f, 1.0f);
          itemRectTransform.anchorMin = new Vector2(0.0f, 1.0f);
          itemRectTransform.anchorMax = new Vector2(0.0f, 1.0f);
          itemRectTransform.anchoredPosition = new Vector2(itemsRects[itemDataIndex].x, -itemsRects[itemDataIndex].y);
        }

        ItemInstance newInstance = new ItemInstance();
        newInstance.index = itemDataIndex;
        newInstance.instance = pooledInstance;
        // Items created while already slowing are marked as notified, so LateUpdate does not
        // configure them again.
        newInstance.hasNotifiedSlowdown = IsSlowingDown;
        itemInstances.Add(newInstance);
      }
    }
  }

  private GameObject GetPooledItem(string identifier)
  {
    if (!itemPoolers.ContainsKey(identifier))
    {
      gtLogger.LogError("gtScrollRect", "gtScrollRect is not managing item prefab with identifier: " + identifier);
      return null;
    }

    // The pooled object is reparented, rescaled and shown on every fetch, because a pool may hand
    // back an object last used elsewhere.
    GameObject pooledObject = itemPoolers[identifier].GetPooledObject();

    // Make sure the object's transform is correctly configured.
    pooledObject.transform.SetParent(content);
    pooledObject.transform.localScale = Vector3.one;
    pooledObject.SetActive(true);

    return pooledObject;
  }

  private void DisableAllItems()
  {
    // Disable all items.
    if (content == null)
    {
      gtLogger.LogError("gtScrollRect", "content is null in DisableAllItems.");
      return;
    }
    // Every child of content is hidden, including ones not tracked in itemInstances.
    foreach (Transform child in content.transform)
    {
      child.gameObject.SetActive(false);
    }

    // Reset the list of item instances.
    if (itemInstances != null)
    {
      itemInstances.Clear();
    }
  }

  /// <summary>
  /// Waits up to two frames for a drag to begin. If none does, the press was a tap and the leftover
  /// scroll velocity is cleared, which stops inertia on touch.
  /// </summary>
  private IEnumerator TapTest()
  {
    for (int i = 0; i < TAP_TEST_NUM_FRAMES; ++i)
    {
      yield return null;
      if (!waitingForDrag)
      {
        break;
      }
    }

    if (waitingForDrag)
    {
      velocity = Vector2.zero;
    }
    tapTestCoroutine = null;
  }
}
