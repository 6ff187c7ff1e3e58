/*
 * Level selection screen: PlayLevel starts the requested level at once when GameManager reports no
 * valid campaign, and otherwise opens the confirm dialog, which calls ConfirmPlayLevel with the
 * player's answer. Both paths start a level the same way: GameManager.PlayLevel, the StartGame
 * sound, a speedrun timer reset, and hiding this menu. _chosenLevel carries the level number from
 * PlayLevel to the confirm callback.
 */
using System.Collections;
using static SelveRa.EvbeLia.UIEvents;
using UnityEngine;
using UnityEngine.UI;

namespace SelveRa.EvbeLia
{
    public class LevelsMenu : Menu
    {
        [Tooltip("The main menu.")]
        [SerializeField]
        private Menu _mainMenu = null;

        [Tooltip("The confirm dialog menu.")]
        [SerializeField]
        private ConfirmMenu _confirmMenu = null;
        
        [Space]
        [Tooltip("The 'Level 0' button.")]
        [SerializeField]
        private Button _level0Button = null;
        
        [Tooltip("The 'Level 1' button.")]
        [SerializeField]
        private Button _level1Button = null;
        
        [Tooltip("The 'Level 2' button.")]
        [SerializeField]
        private Button _level2Button = null;
        
        [Tooltip("The 'Level 3' button.")]
        [SerializeField]
        private Button _level3Button = null;
        
        [Tooltip("The 'Level 4' button.")]
        [SerializeField]
        private Button _level4Button = null;
        
        [Tooltip("The 'Level 5' button.")]
        [SerializeField]
        private Button _level5Button = null;

        /// <summary>
        /// Level passed to PlayLevel, kept until the confirm dialog answers.
        /// </summary>
        private int _chosenLevel = 0;

        private void Update()
        {
            if (_menu.activeSelf)
            {
                NavigateMenu();
            }
        }

        protected override IEnumerator HideMenuWithDelayCoroutine(Menu nextMenu)
        {
            return base.HideMenuWithDelayCoroutine(nextMenu);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
        }

        private void NavigateMenu()
        {
            // Return input
            if (_inputController.ReturnInput == InputStatus.InputButtonStatus.Down && _interactable)
            {
                UISoundEvent.Trigger(UISoundManager.UISoundTypes.Return);

                BackToMainMenu();
            }
        }

        public void PlayLevel(int level)
        {
            if (_justOpened || _justClosed)
            {
                return;
            }

            // Without a valid campaign, the level starts with no confirmation.
            if (!GameManager.Instance.IsCampaignValid())
            {
                GameManager.Instance.PlayLevel(level);
                UISoundEvent.Trigger(UISoundManager.UISoundTypes.StartGame);
                ResetSpeedrunTimer.Trigger();
                // Called with no next menu, unlike BackToMainMenu, which passes the main menu.
                HideMenuWithDelay();
                return;
            }

            _chosenLevel = level;

            // Button fields are zero-based while level numbers start at 1, so level 3 records
            // _level2Button as the last selection; levels outside 1 to 6 leave the last selection
            // unchanged.
            if (level == 1)
            {
                SetLastSelection(_level0Button);
            }
            else if (level == 2)
            {
                SetLastSelection(_level1Button);
            }
            else if (level == 3)
            {
                SetLastSelection(_level2Button);
            }
            else if (level == 4)
            {
                SetLastSelection(_level3Button);
            }
            else if (level == 5)
            {
                SetLastSelection(_level4Button);
            }
            else if (level == 6)
            {
                SetLastSelection(_level5Button);
            }

            // Locks this menu while the dialog is up; the return input in NavigateMenu checks this
            // flag.
            _interactable = false;

            // The dialog calls ConfirmPlayLevel with its answer; double check is turned off and
            // the new-campaign message key is set before ShowMenu, which receives this menu as the
            // previous one.
            _confirmMenu.ConfirmDel = ConfirmPlayLevel;
            _confirmMenu.DoubleCheck = false;
            _confirmMenu.SetMessageText(UIIdMenuTexts.Keys.NEW_CAMPAIGN_MESSAGE);
            _confirmMenu.ShowMenu(this);
        }

        /// <summary>
        /// Only a true answer starts the stored level; on false nothing is done here.
        /// </summary>
        private void ConfirmPlayLevel(bool result)
        {
            if (result)
            {
                GameManager.Instance.PlayLevel(_chosenLevel);
                UISoundEvent.Trigger(UISoundManager.UISoundTypes.StartGame);
                ResetSpeedrunTimer.Trigger();
                HideMenuWithDelay();
            }
        }

        public void BackToMainMenu()
        {
            if (_justOpened || _justClosed)
            {
                return;
            }

            HideMenuWithDelay(_mainMenu);
        }
    }
}
