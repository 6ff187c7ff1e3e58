using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SelveRa.EvbeLia
{
	/// <summary>
	/// A menu button: when it is selected it moves the menu's UISelector to itself (the
	/// UpdateUISelector event, which LogsMenu also follows to change the level page).
	/// </summary>
	public class UIButtonMenu : Button
	{
		/// <summary>
		/// The Button of this object (this one); subclasses use it for navigation, layout and
		/// clicks.
		/// </summary>
		protected Button _button;

		private TextUIElementV2 _label;

		protected override void Awake()
		{
			base.Awake();
			_button = GetComponent<Button>();
			_label = GetComponentInChildren<TextUIElementV2>();
		}

		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);
			UIEvents.UpdateUISelector.Trigger(transform, false, _label);
		}

		/// <summary>
		/// Selects this button even if it is already the selected one, so the select handlers run
		/// again (Select alone does nothing then).
		/// </summary>
		public void ForceSelect()
		{
			EventSystem eventSystem = EventSystem.current;
			// Called from a select handler (LogsMenu following this button's own selection): the
			// event system takes no other selection until the current one is done.
			if (eventSystem == null || eventSystem.alreadySelecting)
			{
				return;
			}

			if (eventSystem.currentSelectedGameObject == gameObject)
			{
				eventSystem.SetSelectedGameObject(null);
			}
			Select();
		}
	}
}
