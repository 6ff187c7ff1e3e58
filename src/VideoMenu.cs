/*
 * Video options screen built on Menu: it shows the gamma slider, the fullscreen, vsync, grain and
 * speedrun checkboxes and a resolution popup, reading each value from GameManager or Screen when
 * shown. Checkbox toggles write straight through to GameManager. Gamma is only previewed on
 * _brightnessSprite and is written when leaving through BackToOptions. Return input first leaves
 * slider mode if a slider is active; otherwise it goes back to the options menu. Opening the
 * resolution popup disables input until DelayFirstSelection restores the selection after the popup
 * closes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.DeExtensions;

namespace SelveRa.EvbeLia
{
	public class VideoMenu : Menu
	{
		#region Variables

		[SerializeField, Tooltip("The main menu.")] Menu _optionsMenu;
		[SerializeField] MenuPopup _resolutionMenu;
		[SerializeField] Button _resolutionButton;
		[SerializeField] UICheckbox _fullscreenCheckbox;
		[SerializeField] UICheckbox _vsyncCheckbox;
		[SerializeField] UICheckbox _grainCheckbox;
		[SerializeField] UICheckbox _speedrunCheckbox;
		[SerializeField] Button _grainButton;
		[SerializeField] Button _speedrunButton;
		[SerializeField] Slider _gammaSlider;
		[SerializeField] Image _brightnessSprite;

		[Space]
		[SerializeField] Button _returnToMainMenuButton;
		[SerializeField] Button _newGameButton;

		bool _sliding;
		/// <summary>
		/// Pending gamma; BackToOptions stores it only when _overrideFile shows the slider moved.
		/// </summary>
		float _newGamma = 0.5f;
		bool _overrideFile = false;

		#endregion

		#region Public methods

		protected override void Awake()
		{
			base.Awake();
			InitializeSlider();
		}

		void InitializeSlider()
		{
			_gammaSlider.value = GameManager.Instance.GetGammaSettings();
		}

		public override void ShowMenu(Menu previousMenu = null)
		{
			base.ShowMenu(previousMenu);
			
			// Checkboxes are refreshed on every show, so changes made elsewhere appear. The first
			// selection waits for the end of the frame.
			_fullscreenCheckbox.SetCheckboxActive(Screen.fullScreen);
			_grainCheckbox.SetCheckboxActive(GameManager.Instance.GetGrainSettings());
			_vsyncCheckbox.SetCheckboxActive(GameManager.Instance.GetVSyncSettings());
			if (_speedrunCheckbox != null) { _speedrunCheckbox.SetCheckboxActive(GameManager.Instance.GetSpeedrunSettings()); }
			StartCoroutine(DelayFirstSelection());

			_returnToMainMenuButton.gameObject.SetActive(true);
			if (_newGameButton != null) { _newGameButton.gameObject.SetActive(false); }
		}

		#endregion
		
		
		#region Unity Events

		void Update()
		{
			if (_menu.activeSelf == true) NavigateMenu();
		}

		#endregion
		

		#region Navigation Menu

		void NavigateMenu()
		{
			// _interactable is false while the resolution popup is open, which blocks both
			// branches. With _sliding set, Return only leaves slider mode.
			if (_inputController.ReturnInput == InputStatus.InputButtonStatus.Down && _sliding == false && _interactable == true)
			{
				UIEvents.UISoundEvent.Trigger(UISoundManager.UISoundTypes.Return);
				BackToOptions();
				return;
			}
			else if (_inputController.ReturnInput == InputStatus.InputButtonStatus.Down && _sliding == true && _interactable == true)
			{
				UIEvents.UISoundEvent.Trigger(UISoundManager.UISoundTypes.Return);
				ExitSlider();
				return;
			}
		}

		#endregion
		

		#region Buttons Methods

		public void GoToResolutionMenu()
		{
			// Like the other button handlers, this ignores input while the base flags _justOpened
			// or _justClosed are set.
			if (_justOpened == true || _justClosed == true) return;
			// Remembered so DelayFirstSelection, reached through HideDel when the popup closes,
			// reselects this button.
			SetLastSelection(_resolutionButton);
			_interactable = false;

			_resolutionMenu.HideDel = ExitResolutionMenu;
			_resolutionMenu.ShowMenu();
		}

		public void BackToOptions()
		{
			if (_justOpened == true || _justClosed == true) return;
			
			// Gamma is written and the brightness update is sent only once ChangeBrightness has
			// run.
			if (_overrideFile)
			{
				GameManager.Instance.ChangeGammaSettings(_newGamma);
				UIEvents.UpdateBrightnessSettings.Trigger();
			}
			HideMenuWithDelay(_optionsMenu);
		}

		public void SwitchFullScreenMenu()
		{
			if (_justOpened == true || _justClosed == true) return;
			// The checkbox gets the negated pre-toggle state, which is the value Screen.fullScreen
			// is switched to.
			_fullscreenCheckbox.SetCheckboxActive(!Screen.fullScreen);
			Screen.fullScreen = !Screen.fullScreen;

			// Captured before any SetResolution call and used as a width cap for candidate modes.
			var widestResolution = Screen.currentResolution;
			Resolution res;

			if (Screen.fullScreen == false)
			{
				// The toggle takes effect at the end of the frame, so this branch is the switch to
				// fullscreen. It tries every mode with a ratio strictly between 1.6 and 1.9
				// (16:10 at 1.6 is out, 16:9 at about 1.78 is in) that fits the display. Each
				// match calls SetResolution, so the last one that fits wins.
				for (int i = 0; i < Screen.resolutions.Length; i++)
				{
					res = Screen.resolutions[i];
					if ((((float) res.width / (float) res.height) > 1.6f && ((float) res.width / (float) res.height) < 1.9f) 
						&& res.width <= Display.main.renderingWidth && res.height <= Display.main.renderingHeight && res.width <= widestResolution.width)
					{
						// !Screen.fullScreen is true in this branch, so this call asks for
						// the fullscreen mode just requested.
						Screen.SetResolution(res.width, res.height, (!Screen.fullScreen), Screen.currentResolution.refreshRate);
						// Resent after each resolution change with the current grain setting.
						UIEvents.ChangeGrainSetting.Trigger(GameManager.Instance.GetGrainSettings());
					}
				}
			}
		}

		public void SelectSlider(Slider slider)
		{
			if (_justOpened == true || _justClosed == true) return;
			slider.Select();
			// Marks slider mode, so the next Return leaves the slider instead of the menu.
			_sliding = true;
		}

		public void ExitSlider()
		{
			_sliding = false;
		}

		public void ChangeGrainSetting()
		{
			if (_justOpened == true || _justClosed == true) return;
			// The checkbox and the stored value both take the negation of the setting as read
			// before the change. The event then sends the new value.
			_grainCheckbox.SetCheckboxActive(!GameManager.Instance.GetGrainSettings());

			GameManager.Instance.ChangeGrainSettings(!GameManager.Instance.GetGrainSettings());
			UIEvents.ChangeGrainSetting.Trigger(GameManager.Instance.GetGrainSettings());
		}

		public void ChangeVSyncSetting()
		{
			if (_justOpened == true || _justClosed == true) return;
			_vsyncCheckbox.SetCheckboxActive(!GameManager.Instance.GetVSyncSettings());

			GameManager.Instance.ChangeVSyncSettings(!GameManager.Instance.GetVSyncSettings());
		}

		public void ChangeSpeedrunSetting()
		{
			if (_justOpened == true || _justClosed == true) return;
			_speedrunCheckbox.SetCheckboxActive(!GameManager.Instance.GetSpeedrunSettings());

			GameManager.Instance.ChangeSpeedrunSettings(!GameManager.Instance.GetSpeedrunSettings());
		}

		public void ChangeBrightness (Slider slider)
		{
			// Lerp from 0 to 1 clamps the value to 0..1, so slider 0.3 gives alpha 0.3 and 1.4
			// gives 1. This is only a preview until BackToOptions.
			_brightnessSprite.SetAlpha(Mathf.Lerp(0, 1, slider.value));
			_newGamma = slider.value;
			_overrideFile = true;
		}

		public void ExitResolutionMenu()
		{
			StartCoroutine(DelayFirstSelection());
		}

		public void NewAdventureFirstBoot()
		{
			GameManager.Instance.SetFirstBootFinished();
			HideMenuWithDelay();
		}

		#endregion


		IEnumerator DelayFirstSelection()
		{
			yield return new WaitForEndOfFrame();
			// _lastSelection is used once and cleared, so a later call falls back to
			// _firstSelection unless a new one is set. Input is re-enabled either way.
			if (_lastSelection != null)
			{
				_lastSelection.Select();
				EventSystem.current.SetSelectedGameObject(_lastSelection.gameObject);
				_lastSelection = null;
			}
			else if (_firstSelection != null)
			{
				_firstSelection.Select();
				EventSystem.current.SetSelectedGameObject(_firstSelection.gameObject);
			}
			_interactable = true;
		}
	}
}
