/*
 * Draws an IMGUI text overlay of play statistics while the game is in its Play state, in up to
 * three sections (current level, campaign, general) switched by the serialized flags. Level
 * counters go through AddStatsToText, which shows a rise as "old + delta" for a delay and then
 * folds the delta into the shown value; the paired temp fields and timers carry that state between
 * OnGUI calls. The campaign and general sections print, as they are, the values GameManager fills
 * into the shared _stats. A rise in torero jumps also shows a floating "+ n" label above the
 * player.
 */
using UnityEngine;
using TMPro;

namespace SelveRa.EvbeLia
{
    public class StatsDisplay : MonoBehaviour
    {
        [SerializeField] private bool _showLevelStatistics = true;
        [SerializeField] private bool _showCampaignStatistics = true;
        [SerializeField] private bool _showGeneralStatistics = true;
        [SerializeField] private TMP_FontAsset _font;

        /// <summary>
        /// The "1" fields are the base value on screen; a live value above it is shown as the base
        /// plus a delta until the delay ends.
        /// </summary>
        private int _tempDeath1;
        private int _tempKills1;
        private int _tempEnemiesFreed1;
        private int _tempControlledEnemies1;
        private int _tempAbsorbedBullets1;
        private int _tempReleasedBullets1;
        private int _tempAlternativeFires1;
        private int _tempToreroJumps1;

        /// <summary>
        /// The "2" fields are the live value seen on the previous pass; a difference means the stat
        /// changed, and its timer restarts.
        /// </summary>
        private int _tempDeath2;
        private int _tempKills2;
        private int _tempEnemiesFreed2;
        private int _tempControlledEnemies2;
        private int _tempAbsorbedBullets2;
        private int _tempReleasedBullets2;
        private int _tempAlternativeFires2;
        private int _tempToreroJumps2;

        //Timers
        private float _timerDeath;
        /// <summary>
        /// Each timer counts the seconds since its stat last changed and is advanced at most once
        /// per frame.
        /// </summary>
        private float _timerKills;
        private float _timerEnemiesFreed;
        private float _timerControlledEnemies;
        private float _timerAbsorbedBullets;
        private float _timerReleasedBullets;
        private float _timerAlternativeFires;
        private float _timerToreroJumps;

        /// <summary>
        /// Seconds a pending delta stays on screen; also used as the width and height of the torero
        /// jump label rect.
        /// </summary>
        private const float _DELAY_UPLOAD = 10f;
        /// <summary>
        /// OnGUI runs more than once per frame, so the frame of the last pass lets AddStatsToText
        /// add deltaTime only on the first pass of a frame.
        /// </summary>
        private int _lastFrame = 0;

        private Vector2 _toreroJumpsCountPosition;
        private GUIStyle _style;
        private Rect _rect;
        private Rect _rectToreroJump;
        private string _text;
        private GeneralSave.GameStatistics _stats;

        private void Start()
        {
            // Top-left corner at 20, 20, full screen width, and a height of 2% of the screen
            // height using integer division; a 1080 px screen gives 2160 / 100 = 21.
            _rect = new Rect(20, 20, Screen.width, Screen.height * 2 / 100);
            _rectToreroJump = _rect;

            _style = new GUIStyle();
            // GUIStyle takes a plain Font, so the source font of the TMP asset is used.
            _style.font = _font.sourceFontFile;
            _style.alignment = TextAnchor.UpperLeft;
            _style.fontSize = Screen.height * 2 / 100;
            _style.normal.textColor = new Color(1, 1, 1, 1);
        }

