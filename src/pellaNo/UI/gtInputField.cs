/*
 * Input field that raises its own submit event with the current text. The event fires after the
 * base submit handler runs. It also fires when the field is deselected with null event data,
 * unless the edit was cancelled.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace pellaNo.UI
{
	public class gtInputField : InputField
	{
		[SerializeField]
		private SubmitEvent submitEvent = new SubmitEvent();
		
		public SubmitEvent OnSubmitEvent
		{
			get { return submitEvent; }
			set { submitEvent = value; }
		}
		
		
		public override void OnDeselect(BaseEventData eventData)
		{
			if (!wasCanceled && eventData == null)
				InvokeOnSubmitEvent();
			
			base.OnDeselect(eventData);
		}

		public override void OnSubmit (BaseEventData eventData)
		{
			base.OnSubmit (eventData);
			// Listeners run only after the base submit handling has finished.
			InvokeOnSubmitEvent ();
		}
		
		private void InvokeOnSubmitEvent()
		{
			if (OnSubmitEvent != null)
			{
				OnSubmitEvent.Invoke(m_Text);
			}
		}
	}
}
