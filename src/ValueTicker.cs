using System;
using pellaNo.Manager;
using pellaNo.UI;
using UnityEngine;

public class ValueTicker : MonoBehaviour
{
	[SerializeField]
	private gtUIText text;

    [SerializeField]
    private gtImage filledImage;

    [SerializeField]
	private Animator tickerAnim;

	[SerializeField]
	private string tickTrigger;

	[SerializeField]
	private string tickerAnimName = string.Empty;

    [SerializeField]
    private bool useShortText;


    private enum Direction
    {
        Up,
        Down
    }

    private double end;
    private double current;
    /// <summary>
    /// These extreme values mean "not set". The "/max" suffix and the fill image are only used once
    /// Max (and for the fill, Min) has been assigned.
    /// </summary>
    private double min = double.MaxValue;
    private double max = double.MinValue;

    private Direction direction;

	private SceneManager sceneMan;

    /// <summary> Initialize the range of the ticker. </summary>
    /// <param name="start"> The firstnumber that the ticker will show. </param>
    /// <param name="end"> The number to hit and stop ticking at. </param>
    public void Initialize(double start, double end)
	{
		this.end = end;
		current = start;

        // A start equal to the end counts as Up.
        direction = start <= end ? Direction.Up : Direction.Down;

        // Initialize only sets the values and shows the start. Ticking happens only while the
        // component is enabled, for example after End is set.
        UpdateVisuals((long)start);
	}

	public void TriggerAnimation()
	{
		// The trigger is skipped while layer 0 is already in the tick state, so repeated calls
		// don't restart it.
		if (!tickerAnim.GetCurrentAnimatorStateInfo(0).IsName(tickerAnimName))
		{
			tickerAnim.SetTrigger(tickTrigger);
		}	
	}

    /// <summary>
    ///     The value the ticker counts towards. Setting it updates the ticking 
    ///     direction and enables ticking only while it differs from the current value.
    /// </summary>
    public double End
	{
		get 
        { 
            return end; 
        }
		
		set
		{
			this.end = value;
            direction = current <= end ? Direction.Up : Direction.Down;
            // Ticking is enabled only while there is a distance left to cover.
            enabled = current != end;
        }
    }

    public double Current
    {
        get
        {
            return current;
        }
    }

	public double Min
    {
		get 
        { 
            return min; 
        }
		set 
        { 
            min = value; 
        }
	}

	public double Max
    {
		get 
        { 
            return max; 
        }
		set 
        { 
            max = value; 
        }
	}

    private void Start()
    {
        sceneMan = GameManager.Instance.GetGtComponent<SceneManager>();
    }

    private void Update()
    {
        //don't animate while not transitioning into screen
        if (sceneMan != null && sceneMan.TransitionStage != gtSceneManager.TransitionType.InScene)
            return;

        // Whole values are compared, because only those are displayed.
        long oldCurrent = (long)current;

        //increment the current towards the end
        if (direction == Direction.Up && current >= end || direction == Direction.Down && current <= end)
        {
            current = end;
        }
        else
        {
            //can't use Time.fixedTime because it lags too much
            
            double delta = (end - current) * Time.deltaTime;

            //delta can't be less than +/- 1
            current += Math.Sign(delta) * Math.Max(1.0, Math.Abs(delta));

            //clamp current to end
            current = direction == Direction.Up ? Math.Min(end, current) : Math.Max(end, current);
        }

        //get truncated copy as long for string conversation and casting
        long curCopy = (long)current;

        //when going the opposite way, apply the reset immediately so there isn't a 1-frame delay
        if (oldCurrent == curCopy || direction == Direction.Down)
        {
            // The trigger is reset on frames with no visible change and on every frame while
            // counting down.
            tickerAnim.ResetTrigger(tickTrigger);
        }
        else
        {
            tickerAnim.SetTrigger(tickTrigger);
        }

        UpdateVisuals(curCopy);

        // The count turns itself off one frame after reaching end, when the displayed value stops
        // changing.
        enabled = oldCurrent != curCopy || current != end;
    }

    /// <summary>
    /// Sets the visual representation of all components related to the ticker.
    /// </summary>
    /// <param name="value">The value to display and use for visual updates.</param>
    private void UpdateVisuals(long value)
    {
        //update text
        if (text != null)
        {
            string strValue = useShortText ? gtHelpers.FormatNumber(value) : gtHelpers.CommatizeNumber(value);
            // The max part uses plain double formatting, so max 2000 shows as "/2000" whatever
            // style the value uses.
            text.text = max == double.MinValue ? strValue : string.Format("{0}/{1}", strValue, max);
        }

        //update filled image
        if(filledImage != null && min != double.MaxValue && max != double.MinValue)
        {
            // InverseLerp clamps the result to 0..1. For example, min 0, max 200 and value 50 give
            // a fill of 0.25. If min equals max, the fill is 0.
            filledImage.fillAmount = Mathf.InverseLerp((float)min, (float)max, (float)value);
        }
    }
}
