/*
 * Page button for a paged log menu, configured from code: it receives its label, page number,
 * anchor rectangle, navigation neighbours and click handler through setters. Most setters fetch
 * the Button component when _button is still null, so they can run on a freshly created button.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace SelveRa.EvbeLia
{
	public class UIPageLogButton : UIButtonMenu
	{

		[SerializeField] private TextMeshProUGUI _buttonText;


		#region Variables

		private int _pageNumber;

		#endregion

		#region Public methods

		public void SetButtonText(string text)
		{
			_buttonText.text = text;
		}

		public void SetPageNumber(int pageNumber)
		{
			_pageNumber = pageNumber;
		}

		/// <summary>
		/// Zero offsets make the rect fill exactly the anchor box, and scale is reset to one.
		/// </summary>
		public void SetButtonPosition(Vector2 minAnchor, Vector2 maxAnchor)
		{
			if (_button == null) { _button = GetComponent<Button>(); }
			RectTransform t = (RectTransform) _button.transform;
			t.anchorMin = minAnchor;
			t.anchorMax = maxAnchor;
			t.offsetMin = Vector2.zero;
			t.offsetMax = Vector2.zero;
			t.localScale = Vector3.one;
		}

		public void SetNavigationUp(Selectable selectable)
		{
			if (_button == null) { _button = GetComponent<Button>(); }
			// Navigation is a struct, so it is copied, changed and assigned back. Changing the
			// copy alone would not reach the button.
			Navigation n = _button.navigation;
			n.selectOnUp = selectable;
			_button.navigation = n;
		}

		public void SetNavigationDown(Selectable selectable)
		{
			if (_button == null) { _button = GetComponent<Button>(); }
			Navigation n = _button.navigation;
			n.selectOnDown = selectable;
			_button.navigation = n;
		}

		public void SetNavigationRight(Selectable selectable)
		{
			if (_button == null) { _button = GetComponent<Button>(); }
			Navigation n = _button.navigation;
			n.selectOnRight = selectable;
			_button.navigation = n;	
		}

		public void SetNavigationLeft(Selectable selectable)
		{
			if (_button == null) { _button = GetComponent<Button>(); }
			Navigation n = _button.navigation;
			n.selectOnLeft = selectable;
			_button.navigation = n;
		}
		

		public Selectable GetSelectable()
		{
			return _button;
		}

		public TextMeshProUGUI GetTextLabel()
		{
			return _buttonText;
		}

		public void SetOnClickEvent(LogMenu logMenu)
		{
			if (_button == null) { _button = GetComponent<Button>(); }
			// The lambda reads _pageNumber at click time, so a later SetPageNumber changes the
			// target page. Every call adds one more listener.
			_button.onClick.AddListener (() => 
			{ 
				logMenu.ChangePage(_pageNumber);
				return;
			});
		}

		public void SetInteractable(bool interactable)
		{
			if (_button == null) { _button = GetComponent<Button>(); }
			_button.interactable = interactable;
		}

		public void SelectButton()
		{
			_button.Select();
		}

		#endregion

	}
}
