using UnityEngine;

namespace SelveRa.EvbeLia
{
	/// <summary>
	/// One button of the resolution popup. ResolutionMenu sets the screen to Resolution when it is
	/// pressed; the check mark shows which button matches the screen.
	/// </summary>
	public class UIButtonMenuResolution : MonoBehaviour
	{
		/// <summary>
		/// Width and height in pixels.
		/// </summary>
		public Vector2 Resolution = new Vector2(1920, 1080);

		[SerializeField] UICheckbox _checkbox;

		public void CheckResolutionStatus()
		{
			_checkbox.SetCheckboxActive(Screen.width == (int)Resolution.x && Screen.height == (int)Resolution.y);
		}
	}
}
