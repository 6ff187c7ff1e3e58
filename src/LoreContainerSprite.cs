/*
 * Controls one decoration shown after a log is read: Deactivate hides both sprites at once and
 * turns off their particle and audio objects, and Activate fades the sprites to their set alphas
 * and turns those objects back on.
 */
using DG.Tweening;
using UnityEngine;
using DG.DeExtensions;

namespace SelveRa.EvbeLia
{
	public class LoreContainerSprite : MonoBehaviour
	{
		[SerializeField]
		private SpriteRenderer _backSprite;
		[SerializeField]
		private float _backSpriteAlpha = 0.6f;
		[SerializeField]
		private SpriteRenderer _frontSprite;
		[SerializeField]
		private float _frontSpriteAlpha = 0.7f;
		[SerializeField]
		private GameObject _particleSystem;
		[SerializeField]
		private GameObject _audio;
		public void Deactivate()
		{
			_backSprite.SetAlpha(0);
			_frontSprite.SetAlpha(0);
			_particleSystem.SetActive(false);
			_audio.SetActive(false);
		}
		public void Activate()
		{
			// Both fades take one second, starting from whatever alpha the sprite has.
			_backSprite.DOFade(_backSpriteAlpha,1);
			_frontSprite.DOFade(_frontSpriteAlpha,1);
			_particleSystem.SetActive(true);
			_audio.SetActive(true);
		}
	}
}
