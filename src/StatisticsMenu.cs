/*
 * Builds and shows a statistics screen with two text blocks, one for general stats and one for the
 * campaign, and leaves to another menu when the return input is pressed. Each ShowMenu call
 * rebuilds both blocks from GameManager data through SetupText, so the figures match the save
 * state at the moment the menu opens. Update polls input only while the base class's _menu object
 * is active. NavigateMenu and BackToOptions both check the base class flags _justOpened,
 * _interactable and _justClosed before leaving. Labels come from UITextsManager by index into
 * UIIdMenuTexts.textKeysArray.
 */
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine;
using TMPro;
using DG.Tweening;
using SelveRa.EvbeLia;
using System;

namespace SelveRa.EvbeLia
{
    public class StatisticsMenu : Menu
    {
        /// <summary>
        /// Menu passed to HideMenuWithDelay by BackToOptions when this screen is left.
        /// </summary>
        [SerializeField, Tooltip("The main menu.")]
        private Menu _optionsMenu;
        /// <summary>
        /// Receives the general block: a header line followed by ten stat lines.
        /// </summary>
        [SerializeField]
        private TextUIElementV2Progressive _generalText;
        /// <summary>
        /// Receives the campaign block: a campaign-level line followed by the same ten stat lines.
        /// </summary>
        [SerializeField]
        private TextUIElementV2Progressive _campaignText;

        private void Update()
        {
            // Input is read only while the menu object is shown, so the return button does nothing
            // while this screen is hidden.
            if (_menu.activeSelf == true)
                NavigateMenu();
        }

        public override void ShowMenu(Menu previousMenu = null)
        {
            // The base call runs first and the text is rebuilt after it, so every opening shows
            // current statistics rather than the values from the previous opening.
            base.ShowMenu(previousMenu);

            SetupText();
        }

