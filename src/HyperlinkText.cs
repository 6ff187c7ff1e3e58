using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace SelveRa.EvbeLia {

	[RequireComponent(typeof(TextMeshProUGUI))]
	public class HyperlinkText : MonoBehaviour, IPointerClickHandler
	{
		[SerializeField] private TMP_Text pTextMeshPro;
		public void OnPointerClick(PointerEventData eventData)
		{
			// A null camera is correct for a Screen Space Overlay canvas. The function returns -1
			// when no link is under the point.
			int linkIndex = TMP_TextUtilities.FindIntersectingLink(pTextMeshPro, Input.mousePosition, null); // If you are not in a Canvas using Screen Overlay, put your camera instead of null
			if (linkIndex != -1)  // was a link clicked?
			{
				TMP_LinkInfo linkInfo = pTextMeshPro.textInfo.linkInfo[linkIndex];

				// The link ID is the value inside <link="..."> in the text, so it must hold a full
				// URL.
				Application.OpenURL(linkInfo.GetLinkID());

			}
		}
	}
}
