using UnityEngine;

namespace SelveRa.EvbeLia
{
	/// <summary>
	/// The box beside a menu option that is on or off (fullscreen, vsync, grain, speedrun timer,
	/// vibration). The menu decides the value; this only shows or hides the check mark.
	/// </summary>
	public class UICheckbox : MonoBehaviour
	{
		[SerializeField] GameObject _checkMark;

		public void SetCheckboxActive(bool active)
		{
			_checkMark.SetActive(active);
		}
	}
}
