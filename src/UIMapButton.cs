/*
 * Map level button: selecting it sends its level index to the map and plays the select-level
 * sound, while hovering only updates the map.
 */
using UnityEngine;
using UnityEngine.EventSystems;


namespace SelveRa.EvbeLia
{

	public class UIMapButton : UIButtonMenu
	{
		[SerializeField] private int _levelIndex = 0;

		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);
			UIEvents.UpdateUIMap.Trigger(_levelIndex);
			UIEvents.UISoundEvent.Trigger(UISoundManager.UISoundTypes.SelectLevel);
		}

		public override void OnPointerEnter(PointerEventData eventData)
		{
			base.OnPointerEnter(eventData);
			UIEvents.UpdateUIMap.Trigger(_levelIndex);
		}
	}

}
