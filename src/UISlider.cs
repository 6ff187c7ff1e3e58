/*
 * Gives a slider a focus mode: once it is selected, a Return or Confirm press hands selection back
 * to its paired _button. Drags and moves play the slider sound.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace SelveRa.EvbeLia
{

public class UISlider : MonoBehaviour, ISelectHandler, IDeselectHandler, IBeginDragHandler, IEndDragHandler, IMoveHandler
{

	#region Variables

	[SerializeField] Selectable _button;
	Slider _slider;
	bool _selected;
	/// <summary>
	/// Set on selection and cleared at the end of that frame, so the press that selected the slider
	/// does not also release it in Update.
	/// </summary>
	bool _justSelected;
	bool _isDragging;
	UIInputController _inputController;

	#endregion


	#region Unity Events

	void Awake()
	{
		_inputController = UIManager.Instance.InputController;
		_slider = GetComponent<Slider>();
	}

	void Update()
	{
		if (_inputController.ReturnInput == InputStatus.InputButtonStatus.Down || _inputController.ConfirmInput == InputStatus.InputButtonStatus.Down)
		{
			if (_selected == true && _justSelected == false)
			{
				_selected = false;
				_button.Select();
				EventSystem.current.SetSelectedGameObject(_button.gameObject);
			}
		}
	}

	public void OnSelect(BaseEventData eventData)
	{
		_selected = true;
		_justSelected = true;
		StartCoroutine(EndJustSelected());
	}

	public void OnDeselect(BaseEventData eventData)
	{
		_selected = false;
	}
		
	public void OnBeginDrag (PointerEventData eventData)
	{
		_isDragging = true;
		UIEvents.UISoundEvent.Trigger(UISoundManager.UISoundTypes.Slider);
	}

	public void OnEndDrag (PointerEventData eventData)
	{
		_isDragging = false;
		UIEvents.UISoundEvent.Trigger(UISoundManager.UISoundTypes.Slider);
		// Ending a drag returns focus to _button, the same as the Return and Confirm path in
		// Update.
		EventSystem.current.SetSelectedGameObject(_button.gameObject);
	}

	public void OnMove (AxisEventData eventData)
	{
		// While dragging, sounds come only from begin and end drag, not from each move.
		if (_isDragging == true) return;
		UIEvents.UISoundEvent.Trigger(UISoundManager.UISoundTypes.Slider);
	}

	IEnumerator EndJustSelected()
	{
		yield return new WaitForEndOfFrame();
		_justSelected = false;
	}

	#endregion

}

}
