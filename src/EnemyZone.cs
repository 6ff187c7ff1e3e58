/*
 * Switches a fixed list of enemies on and off when a player enters or leaves this 2D trigger. An
 * entry from a playable or controlled character, while the game is in Play or Loading, enables
 * every listed enemy. Leaving with a playable character during Play disables them, either at once
 * or after _timeToDisable seconds. _state makes enabling and disabling run only on a change
 * between the two states. A LoadGame event for all scenes re-enables an already active zone after
 * two frame ends. Until that happens, player entries are ignored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.Tools;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Class that handles the activation and deactivation of the enemies
    /// </summary>
    public class EnemyZone : MonoBehaviour, MMEventListener<GameEvents.LoadGame>
    {
        /// <summary>
        /// Enemy struct that contains at least a spawner or the AI
        /// </summary>
        [Serializable]
        public struct Enemy
        {
            [HideInInspector]
            public int TypeChosen;
            [HideInInspector]
            public Character EnemyCharacter;
            [HideInInspector]
            public EnemySpawner Spawner;
            [HideInInspector]
            public EnemyCreatorEngine EnemyCreator;

            /// <summary>
            /// Unlike the other kinds, this one is spawned when enabled and reset without respawn
            /// when disabled, rather than toggled with SetActive.
            /// </summary>
            [HideInInspector]
            public DarkLightSpawnerV2 DarkLight;
        }

        /// <summary>
        /// Active means EnableEnemies has run and DisableEnemies has not run since.
        /// </summary>
        public enum State
        {
            Active,
            NotActive
        }

        /// <summary>
        /// Enable, disable and gizmos act only on the first non-null reference of each entry,
        /// checked in the order character, spawner, creator, DarkLight. ContainsEnemy checks the
        /// first three of them.
        /// </summary>
        [SerializeField, HideInInspector] private List<Enemy> _enemies = new List<Enemy>(); /*!< The list that contains characters, enemy spawners and all the other types of enemies. */
        private State _state; /*!< The state of this object*/
        /// <summary>
        /// A value of zero skips the coroutine and disables the enemies as soon as the player
        /// leaves.
        /// </summary>
        [SerializeField, Min(0f)] private float _timeToDisable = 1.5f; /*!< Delay for the disabling of the enemies*/

        /// <summary>
        /// Non-null while the post-load enable is pending. OnTriggerEnter2D checks it and does not
        /// enable the zone during that time.
        /// </summary>
        private Coroutine _enableOnLoadCoroutine;
        private Coroutine _disableCoroutine;


        #region Unity Methods

        private void Start()
        {
            // Active is the enum's first value and so the field's default. Setting NotActive here
            // makes the first player entry run EnableEnemies.
            _state = State.NotActive;
            _enableOnLoadCoroutine = null;
        }

        private void OnEnable()
        {
            // Paired with the unsubscribe in OnDisable, so a disabled zone gets no LoadGame
            // events.
            this.MMEventStartListening<GameEvents.LoadGame>();
        }

        private void OnDisable()
        {
            this.MMEventStopListening<GameEvents.LoadGame>();
        }


        #endregion

        #region Collider Methods
        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER ||
                collision.gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER)
            {
                if (GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Play ||
                   GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Loading)
                {
                    // A dead player does not reopen the zone.
                    if (collision.gameObject.GetComponent<Character>().CharacterMode.CurrentState != CharacterStatus.CharacterModes.Dead
                        && _enableOnLoadCoroutine == null)
                    {
                        //Stop disable coroutine (probably we are move between different zones)
                        if (_disableCoroutine != null)
                        {
                            // A player who leaves and comes back before the delay ends cancels the
                            // pending disable. The zone is then still Active, so EnableEnemies
                            // does nothing and the enemies stay on.
                            StopCoroutine(_disableCoroutine);
                        }

                        EnableEnemies();
                        // Returning here skips the AI-character check below, which cannot match on
                        // a player layer anyway.
                        return;
                    }
                }
            }

            // An AI character that enters an already active zone, belongs to it and is inactive is
            // activated on its own. An enemy spawned after the zone was enabled is one such case.
            if (_state == State.Active
                && collision.gameObject.layer == GameLayersAndTags.L_AI_CHARACTER)
            {
                if (ContainsEnemy(collision.gameObject.GetComponent<Character>()) && !collision.gameObject.GetComponent<Character>().IsActive())
                {
                    if (GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Play ||
                                       GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Loading)
                    {
                        if (collision.gameObject.GetComponent<Character>().CharacterMode.CurrentState != CharacterStatus.CharacterModes.Dead)
                        {
                            collision.gameObject.GetComponent<Character>().SetActive();
                        }
                    }
                }
            }

        }


        private void OnTriggerExit2D(Collider2D collision)
        {
            // Only the playable layer is checked here. A controlled character leaving does not
            // start a disable.
            if (collision.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER)
            {
                if (GameManager.Instance.GameState.CurrentState == GameStatus.GameStates.Play &&
                    collision.gameObject.GetComponent<Character>().CharacterMode.CurrentState != CharacterStatus.CharacterModes.Dead)
                {
                    if (_disableCoroutine != null)
                    {
                        // Restarts the delay, so only the last exit's countdown runs.
                        StopCoroutine(_disableCoroutine);
                    }
                    if (_timeToDisable == 0f)
                    {
                        DisableEnemies();
                    }
                    else
                    {
                        _disableCoroutine = StartCoroutine(DisableEnemiesWithDelay());
                    }

                }
            }
        }


        #endregion

        /* Event that handles the load game -> enable the enemies*/
        public virtual void OnMMEvent(GameEvents.LoadGame eventType)
        {
            //This level, at start
            if (_state == State.Active && eventType.PathScene.Equals(""))
            {
                // Runs only when the zone was already active and the load targets all scenes,
                // marked by an empty PathScene.
                _enableOnLoadCoroutine = StartCoroutine(EnableEnemiesFirstTimeWithDelay());
            }

        }

        #region Activation Methods
        /// <summary>
        /// Does nothing if the zone is already active, so repeated entries don't re-enable enemies.
        /// </summary>
        private void EnableEnemies()
        {
            if (_state == State.NotActive)
            {
                foreach (Enemy enemy in _enemies)
                {
                    EnableEnemy(enemy);
                }

                _state = State.Active;
            }
        }

        private void DisableEnemies()
        {
            if (_state == State.Active)
            {
                foreach (Enemy enemy in _enemies)
                {
                    DisableEnemy(enemy);
                }

                _state = State.NotActive;
            }
        }

        /// <summary>
        /// Spawner and creator entries are touched only if they have a live instance and report
        /// Spawned. A DarkLight entry is reset with respawn off.
        /// </summary>
        private void DisableEnemy(Enemy enemy)
        {
            if (enemy.EnemyCharacter != null)
            {
                enemy.EnemyCharacter.SetNotActive();
            }
            else if (enemy.Spawner != null)
            {
                if (enemy.Spawner.GetCurrentObjectInstance() != null && enemy.Spawner.Spawned)
                {
                    enemy.Spawner.GetCurrentObjectInstance().GetComponent<Character>().SetNotActive();
                }
            }
            else if (enemy.EnemyCreator != null)
            {
                if (enemy.EnemyCreator.GetCurrentObjectInstance() != null && enemy.EnemyCreator.Spawned)
                {
                    enemy.EnemyCreator.GetCurrentObjectInstance().GetComponent<Character>().SetNotActive();
                }
            }
            else if (enemy.DarkLight != null)
            {
                if (enemy.DarkLight.IsSpawned())
                {
                    enemy.DarkLight.ResetDarkLightAgent(respawn: false);
                }
            }
        }

        /// <summary>
        /// A character whose mode is still None is started with PlayCharacter before SetActive. A
        /// spawner or creator with no current instance is skipped. A DarkLight entry is spawned
        /// only if it isn't already.
        /// </summary>
        private void EnableEnemy(Enemy enemy)
        {
            if (enemy.EnemyCharacter != null)
            {
                if (enemy.EnemyCharacter.CharacterMode.CurrentState == CharacterStatus.CharacterModes.None)
                {
                    enemy.EnemyCharacter.PlayCharacter();
                }

                enemy.EnemyCharacter.SetActive();
            }
            else if (enemy.Spawner != null)
            {
                if (enemy.Spawner.GetCurrentObjectInstance() != null)
                {
                    if (enemy.Spawner.GetCurrentObjectInstance().GetComponent<Character>().CharacterMode.CurrentState == CharacterStatus.CharacterModes.None)
                    {
                        enemy.Spawner.GetCurrentObjectInstance().GetComponent<Character>().PlayCharacter();
                    }

                    enemy.Spawner.GetCurrentObjectInstance().GetComponent<Character>().SetActive();
                }
            }
            else if (enemy.EnemyCreator != null)
            {
                if (enemy.EnemyCreator.GetCurrentObjectInstance() != null)
                {
                    if (enemy.EnemyCreator.GetCurrentObjectInstance().GetComponent<Character>().CharacterMode.CurrentState == CharacterStatus.CharacterModes.None)
                    {
                        enemy.EnemyCreator.GetCurrentObjectInstance().GetComponent<Character>().PlayCharacter();
                    }

                    enemy.EnemyCreator.GetCurrentObjectInstance().GetComponent<Character>().SetActive();
                }
            }
            else if (enemy.DarkLight != null)
            {
                if (!enemy.DarkLight.IsSpawned())
                {
                    enemy.DarkLight.SpawnObject();
                }
            }
        }

        /* Coroutines that has the goal to have at least one frame delay while loading the level*/
        private IEnumerator EnableEnemiesFirstTimeWithDelay()
        {
            // Two frame ends pass before the enemies are enabled.
            yield return new WaitForEndOfFrame();

            yield return new WaitForEndOfFrame();

            // Calls EnableEnemy directly, so _state is neither checked nor changed here.
            foreach (Enemy enemy in _enemies)
            {
                EnableEnemy(enemy);
            }
            // Clearing this lets player entries enable the zone again.
            _enableOnLoadCoroutine = null;
        }

        /* Disable enemies with delay*/
        private IEnumerator DisableEnemiesWithDelay()
        {
            yield return new WaitForSeconds(_timeToDisable);

            DisableEnemies();
            // Cleared so a later exit knows no countdown is pending.
            _disableCoroutine = null;
        }

        #endregion

        #region Util Methods
        /// <summary>
        /// A direct character matches by CharacterID. A spawner or creator entry matches when its
        /// SpawnerUUID equals the ID stored on the character by EnemySpawner.SpawnObject. For
        /// example, an enemy spawned by a listed spawner carries that spawner's UUID and matches.
        /// DarkLight entries never match.
        /// </summary>
        private bool ContainsEnemy(Character enemyCharacter)
        {
            foreach (Enemy enemy in _enemies)
            {
                if (enemy.EnemyCharacter != null)
                {
                    if (enemy.EnemyCharacter.CharacterID.Equals(enemyCharacter.CharacterID))
                    {
                        return true;
                    }
                }
                if (enemy.Spawner != null)
                {
                    if (enemy.Spawner.SpawnerUUID.Equals(enemyCharacter.EnemySpawnerID))
                    {
                        return true;
                    }
                }
                if (enemy.EnemyCreator != null)
                {
                    if (enemy.EnemyCreator.SpawnerUUID.Equals(enemyCharacter.EnemySpawnerID))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        void OnDrawGizmos()
        {
            Gizmos.color = Color.white;
            // Draws a white line from the zone to each entry's object, using the same
            // first-non-null order as enable and disable.
            foreach (Enemy enemy in _enemies)
            {
                if (enemy.EnemyCharacter != null)
                {
                    Gizmos.DrawLine(this.transform.position, enemy.EnemyCharacter.transform.position);
                }
                else if (enemy.Spawner != null)
                {
                    Gizmos.DrawLine(this.transform.position, enemy.Spawner.transform.position);
                }
                else if (enemy.EnemyCreator != null)
                {
                    Gizmos.DrawLine(this.transform.position, enemy.EnemyCreator.transform.position);
                }
                else if(enemy.DarkLight != null)
                {
                    Gizmos.DrawLine(this.transform.position, enemy.DarkLight.transform.position);
                }
            }
        }

        #endregion

    }
}
