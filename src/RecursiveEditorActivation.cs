/*
 * In edit mode, changing IsActive in the inspector sets this object and every descendant active or
 * inactive to match.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
	[ExecuteInEditMode]
	public class RecursiveEditorActivation : MonoBehaviour
	{
		public bool	IsActive;

		public static void SetActiveRecursively(Transform parent, bool active)
		{
			parent.gameObject.SetActive(active);
			foreach (Transform child in parent)
			{
				SetActiveRecursively(child, active);
			}
		}

		private void OnValidate()
		{
			if (!Application.isPlaying)
				SetActiveRecursively(transform, IsActive);
		}
	}
}
