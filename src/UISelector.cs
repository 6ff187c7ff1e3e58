/*
 * Moves a selection highlight to whichever button an UpdateUISelector event names, fading its
 * sprites to full alpha on click and to 0.3 otherwise. _isHorizontal and _isBothDirections pick
 * the axes it follows. SetSelectorInstantly does the same jump without tweening.
 */
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DG.DeExtensions;


namespace SelveRa.EvbeLia
{
public class UISelector : MonoBehaviour, MMEventListener<UIEvents.UpdateUISelector>
{

	#region Variables

	[SerializeField] Image _selectSprite;
	[SerializeField] Image _horizontalSprite;
	[SerializeField] bool _isHorizontal;
	[SerializeField] bool _isBothDirections;
	[SerializeField] UIIdMenuTexts.MenuPageID _menuID;

	#endregion


	#region Unity Events

	void OnEnable()
	{
		this.MMEventStartListening<UIEvents.UpdateUISelector>();
	}

	void OnDisable()
	{
		this.MMEventStopListening<UIEvents.UpdateUISelector>();
	}

	public void OnMMEvent(UIEvents.UpdateUISelector eventType)
	{
		// A _menuID left at the enum default accepts events from every menu page; any other value
		// accepts only its own page.
		if (_menuID == default(UIIdMenuTexts.MenuPageID) || _menuID == eventType.MenuPage)
		{
			if (_isHorizontal == false || _isBothDirections == true)
			{
				// SetUpdate(true) runs the tween on unscaled time, so it still moves while the
				// time scale is zero.
				transform.DOMoveY(eventType.Transform.position.y, 0.2f).SetUpdate(true);

			}
			if (_isHorizontal == true || _isBothDirections == true)
			{
				transform.DOMoveX(eventType.Transform.position.x, 0.2f).SetUpdate(true);
				
			}

			if (_selectSprite != null)
			{
				if (eventType.IsClicked == true)
				{
					_selectSprite.DOFade(1f, 0.2f).SetUpdate(true);
				}
				else
				{
					_selectSprite.DOFade(0.3f, 0.2f).SetUpdate(true);
				}
			}
			if (_horizontalSprite != null)
			{
				if (eventType.IsClicked == true)
				{
					_horizontalSprite.DOFade(1f, 0.2f).SetUpdate(true);
				}
				else
				{
					_horizontalSprite.DOFade(0.3f, 0.2f).SetUpdate(true);
				}
			}
		}
	}

	#endregion
	public void SetSelectorInstantly(Transform button)
	{
		// _isBothDirections wins over _isHorizontal. With neither set, only Y follows; Z always
		// stays.
		if (_isBothDirections == true)
		{
			transform.position = new Vector3(button.position.x, button.position.y, transform.position.z);
			return;
		}
		if (_isHorizontal == true)
		{
			transform.position = new Vector3(button.position.x, transform.position.y, transform.position.z);
			return;
		}
		transform.position = new Vector3(transform.position.x, button.position.y, transform.position.z);
	}
}

}