        private void OnGUI()
        {
            // Nothing is drawn outside Play or when all three sections are off.
            if (GameManager.Instance.GameState.CurrentState != GameStatus.GameStates.Play || (!_showLevelStatistics && !_showCampaignStatistics && !_showGeneralStatistics))
            {
                return;
            }

            _text = "";
            _stats = new GeneralSave.GameStatistics();
            if (_showLevelStatistics)
            {
                _text += "Level statistics";

                if (LevelManager.Instance != null)
                {
                    _stats = LevelManager.Instance.TempStats;

                    if (_tempToreroJumps2 != _stats.ToreroJumps)
                    {
                        // When the jump count changes, the label moves 200 px above the player's
                        // screen point; screen y grows upward but GUI y grows downward, so the
                        // rect uses Screen.height minus y.
                        _toreroJumpsCountPosition = Camera.main.WorldToScreenPoint(LevelManager.Instance.PlayerInstance.transform.position);
                        _toreroJumpsCountPosition.y += 200f;
                        _rectToreroJump = new Rect(_toreroJumpsCountPosition.x, Screen.height - _toreroJumpsCountPosition.y, _DELAY_UPLOAD, _DELAY_UPLOAD);
                    }

                    // Time and distance skip the delayed delta and are printed with one decimal,
                    // so 12.345 shows as 12.3.
                    _text += "\nTime: " + string.Format("{0:0.0}", _stats.TotalTime);

                    AddStatsToText(_stats.Deaths, ref _tempDeath1, ref _tempDeath2, ref _timerDeath, "\nDeath: ", ref _text);
                    AddStatsToText(_stats.Kills, ref _tempKills1, ref _tempKills2, ref _timerKills, "\nKills: ", ref _text);
                    AddStatsToText(_stats.EnemiesFreed, ref _tempEnemiesFreed1, ref _tempEnemiesFreed2, ref _timerEnemiesFreed, "\nEnemies freed: ", ref _text);
                    AddStatsToText(_stats.ControlledEnemies, ref _tempControlledEnemies1, ref _tempControlledEnemies2, ref _timerControlledEnemies, "\nControlled enemies: ", ref _text);

                    _text += "\nDistance traveled: " + string.Format("{0:0.0}", _stats.TotalDistance);

                    AddStatsToText(_stats.AbsorbedBullets, ref _tempAbsorbedBullets1, ref _tempAbsorbedBullets2, ref _timerAbsorbedBullets, "\nAbsorbed bullets: ", ref _text);
                    AddStatsToText(_stats.ReleasedBullets, ref _tempReleasedBullets1, ref _tempReleasedBullets2, ref _timerReleasedBullets, "\nReleased bullets: ", ref _text);
                    AddStatsToText(_stats.AlternativeFires, ref _tempAlternativeFires1, ref _tempAlternativeFires2, ref _timerAlternativeFires, "\nAlternative fires: ", ref _text);
                    AddStatsToText(_stats.ToreroJumps, ref _tempToreroJumps1, ref _tempToreroJumps2, ref _timerToreroJumps, "\nTorero jumps: ", ref _text);

                    // Drawn while AddStatsToText still holds the jump base below the live count,
                    // so the label disappears together with the delta once the delay ends.
                    if (_tempToreroJumps1 < _stats.ToreroJumps)
                    {
                        GUI.Label(_rectToreroJump, "+ " + (_stats.ToreroJumps - _tempToreroJumps1).ToString(), _style);
                    }
                }
            }

            if (_showCampaignStatistics)
            {
                // These getters fill _stats by ref; a false return leaves the whole section,
                // heading included, out of the text.
                if (GameManager.Instance.GetCampaignStats(ref _stats))
                {
                    _text += "\n\nCampaign statistics";
                    if (GameManager.Instance != null)
                    {
                        _text += "\nTime: " + string.Format("{0:0.0}", _stats.TotalTime);
                        _text += "\nDeath: " + _stats.Deaths;
                        _text += "\nKills: " + _stats.Kills;
                        _text += "\nEnemies freed: " + _stats.EnemiesFreed;
                        _text += "\nControlled enemies: " + _stats.ControlledEnemies;
                        _text += "\nDistance traveled: " + string.Format("{0:0.0}", _stats.TotalDistance);
                        _text += "\nAbsorbed bullets:" + _stats.AbsorbedBullets;
                        _text += "\nReleased bullets:" + _stats.ReleasedBullets;
                        _text += "\nAlternative fires:" + _stats.AlternativeFires;
                        _text += "\nTorero jumps:" + _stats.ToreroJumps;
                    }
                }
            }

            if (_showGeneralStatistics)
            {
                if (GameManager.Instance.GetGeneralStats(ref _stats))
                {
                    _text += "\n\nGeneral statistics";
                    if (GameManager.Instance != null)
                    {
                        _text += "\nTime: " + string.Format("{0:0.0}", _stats.TotalTime);
                        _text += "\nDeath: " + _stats.Deaths;
                        _text += "\nKills: " + _stats.Kills;
                        _text += "\nEnemies freed: " + _stats.EnemiesFreed;
                        _text += "\nControlled enemies: " + _stats.ControlledEnemies;
                        _text += "\nDistance traveled: " + string.Format("{0:0.0}", _stats.TotalDistance);
                        _text += "\nAbsorbed bullets:" + _stats.AbsorbedBullets;
                        _text += "\nReleased bullets:" + _stats.ReleasedBullets;
                        _text += "\nAlternative fires:" + _stats.AlternativeFires;
                        _text += "\nTorero jumps:" + _stats.ToreroJumps;
                    }
                }
            }

            GUI.Label(_rect, _text, _style);

            _lastFrame = Time.frameCount;
        }

        /// <summary>
        /// Appends one stat line and advances its delayed delta. Trace with a base of 3: the stat
        /// becomes 5, so the previous value updates to 5 and the timer resets, and the line reads
        /// "3 + 2" until the timer reaches 10 s; then the base becomes 5 and the line reads "5". A
        /// further rise during the wait restarts the timer and widens the delta. A value that drops
        /// below the base is shown at once and becomes the new base.
        /// </summary>
        private void AddStatsToText(int originalStat, ref int tempStat1, ref int tempStat2, ref float timer , string label, ref string text)
        {
            if (tempStat2 != originalStat)
            {
                tempStat2 = originalStat;
                timer = 0;
            }

            if (originalStat > tempStat1)
            {
                if (timer < _DELAY_UPLOAD)
                {
                    text += label + tempStat1 + " + " + (originalStat - tempStat1).ToString();
                    // Only the first pass of a frame finds a frame count different from
                    // _lastFrame, which the previous frame's last pass set.
                    if (Time.frameCount != _lastFrame)
                    {
                        timer += Time.deltaTime;                        
                    }
                }
                else
                {
                    timer = 0;
                    tempStat1 = originalStat;
                    text += label + originalStat;
                }
            }
            else
            {
                text += label + originalStat;
                if (tempStat1 > originalStat)
                {
                    tempStat1 = originalStat;
                }
            }
        }
    }


}