        private void NavigateMenu()
        {
            // Reacts only on the frame the button goes down, not while it is held.
            if (_inputController.ReturnInput == InputStatus.InputButtonStatus.Down)
            {
                // Both the sound and the exit are skipped while _justOpened is set or the menu
                // isn't interactable.
                if (!_justOpened && _interactable)
                {
                    SelveRa.EvbeLia.UIEvents.UISoundEvent.Trigger(UISoundManager.UISoundTypes.Return);
                    BackToOptions();
                }
            }
        }
        public void BackToOptions()
        {
            // Also guards direct calls to this public method: it returns without action while
            // either transition flag is set.
            if (_justOpened || _justClosed) return;

            HideMenuWithDelay(_optionsMenu, false);
        }
        /// <summary>
        /// Writes two multi-line strings into _generalText and _campaignText. Each stat line is a
        /// label, a colon and a value. A value of zero is shown as "???" instead, so a real zero
        /// and a missing value look the same. When the stats can't be read, ten "???" lines replace
        /// them, which keeps the line count equal to the success path.
        /// </summary>
        private void SetupText()
        {
            string text = "";
            // One instance is reused: GetGeneralStats fills it here, and it is passed again to
            // GetCampaignStats below.
            GeneralSave.GameStatistics stats = new GeneralSave.GameStatistics();
            // The header line depends on campaign completion. Key index 83 is used again below
            // when the campaign level is one past the last level.
            if (GameManager.Instance.IsCampaignCompleted())
                text += UITextsManager.Instance.GetTextMenu(UIIdMenuTexts.textKeysArray[83]) + "\n";
            else
                text += UITextsManager.Instance.GetTextMenu(UIIdMenuTexts.textKeysArray[84]) + "\n";
            // The bool result decides between real values and placeholders. The order of the lines
            // below is fixed, and the campaign block repeats it.
            if (GameManager.Instance.GetGeneralStats(ref stats))
            {
                if (stats.TotalTime != 0)
                {
                    // The int cast drops fractional seconds, and TimeSpan prints as hh:mm:ss. For
                    // example, 3725.9 becomes 3725 and shows 01:02:05; a day or more adds a d.
                    // prefix.
                    TimeSpan time = TimeSpan.FromSeconds((int)stats.TotalTime);
                    text += UITextsManager.Instance.GetTextMenu(UIIdMenuTexts.textKeysArray[73]) + ": " + time + "\n";
                }
                else text += "???\n";
                if (stats.Deaths != 0) text += UITextsManager.Instance.GetTextMenu(UIIdMenuTexts.textKeysArray[75]) + ": " + stats.Deaths + "\n";
                else text += "???\n";
                if (stats.Kills != 0) text += UITextsManager.Instance.GetTextMenu(UIIdMenuTexts.textKeysArray[74]) + ": " + stats.Kills + "\n";
                else text += "???\n";
                if (stats.EnemiesFreed != 0) text += UITextsManager.Instance.GetTextMenu(UIIdMenuTexts.textKeysArray[76]) + ": " + stats.EnemiesFreed + "\n";
                else text += "???\n";
                if (stats.ControlledEnemies != 0) text += UITextsManager.Instance.GetTextMenu(UIIdMenuTexts.textKeysArray[77]) + ": " + stats.ControlledEnemies + "\n";
                else text += "???\n";
                // Distance is truncated, not rounded, before the m suffix: 12.7 shows as 12m.
                if (stats.TotalDistance != 0) text += UITextsManager.Instance.GetTextMenu(UIIdMenuTexts.textKeysArray[78]) + ": " + (int)stats.TotalDistance + "m\n";
                else text += "???\n";
                if (stats.AbsorbedBullets != 0) text += UITextsManager.Instance.GetTextMenu(UIIdMenuTexts.textKeysArray[79]) + ": " + stats.AbsorbedBullets + "\n";
                else text += "???\n";
                if (stats.ReleasedBullets != 0) text += UITextsManager.Instance.GetTextMenu(UIIdMenuTexts.textKeysArray[80]) + ": " + stats.ReleasedBullets + "\n";
                else text += "???\n";
                if (stats.AlternativeFires != 0) text += UITextsManager.Instance.GetTextMenu(UIIdMenuTexts.textKeysArray[81]) + ": " + stats.AlternativeFires + "\n";
                else text += "???\n";
                if (stats.ToreroJumps != 0) text += UITextsManager.Instance.GetTextMenu(UIIdMenuTexts.textKeysArray[82]) + ": " + stats.ToreroJumps + "\n";
                else text += "???\n";
            }
            else
            {
                // Nine lines with a newline plus a last one without make ten placeholders, one for
                // each stat in the success path.
                for (int i = 0; i < 9; i++)
                    text += "???\n";
                text += "???";
            }
            _generalText.SetCustomText(text);

            // The same string variable is reset for the campaign block.
            text = "";
            int campaignLevel = GameManager.Instance.GetCampaignLevel();
            // A value of -1 from GetCampaignLevel means there is no campaign level, and it is
            // shown as a single "???" line.
            if (campaignLevel != -1)
            {
                if (GameManager.Instance.IsCampaignValid())
                {
                    // GetCampaignLevel is called again here instead of reusing campaignLevel.
                    text += UITextsManager.Instance.GetTextMenu(UIIdMenuTexts.textKeysArray[85]) + ": " + GameManager.Instance.GetCampaignLevel() + "\n";
                }
                else
                {
                    // For an invalid campaign, a level equal to GetNumberLevels() + 1 shows the
                    // key-83 line also used in the general header. For example, with 5 levels a
                    // value of 6 takes this branch. Any other level shows the key-85 label with a
                    // dash.
                    if (campaignLevel == GameManager.Instance.GetNumberLevels() + 1)
                        text += UITextsManager.Instance.GetTextMenu(UIIdMenuTexts.textKeysArray[83]) + "\n";
                    else
                        text += UITextsManager.Instance.GetTextMenu(UIIdMenuTexts.textKeysArray[85]) + ": -\n";
                }
            }
            else text += "???\n";
            // Same ten-line layout and zero rule as the general block, now taken from the campaign
            // stats.
            if (GameManager.Instance.GetCampaignStats(ref stats))
            {
                if (stats.TotalTime != 0)
                {
                    TimeSpan time = TimeSpan.FromSeconds((int)stats.TotalTime);
                    text += UITextsManager.Instance.GetTextMenu(UIIdMenuTexts.textKeysArray[73]) + ": " + time + "\n";
                }
                else text += "???\n";
                if (stats.Deaths != 0) text += UITextsManager.Instance.GetTextMenu(UIIdMenuTexts.textKeysArray[75]) + ": " + stats.Deaths + "\n";
                else text += "???\n";
                if (stats.Kills != 0) text += UITextsManager.Instance.GetTextMenu(UIIdMenuTexts.textKeysArray[74]) + ": " + stats.Kills + "\n";
                else text += "???\n";
                if (stats.EnemiesFreed != 0) text += UITextsManager.Instance.GetTextMenu(UIIdMenuTexts.textKeysArray[76]) + ": " + stats.EnemiesFreed + "\n";
                else text += "???\n";
                if (stats.ControlledEnemies != 0) text += UITextsManager.Instance.GetTextMenu(UIIdMenuTexts.textKeysArray[77]) + ": " + stats.ControlledEnemies + "\n";
                else text += "???\n";
                if (stats.TotalDistance != 0) text += UITextsManager.Instance.GetTextMenu(UIIdMenuTexts.textKeysArray[78]) + ": " + (int)stats.TotalDistance + "m\n";
                else text += "???\n";
                if (stats.AbsorbedBullets != 0) text += UITextsManager.Instance.GetTextMenu(UIIdMenuTexts.textKeysArray[79]) + ": " + stats.AbsorbedBullets + "\n";
                else text += "???\n";
                if (stats.ReleasedBullets != 0) text += UITextsManager.Instance.GetTextMenu(UIIdMenuTexts.textKeysArray[80]) + ": " + stats.ReleasedBullets + "\n";
                else text += "???\n";
                if (stats.AlternativeFires != 0) text += UITextsManager.Instance.GetTextMenu(UIIdMenuTexts.textKeysArray[81]) + ": " + stats.AlternativeFires + "\n";
                else text += "???\n";
                if (stats.ToreroJumps != 0) text += UITextsManager.Instance.GetTextMenu(UIIdMenuTexts.textKeysArray[82]) + ": " + stats.ToreroJumps + "\n";
                else text += "???\n";
            }
            else
            {
                for (int i = 0; i < 9; i++)
                    text += "???\n";
                text += "???";
            }
            _campaignText.SetCustomText(text);

            // Both elements receive their text before either BuildString call runs.
            _generalText.BuildString();
            _campaignText.BuildString();
        }
    }
}
