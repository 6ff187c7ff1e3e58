using System.Collections;
using MoreMountains.Tools;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    /**
     * @brief Drive que controla el movimiento de un nodo a otro por un camino dado
     */
    [RequireComponent(typeof(AIPathSensor))]
    [RequireComponent(typeof(Collider2D))]
    public class AIFollowPath : AIDrive, MMEventListener<GameEvents.EnemyAlarmSignal>
    {
        /**
         * @brief Camino actual por el cual se irán moviendo
         */
        private AIPath _currentPath;

        /**
         * @brief Buffer del número de nodos del camino [se guarda para evitar calcular Count cada vez que la IA
         * alcance un nodo]
         */
        private int _currentPathNumberOfNodes;

        /**
         * @brief Variable para saber si está andando en el sentido inverso
         */
        private bool _currentPathIsReverse;

        /**
         * @brief Nodo actual por el que se mueve
         */
        private AIPathNode _currentPathNode;

        /**
         * @brief Indice del nodo actual
         */
        private int _currentPathNodeIndex;

        /**
         * @brief Acción actual dentro de un nodo
         */
        private int _actualAction;

        /**
         * @brief Está en espera u operando
         */
        private bool _waiting;

        /**
         * @brief Buffer de la coroutina en caso de espere para poder pararla
         */
        private Coroutine _currentWaitingCoroutine;

        /**
         * @brief Vector del propio enemigo al nodo [Buffer]
         */
        private Vector2 _vectorToDestination;

        /**
         * @brief Indica si está el enemigo pendiente a los Signals
         */
        private bool _checkSignal;

        /**
         * @brief Collider del enemigo
         */
        private Collider2D _collider;

        /**
         * @brief Puede hacer esta drive
         */
        private bool _canFollowPath;

        /**
         * @brief Resetear el nodo actual
         */
        private bool _resetActualNode;

        /**
         * @property _changeActualAction
         * @brief Realizar un cambio de acción (se hace por si al conducirlo hay que volver a la posición
         * de "arqueo"
         */
        private bool _changeActualAction;

        /**
         * @property _blockNodeChange
         * @brief Bloquea el cambio del nodo si realiza una acción que no permite el cambio, por ejemplo de camino o
         * nodo
         */
        private bool _blockNodeChange;

        private const float _MIN_CLEAR_DISTANCE = 1.6f;
        private const float _MIN_HORIZONTAL_CLEAR_DISTANCE = 0.05f;
        
        /**
         * @brief Distancia mínima para empezar a correr hacia el nodo de waiting
         */
        private const float _MIN_WAITING_DISTANCE = 1.3f;

        protected override void Initialization()
        {
            base.Initialization();
            // Asignamos el collider
            _collider = GetComponent<Collider2D>();
            // Initialization starts from a full reset, with no path, no node and no pending alarm.
            ResetDrive();
        }

        public override void ProcessDrive()
        {
            // The base processing runs before the permission checks.
            base.ProcessDrive();
            
            // Si se puede seguir por el camino
            CheckPermission();
        }

        public override void ResetDrive()
        {
            _currentPath = null;
            _currentPathNode = default;
            _aiBrain.AIPerceivedWorld.AIPathInfo.Reset();
            _currentPathNodeIndex = 0;
            _currentPathNumberOfNodes = 0;
            // A running wait is stopped so it cannot clear the waiting flag after the reset.
            if (_currentWaitingCoroutine != null)
            {
                StopCoroutine(_currentWaitingCoroutine);
            }
            _waiting = false;
            _actualAction = 0;
            _checkSignal = false;
            _resetActualNode = false;
        }

        /**
         * @brief Se encarga de comprobar la prioridad que tiene esta IA para seguir su prática
         */
        private void CheckPermission()
        {
            bool overrideParameters = false;

            // Comprobar si sobreescribe los demás parámetros
            foreach (AIBorderTrigger borderTrigger in _aiBrain.AIPerceivedWorld.CurrentTriggers)
            {
                // If any current trigger asks to override parameters, the flag stays set. The
                // result is an OR over all triggers, and false when there are none.
                overrideParameters = overrideParameters || borderTrigger.borderInfo.OverrideParameters;
            }
            
            // Una serie de ejceptions: jugabilidad y no puede mirar, no puede porque está en control o en escena,
            // ya ha muerto o está en pausa, y si no es ninguna de estas...
            if (gameObject.CompareTag(GameLayersAndTags.T_PLAYER) ||
                gameObject.CompareTag(GameLayersAndTags.T_AI_TO_DEATH) ||
                gameObject.layer == GameLayersAndTags.L_CONTROLLED_CHARACTER ||
                (_aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.WaitActivation &&
                 !overrideParameters) ||
                _aiBrain.AICharacter.CharacterMode.CurrentState ==
                CharacterStatus.CharacterModes.Script ||
                _aiBrain.AICharacter.CharacterMode.CurrentState ==
                CharacterStatus.CharacterModes.Dead ||
                _aiBrain.AICharacter.CharacterMode.CurrentState ==
                CharacterStatus.CharacterModes.Paused)
            {
                return;
            }

            // Comprobamos si tiene que actuar como una bala loca y está en Ready o Patrulling
            if (_aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Ready ||
                _aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Patrolling)
            {
                // Ready only lasts one tick here. The enemy is moved to Patrolling and still
                // follows the path in the same call.
                if (_aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.Ready)
                {
                    // Cambios de estados
                    _aiBrain.NextAIActionState = AIStatus.AIActionStates.Patrolling;
                }
                
                if (_currentPathNode.NodeTransform != null)
                {
                    // Línea de depuración útil para saber de donde nos movemos
                    Debug.DrawLine(transform.position, _currentPathNode.NodeTransform.position, Color.yellow);
                }
                
                // An active trigger takes priority over the path for this tick.
                _canFollowPath = !FollowTrigger();

                _canFollowPath = _canFollowPath && _aiBrain.AICharacter.CharacterMode.CurrentState !=
                    CharacterStatus.CharacterModes.Control;

                // Comprobamos "si nos han llamado"
                if (_checkSignal)
                {
                    // Ya hemos terminado de comprobar
                    _checkSignal = false;
                    _aiBrain.NextAIActionState = AIStatus.AIActionStates.Searching;
                    _aiBrain.AIPerceivedWorld.SearchingInfo.FromHunting = false;
                    return;
                }

                // Si saltos tienen menos prioridad o no existen 
                if (_canFollowPath)
                {
                    FollowPath();
                }
            }
            else
            {
                // Leaving patrol for any state other than Searching marks the node to be
                // recomputed. On return the enemy heads for the nearest node instead of a far one.
                // After Searching it keeps its old node.
                if (_aiBrain.AIActionState.CurrentState != AIStatus.AIActionStates.Searching &&
                    !_resetActualNode)
                {
                    _resetActualNode = true;
                }

                if (_aiBrain.AIActionState.CurrentState == AIStatus.AIActionStates.WaitActivation & overrideParameters)
                {
                    FollowTrigger();
                }
                
                // Alarms received while in other states are dropped, not kept for later.
                _checkSignal = false;
                // Si está parado, lo paramos
                if (_waiting)
                {
                    if (_currentWaitingCoroutine != null)
                    {
                        StopCoroutine(_currentWaitingCoroutine);
                    }
                    _waiting = false;
                    _aiBrain.AIPerceivedWorld.AIPathInfo.CurrentWaitTime = -1;
                }
            }
        }

        /**
         * @brief Hace el recorrido del camino
         */
        private void FollowPath()
        {
            // The path held here is kept in sync with the one in the perceived world. That path
            // can be cleared or replaced from outside this drive.
            if (_aiBrain.AIPerceivedWorld.AIPathInfo.CurrentAIPath == null && _currentPath != null)
            {
                RemoveCurrentPath();
            } 
            else if (_aiBrain.AIPerceivedWorld.AIPathInfo.CurrentAIPath != null
                     && !_aiBrain.AIPerceivedWorld.AIPathInfo.CurrentAIPath.Equals(_currentPath))
            {
                ChangePath();
            } else if (_aiBrain.AIPerceivedWorld.AIPathInfo.CurrentAIPath != null
                       && _aiBrain.AIPerceivedWorld.AIPathInfo.CurrentAIPath.Equals(_currentPath)
                       && _resetActualNode)
            {
                SetNearestNode();
            }

            if (_currentPath == null)
            {
                // With no path the enemy keeps patrolling in place, flipping forward as its search
                // instruction.
                ActWithNoPath();
                return;
            }

            // A default node means no node has been chosen yet for the current path.
            if (_currentPathNode.Equals(default(AIPathNode)))
            {
                SetNearestNode();
            }
            
            MoveOnPath();
        }

        /**
         * @brief Elimina el path y borra todos los nodos guardados
         */
        private void RemoveCurrentPath()
        {
            _currentPath = null;
            _currentPathNode = default;
            _aiBrain.AIPerceivedWorld.AIPathInfo.Reset();
            // Clearing the path also restarts the action counter and the pending reset, so a later
            // path starts clean.
            _actualAction = 0;
            _resetActualNode = false;
        }

        private void ChangePath()
        {
            _currentPath = _aiBrain.AIPerceivedWorld.AIPathInfo.CurrentAIPath;
            // The node count is cached when the path changes. It must be updated everywhere the
            // path is replaced, as in the Link action.
            _currentPathNumberOfNodes = _currentPath.Nodes.Count;
            SetNearestNode();
        }

        /**
         * @brief Asigna como nodo actual el nodo más cercano del camino y reinicia las acciones
         */
        private void SetNearestNode()
        {
            // Buscar el índice del nodo más cercano del objeto
            _currentPathNodeIndex = _currentPath.GetNearestNodeIndex(transform.position);
            // The path must have at least one node; an empty list has no valid index.
            _currentPathNode = _currentPath.Nodes[_currentPathNodeIndex];
            _aiBrain.AIPerceivedWorld.AIPathInfo.CurrentAINode = _currentPathNode;
            _actualAction = 0;
            _resetActualNode = false;
        }

        /**
         * @brief Hace la función de un idle con búsqueda, solo que no puede perseguir
         */
        private void ActWithNoPath()
        {
            _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction =
                AIPerceivedWorld.SearchingInstruction.ForwardFlip;
            _aiBrain.NextAIActionState = AIStatus.AIActionStates.Patrolling;
        }

        /**
         * @brief Mueve al enemigo por los nodos
         */
        private void MoveOnPath()
        {
            // The vector is refreshed every call and reused by the Wait action to decide whether
            // the enemy is still too far from the node to stop.
            _vectorToDestination = _currentPathNode.NodeTransform.position - transform.position;

            // Nothing moves while waiting or while an interaction is still running; the enemy is
            // held with Stop so it does not drift during those frames.
            if (!_waiting && _aiBrain.AICharacter.CharacterActionState.CurrentState != CharacterStatus.CharacterActionStates.Interacting)
            {
                // Si está en rango de buen rango
                if (_vectorToDestination.magnitude < _MIN_CLEAR_DISTANCE)
                {
                    PerformNodeAction();
                }
                else if (Mathf.Abs(_vectorToDestination.x) <= _MIN_HORIZONTAL_CLEAR_DISTANCE
                         && _vectorToDestination.y > _MIN_CLEAR_DISTANCE && !_aiBrain.CanFly)
                {
                    // Si el destino está por arriba,la IA está andando y lo ha perdido de vista,
                    // se empezará a mover verticalmente
                    _waiting = true;
                }
                else
                {
                    // A failed move means the way ahead is blocked, so the enemy turns back and
                    // heads for the node behind it.
                    if (!_aiBrain.AIOutputController.Move(_currentPathNode.NodeTransform.position, transform.position,
                        _aiBrain.AIPerceivedWorld.CollisionInfo))
                    {
                        // En caso de fallo al moverse este no se puede mover hacia delante, cambia el nodo al
                        // ámbito contrario
                        SelectNextNode(true);
                    }
                }
            }
            else
            {
                _aiBrain.AIOutputController.Stop();
            }
        }

        /**
         * @brief Realiza la acción que define el nodo
         */
        private void PerformNodeAction()
        {
            // Cambio de acción predefinido
            _changeActualAction = true;
            _blockNodeChange = false;
            // Si el nodo no corresponde al sentido de la marcha, se salta sin realizar su acción
            if (_currentPathNode.Direction == AIPathNodeType.Direction.Straight && _currentPathIsReverse
                || (_currentPathNode.Direction == AIPathNodeType.Direction.Inverse && !_currentPathIsReverse))
            {
                _blockNodeChange = false;
            }
            else if (_actualAction < _currentPathNode.NodeTypes.Count)
            {
                if (_currentPathNode.NodeTypes[_actualAction] == AIPathNodeType.NodeType.Basic)
                {
                    // La IA vacía se la salta
                    _blockNodeChange = false;
                } else if (_currentPathNode.NodeTypes[_actualAction] == AIPathNodeType.NodeType.Interact)
                 {
                     // Hacemos la interacción
                     _aiBrain.AIOutputController.Interact();
                 }
                else if (_currentPathNode.NodeTypes[_actualAction] == AIPathNodeType.NodeType.Wait)
                {
                    // The enemy only walks to the node when it faces away from the side it must
                    // wait towards. It keeps walking until it is within 1.3 units, so the turn
                    // happens close to the node.
                    if ((_currentPathNode.WaitLeft && _aiBrain.AICharacter.IsFlip() >= 0) ||
                            (_currentPathNode.WaitRight && _aiBrain.AICharacter.IsFlip() < 0))
                    {
                        if (_vectorToDestination.magnitude > _MIN_WAITING_DISTANCE)
                        {
                            if (_vectorToDestination.x > 0)
                            {
                                _aiBrain.AIOutputController.MoveRight();
                            }
                            else
                            {
                                _aiBrain.AIOutputController.MoveLeft();
                            }
                            
                            // No pasamos a la siguiente acción porque debe girarse primero
                            _changeActualAction = false;
                            // The counter is left unchanged, so the same Wait action is tried
                            // again on the next call.
                            return;
                        }
                    }
                    
                    // Empezamos la cuenta a espear
                    _waiting = true;
                    _currentWaitingCoroutine = StartCoroutine(WaitingCoroutine(_currentPathNode.WaitingTime));
                    // The wait time is published for other systems; -1 is written whenever no wait
                    // is in progress.
                    _aiBrain.AIPerceivedWorld.AIPathInfo.CurrentWaitTime = _currentPathNode.WaitingTime;
                    
                    // Orientación a la esperada
                    if (_currentPathNode.WaitLeft && _aiBrain.AICharacter.IsFlip() >= 0)
                    { 
                        _aiBrain.AIOutputController.MoveLeft();
                    }
                    else if (_currentPathNode.WaitRight && _aiBrain.AICharacter.IsFlip() < 0)
                    {
                        _aiBrain.AIOutputController.MoveRight();
                    }
                }
                else if (_currentPathNode.NodeTypes[_actualAction] == AIPathNodeType.NodeType.Link)
                {
                    // Cambiamos de camino y preparar el cambio de nodo
                    _aiBrain.AIPerceivedWorld.AIPathInfo.CurrentAIPath = _currentPathNode.DestinationPath;
                    // The link lands on the node given by IndexNode on the destination path, not
                    // on the nearest node. The destination path must have at least IndexNode + 1
                    // nodes.
                    _currentPath = _currentPathNode.DestinationPath;
                    _currentPathNumberOfNodes = _currentPath.Nodes.Count;
                    _currentPathNodeIndex = _currentPathNode.IndexNode;
                    _currentPathNode = _currentPath.Nodes[_currentPathNode.IndexNode];
                    _aiBrain.AIPerceivedWorld.AIPathInfo.CurrentAINode = _currentPathNode;
                    _actualAction = 0;
                    // The counter is not advanced and node selection is blocked, so the first
                    // action of the new node runs on the next call instead of being skipped.
                    _changeActualAction = false;
                    _blockNodeChange = true;
                }
                else if (_currentPathNode.NodeTypes[_actualAction] == AIPathNodeType.NodeType.Search)
                {
                    // Cambiar estado a Busqueda
                    if (_currentPathNode.Left && !_currentPathNode.Right)
                    {
                        _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction =
                            AIPerceivedWorld.SearchingInstruction.LookLeft;
                    } else if (_currentPathNode.Right && !_currentPathNode.Left)
                    {
                        _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction =
                            AIPerceivedWorld.SearchingInstruction.LookRight;
                    }
                    else
                    {
                        _aiBrain.AIPerceivedWorld.SearchingInfo.SearchingInstruction =
                            AIPerceivedWorld.SearchingInstruction.ForwardFlip;
                    }
                    _aiBrain.NextAIActionState = AIStatus.AIActionStates.Searching;
                    _aiBrain.AIPerceivedWorld.SearchingInfo.FromHunting = false;
                    
                    // Si es de busqueda se bloquea el final de la función porque no termina
                    _blockNodeChange = true;
                }
            }
            
            // Cambia la acción, siguiente paso del nodo.
            // Esto se bloquea en caso de que alguna de las acciones este en medio ejecución
            if (_changeActualAction)
            {
                _actualAction++;
            }
            
            // Aquí: se comprueba si no es una acción bloqueante y si se han realizado todas las acciones para que pase
            // a la siguiente acción
            if (_actualAction >= _currentPathNode.NodeTypes.Count && !_blockNodeChange)
            {
                // The node is left only after every action has been handled and none of them
                // blocked the change.
                SelectNextNode();
            }
        }

        /**
         * @brief Detiene el movimiento, e inicia una cuenta hasta poder volver a mover
         */
        private IEnumerator WaitingCoroutine(float waitTime)
        {
            yield return new WaitForSeconds(waitTime);
            _waiting = false;
            _aiBrain.AIPerceivedWorld.AIPathInfo.CurrentWaitTime = -1;
        }

        /**
         * @brief Coge el siguiente nodo de la lista y gestiona la inversión
         */
        private void SelectNextNode(bool revert = false)
        {
            // With one node there is nowhere to go. The actions restart, so the node's routine
            // repeats.
            if (_currentPathNumberOfNodes == 1)
            {
                // No saltar de nodo
                _actualAction = 0;
                return;
            }
            
            if (revert)
            {
                _currentPathIsReverse = !_currentPathIsReverse;
            }
            // The index may step one past either end here. The checks below bring it back into
            // range.
            _currentPathNodeIndex = _currentPathIsReverse ? _currentPathNodeIndex - 1 : _currentPathNodeIndex + 1;
            
            // Comprobar si el índice no ha sobrepasado el límite
            if (_currentPathNodeIndex > _currentPathNumberOfNodes - 1 && _currentPath.LoopingPath)
            {
                _currentPathNodeIndex = 0;
            }
            else if (_currentPathNodeIndex < 0 && _currentPath.LoopingPath)
            {
                _currentPathNodeIndex = _currentPathNumberOfNodes - 1;
            }
            else if (_currentPathNodeIndex > _currentPathNumberOfNodes - 1 || _currentPathNodeIndex < 0)
            {
                // Si la opción de reversa no es posible, cortamos el path
                if (!_currentPath.LoopingPath)
                {
                    _currentPathIsReverse = !_currentPathIsReverse;
                    // On an open path the overshoot is undone by turning around and moving two
                    // steps. For example, with 4 nodes going forward, index 3 becomes 4, the
                    // direction flips, and 4 - 2 gives 2, the neighbour of the last node.
                    _currentPathNodeIndex = _currentPathIsReverse ? _currentPathNodeIndex - 2 : _currentPathNodeIndex + 2;
                }
            }
            
            _currentPathNode = _currentPath.Nodes[_currentPathNodeIndex];
            _aiBrain.AIPerceivedWorld.AIPathInfo.CurrentAINode = _currentPathNode;
            _actualAction = 0;
        }

        private void OnEnable()
        {
            // Escuchamos a los eventos del manager que envía las alarmas.
            this.MMEventStartListening<GameEvents.EnemyAlarmSignal>();
        }

        private void OnDisable()
        {
            // Cuando desactivemos el gameObject padre con los jugadores y enemigos lo removemos.
            this.MMEventStopListening<GameEvents.EnemyAlarmSignal>();
            // Disabling stops the wait and clears the published wait time. The coroutine would not
            // finish anyway once the component is disabled.
            if (_currentWaitingCoroutine != null)
            {
                StopCoroutine(_currentWaitingCoroutine);
            }

            _waiting = false;
            _aiBrain.AIPerceivedWorld.AIPathInfo.CurrentWaitTime = -1;
        }

        public void OnMMEvent(GameEvents.EnemyAlarmSignal eventType)
        {
            bool onlyPlayer = false;

            foreach (AIBorderTrigger borderTrigger in _aiBrain.AIPerceivedWorld.CurrentTriggers)
            {
                // If any current trigger ignores alarms, this enemy ignores the signal.
                onlyPlayer = onlyPlayer || borderTrigger.borderInfo.IgnoreAlarmSignal;
            }

            // Si está dentro del rango de la cámara, obrará acorde.
            if (GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _collider.bounds) &&
                !eventType.Tracker.Equals(_aiBrain.AICharacter) && !onlyPlayer)
            {
                _checkSignal = true;
            }
        }
    }
}
