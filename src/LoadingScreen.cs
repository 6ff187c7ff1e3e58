/*
 * Runs a full-screen intro or loading overlay with DOTween sequences. ShowIntro or ShowLoading
 * turns the screen on, makes the background opaque and builds a sequence that fades in either the
 * titles for one level or the shared loading titles. A positive duration schedules StartHide
 * inside that sequence. Hide may first wait for the running sequence, then builds a fade-out for
 * the background and for whichever titles the last Show picked, and turns the screen off when that
 * finishes. Only one sequence is kept at a time, and each new one kills the previous one.
 */
using DG.DeExtensions;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SelveRa.EvbeLia
{
    public class LoadingScreen : MonoBehaviour
    {
        /// <summary>
        /// Pairs a level number with the titles shown for it; every entry whose Level matches is
        /// animated, so several entries may share a level.
        /// </summary>
        [System.Serializable]
        public struct LevelTitles
        {
            [Min(0)]
            public int Level;
            public List<TextMeshProUGUI> Titles;
        }


        //Gestion Screen
        [SerializeField] GameObject _screen;

        //Gestion Background
        [Header("Background")]
        [SerializeField] Image  _background;
        /// <summary>
        /// Background fade-out settings used by Hide; the delay counts from the start of the hide
        /// sequence.
        /// </summary>
        [SerializeField] float  _backgroundFadeOutTime          = 4f;
        [SerializeField] float  _backgroundFadeOutDelay;
        [SerializeField] AnimationCurve _backgroundFadeOutCurve = new AnimationCurve();

        //fadeIn Titre selon niveau
        [Header("Titles")] //Fentrée plus longue pour laisser tps au joueur de regarder 
        [SerializeField] float _titlesFadeInDelay               = 3f;
        /// <summary>
        /// Fade-in settings for the level titles in ShowIntro; the frame lines are shown at the
        /// same delay.
        /// </summary>
        [SerializeField] float _titlesFadeInTime                = 1f;
        [SerializeField] AnimationCurve _titlesFadeInCurve      = new AnimationCurve();
        
        //Fade Out Titre
        [Space]
        [SerializeField] List<LevelTitles> _levelsTitles;
        /// <summary>
        /// Fade-out settings for the level titles, used by Hide after ShowIntro.
        /// </summary>
        [SerializeField] float _titlesFadeOutDelay              = 5f;
        [SerializeField] float _titlesFadeOutTime               = 2f;
        [SerializeField] AnimationCurve _titlesFadeOutCurve     = new AnimationCurve();

        //Fade In Loading (affichage)
        [Header("Loading")]
        [SerializeField] float _loadingFadeInDelay              = 2f;
        [SerializeField] float _loadingFadeInTime               = 1f;
        [SerializeField] AnimationCurve _loadingFadeInCurve     = new AnimationCurve();

        //FadeOut Loading (disparition)
        [SerializeField] float _loadingFadeOutDelay;
        [SerializeField] float _loadingFadeOutTime              = 1f;
        [SerializeField] AnimationCurve _loadingFadeOutCurve    = new AnimationCurve();

        //Titles non selon niveau 
        [Space]
        [SerializeField] List<TextMeshProUGUI> _loadingTitles;
        
        /// <summary>
        /// The single running show or hide sequence; it is killed before any replacement so two
        /// tweens never drive the same alpha.
        /// </summary>
        Sequence    _sequence;
        Tween       _rollerTween;
        /// <summary>
        /// Level given to ShowIntro, which Hide reuses to choose which titles to fade out.
        /// </summary>
        int         _level;

        /// <summary>
        /// Set by ShowLoading and cleared by ShowIntro; it decides which branch Hide takes.
        /// </summary>
        bool _isLoading;

        /// <summary>
        /// With the default fade time of 4 and a delay of 0, this gives 4 seconds.
        /// </summary>
        public float BackgroundTotalFadeTime => _backgroundFadeOutDelay + _backgroundFadeOutTime;

        public bool IsShowingScreen { get; private set; }


        void Awake()
        {
            _sequence           = null;
            IsShowingScreen     = false;
            _isLoading          = false;
            _level              = 1;
        }

        public void ShowIntro(int level, float duration = 0f)
        {
            _screen.SetActive(true);
            IsShowingScreen = true;

            _level = level;
            _isLoading = false;

            // The background is made opaque at once, so the screen covers the game before any
            // title fades in.
            _background.SetAlpha(1f);

            if (_sequence != null)
                _sequence.Kill();

            _sequence = DOTween.Sequence();
            _sequence
                .InsertCallback(_titlesFadeInDelay, () => UIManager.Instance.ShowFrameMenuLines(_titlesFadeInTime, true));

            // If no entry matches the level, no title fades in, but the frame-lines callback and
            // any hide still run.
            foreach (var item in _levelsTitles)
            {
                if (item.Level == _level)
                {
                    foreach (var title in item.Titles)
                    {
                        _sequence.Insert(_titlesFadeInDelay, title.DOFade(1f, _titlesFadeInTime).SetEase(_titlesFadeInCurve));
                    }
                }
            }

            // With a duration of 0 or less, the screen stays up until StartHide is called from
            // outside.
            if (duration > 0f)
            {
                _sequence.InsertCallback(duration, () => StartHide());
            }

            _sequence.Play();

            UIManager.Instance.ShowLoadSaveIcon();
        }

        /// <summary>
        /// The level is left unchanged here, and only the shared loading titles fade in.
        /// </summary>
        public void ShowLoading(float duration = 0f)
        {
            _screen.SetActive(true);
            IsShowingScreen = true;

            _isLoading = true;

            _background.SetAlpha(1f);

            if (_sequence != null)
                _sequence.Kill();

            _sequence = DOTween.Sequence();
            foreach (var title in _loadingTitles)
            {
                _sequence.Insert(_loadingFadeInDelay, title.DOFade(1, _loadingFadeInTime).SetEase(_loadingFadeInCurve));
            }

            if (duration > 0f)
            {
                _sequence.InsertCallback(duration, () => StartHide());
            }

            _sequence.Play();
        }

        public void StartHide(bool forceHide = false)
        {
            StartCoroutine(Hide(forceHide));
        }

        /// <summary>
        /// Without forceHide, it waits for an active sequence to complete; a forced hide kills it,
        /// so the fade-out starts from whatever alphas the titles have reached.
        /// </summary>
        IEnumerator Hide(bool forceHide) //si voulez forcer kill sequence en cours bien avant qu'elle ait fini
        {
            if (!forceHide)
            {
                if (_sequence != null)
                {
                    if (_sequence.IsActive())
                    {
                        yield return _sequence.WaitForCompletion();
                    }
                }
            }

            UIManager.Instance.HideLoadSaveIcon();

            if (_sequence != null)
                _sequence.Kill();

            // The background and the titles fade in parallel, each offset by its own delay.
            _sequence = DOTween.Sequence();
            _sequence
                .Insert(_backgroundFadeOutDelay, _background.DOFade(0f, _backgroundFadeOutTime).SetEase(_backgroundFadeOutCurve));

            if (_isLoading)
            {
                foreach (var title in _loadingTitles)
                {
                    _sequence.Insert(_loadingFadeOutDelay, title.DOFade(0f, _loadingFadeOutTime).SetEase(_loadingFadeOutCurve));
                }

                _sequence.InsertCallback(_loadingFadeOutDelay, () => UIManager.Instance.HideFrameMenuLines(_loadingFadeOutTime, _loadingFadeOutCurve));
            }
            else
            {
                foreach (var item in _levelsTitles)
                {
                    if (item.Level == _level)
                    {
                        foreach (var title in item.Titles)
                        {
                            _sequence.Insert(_titlesFadeOutDelay, title.DOFade(0f, _titlesFadeOutTime).SetEase(_titlesFadeOutCurve));
                        }
                    }
                }

                _sequence.InsertCallback(_titlesFadeOutDelay, () => UIManager.Instance.HideFrameMenuLines(_titlesFadeOutTime, _titlesFadeOutCurve));
            }

            // The screen turns off only when this sequence completes; if a new Show kills it
            // first, the screen stays active.
            _sequence.OnComplete(() =>
            {
                _screen.SetActive(false);
                IsShowingScreen = false;
            });
            _sequence.Play();

            // The coroutine ends right after starting the sequence and does not wait for the
            // fade-out.
            yield return null;
        }
    }
}
