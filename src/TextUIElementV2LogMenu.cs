/*
 * A log-menu entry tied to a level. Once texts are loaded, an unlocked level shows its key's text
 * in _unlockedColor, and a locked level shows the text at key index 54 in _lockedColor. The text
 * goes through SetCustomText from the progressive base instead of a direct SetText. The font is
 * then set as in the base element.
 */
using UnityEngine.UI;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;
using UDebug = UnityEngine.Debug;

namespace SelveRa.EvbeLia
{
    public class TextUIElementV2LogMenu : TextUIElementV2Progressive
    {
        /// <summary>
        /// Passed to GameManager.IsLevelUnlocked on every translation, so the lock state is read
        /// again on enable and on each language change.
        /// </summary>
        [SerializeField]
        int _level;

        [SerializeField]
        Color _unlockedColor = Color.white;
        [SerializeField]
        Color _lockedColor = Color.gray;

        public override void TranslateText()
        {
            if (UITextsManager.Instance != null && UITextsManager.Instance.TextsLoaded)
            {
                if (textGUI != null)
                {
                    if (GameManager.Instance.IsLevelUnlocked(_level))
                    {
                        SetCustomText(UITextsManager.Instance.GetTextMenu(UIIdMenuTexts.textKeysArray[(int)keyText]));
                        textGUI.color = _unlockedColor;
                    }
                    else
                    {
                        SetCustomText(UITextsManager.Instance.GetTextMenu(UIIdMenuTexts.textKeysArray[54]));
                        textGUI.color = _lockedColor;
                    }
                }
                // When both components are present, SetCustomText runs twice with the same string.
                if (text != null)
                {
                    if (GameManager.Instance.IsLevelUnlocked(_level))
                    {
                        SetCustomText(UITextsManager.Instance.GetTextMenu(UIIdMenuTexts.textKeysArray[(int)keyText]));
                        text.color = _unlockedColor;
                    }
                    else
                    {
                        SetCustomText(UITextsManager.Instance.GetTextMenu(UIIdMenuTexts.textKeysArray[54]));
                        text.color = _lockedColor;
                    }
                }
                SetFont();
            }
        }
    }
}
