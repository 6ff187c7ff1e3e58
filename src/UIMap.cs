/*
 * Drives a level-select map from UpdateUIMap events. On each new level index it tweens the map
 * image and star field into place, and slides the map sideways by the gap between the pointer and
 * the chosen hotspot. It also fades the chosen hotspot and its dashed circles in and the rest out,
 * and builds or clears the two subtitle text lists. Level indices in events are 1-based, while
 * hotspot and subtitle list positions and DashedCircle.Level are 0-based. Stored tweens are killed
 * before their replacements start, so fast selection changes do not stack those fades or moves.
 */
using System.Collections.Generic;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DG.DeExtensions;

namespace SelveRa.EvbeLia
{

	public class UIMap : MonoBehaviour, MMEventListener<UIEvents.UpdateUIMap>
	{
		[SerializeField] private List<Image> _mapHotspots = new List<Image>();
		[SerializeField] private List<DashedCircle> _dashedCircles = new List<DashedCircle>();
		[SerializeField] private List<TextUIElementV2Progressive> _levSub1 = new List<TextUIElementV2Progressive>();
		[SerializeField] private List<TextUIElementV2Progressive> _levSub2 = new List<TextUIElementV2Progressive>();
		[SerializeField] private Transform _mapPointer;
		[SerializeField] private Transform _mapImage;

		[Space] 
		[SerializeField, Min(0f)] private float _selectionMovementTime = 0.2f;
		[SerializeField] private float _noakYPositionSelected = -2500;
		
		[Space] 
		[SerializeField] private ParticleSystem _starField;
		[SerializeField] private float _starFieldPositionOnNoakSelection = 2;
		private int _actualLevelSelected;
		private float _initialStarFieldYPosition;
		
		[System.Serializable]
		public struct DashedCircle
		{
			/// <summary>
			/// Zero-based: compared with the event's LevelIndex minus one, so Level 0 goes with
			/// LevelIndex 1.
			/// </summary>
			[Min(0)] public int Level;
			public Image Circle;
			[Range(0, 1)] public float MaxAlpha;
			[Min(0)] public float FadeInTime;
			[Min(0)] public float FadeInDelay;
			[Min(0)] public float FadeOutTime;
			[Min(0)] public float FadeOutDelay;
			[HideInInspector] public Tween CircleTween;
		}

		/// <summary>
		/// One slot per hotspot, in _mapHotspots order. Awake fills it with nulls so every index
		/// exists and ?.Kill does nothing on the first selection.
		/// </summary>
		private List<Tween> _mapHotspotTweens;
		private Tween _mapImageTween;
		private Tween _starFieldTween;

		private void Awake()
		{
			foreach (var hotspot in _mapHotspots)
			{
				hotspot.SetAlpha(0);
			}
			foreach (var circle in _dashedCircles)
			{
				circle.Circle.SetAlpha(0);
			}

			_mapHotspotTweens = new List<Tween>();
			for (int i = 0; i < _mapHotspots.Count; i++)
			{
				_mapHotspotTweens.Add(null);
			}

			_initialStarFieldYPosition = _starField.transform.position.y;
			// -1 matches no level index, so the first event always applies.
			_actualLevelSelected = -1;
		}

		private void OnEnable()
		{
			this.MMEventStartListening<UIEvents.UpdateUIMap>();
			
			if (_starField != null) _starField.gameObject.SetActive(true);
		}
		private void OnDisable()
		{
			this.MMEventStopListening<UIEvents.UpdateUIMap>();
			
			if (_starField != null) _starField.gameObject.SetActive(false);
		}

		public void OnMMEvent(UIEvents.UpdateUIMap eventType)
		{
			// Indexes with LevelIndex-1, so LevelIndex must run from 1 to _mapHotspots.Count. A
			// repeat of the current level is ignored.
			if (_mapHotspots[eventType.LevelIndex-1] != null && _actualLevelSelected != eventType.LevelIndex)
			{
				_actualLevelSelected = eventType.LevelIndex;
				
				_mapImageTween?.Kill();
				_starFieldTween?.Kill();
				
				// Level 1 gets its own map height and a fixed star-field Y. Any other level
				// returns the map to local Y 0 and the star field to the Y read in Awake.
				if (eventType.LevelIndex == 1)
				{
					_mapImageTween = _mapImage.DOLocalMoveY(_noakYPositionSelected, _selectionMovementTime);
					_starFieldTween = _starField.transform.DOMoveY(_starFieldPositionOnNoakSelection, _selectionMovementTime);
				}
				else
				{
					_mapImageTween = _mapImage.DOLocalMoveY(0, _selectionMovementTime);
					_starFieldTween = _starField.transform.DOMoveY(_initialStarFieldYPosition, _selectionMovementTime);
				}
				
				// Shifts the map by the pointer-to-hotspot gap. With map x 100, pointer x 0 and
				// hotspot x 300, the target is 100 + 0 - 300 = -200.
				_mapImage.DOMoveX(_mapImage.position.x + _mapPointer.position.x - _mapHotspots[eventType.LevelIndex-1].transform.position.x, _selectionMovementTime);

				for (int i = 0; i < _mapHotspots.Count; i++)
				{
					int index = i;
					_mapHotspotTweens[index]?.Kill();
					if (index == eventType.LevelIndex-1)
					{
						_mapHotspotTweens[index] = _mapHotspots[index].DOFade(1, _selectionMovementTime);
					}
					else
					{
						_mapHotspotTweens[index] = _mapHotspots[index].DOFade(0, _selectionMovementTime);
					}
				}

				for (int i = 0; i < _dashedCircles.Count; i++)
				{
					int index = i;
					var dashCircle = _dashedCircles[index];
					dashCircle.CircleTween?.Kill();
					if (dashCircle.Level == eventType.LevelIndex-1)
					{
						dashCircle.CircleTween = dashCircle.Circle.DOFade(dashCircle.MaxAlpha, dashCircle.FadeInTime).SetDelay(dashCircle.FadeInDelay);
					}
					else
					{
						dashCircle.CircleTween = dashCircle.Circle.DOFade(0, dashCircle.FadeOutTime).SetDelay(dashCircle.FadeOutDelay);
					}
					// DashedCircle is a struct, so the list indexer returned a copy. Writing it
					// back keeps the new CircleTween for the next Kill.
					_dashedCircles[index] = dashCircle;
				}

				// Only the subtitle at the selected 0-based index is built; all others are
				// removed.
				for (int i = 0; i < _levSub1.Count; i++)
				{
					if (i == eventType.LevelIndex-1)
						_levSub1[i].BuildString();
					else _levSub1[i].RemoveString();
				}
				
				for (int i = 0; i < _levSub2.Count; i++)
				{
					if (i == eventType.LevelIndex-1)
						_levSub2[i].BuildString();
					else _levSub2[i].RemoveString();
				}
			}
		}
	}

}
