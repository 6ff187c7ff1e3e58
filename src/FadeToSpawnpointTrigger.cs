/*
 * Moves a character to a destination point while the screen is faded to white, and switches the
 * active Cinemachine camera there. When a collider on a layer in the activation mask enters, it
 * starts the fade coroutine and, optionally, a second coroutine that returns the character to
 * normal mode after a delay. The fade coroutine fades to white and sets the character's next mode
 * to script, then waits until that mode is applied. It then teleports the character and any drive
 * gun companion, retargets and activates the new camera, and fades back in. Both coroutines share
 * one cached end-of-frame wait object.
 */
using Cinemachine;
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class FadeToSpawnpointTrigger : MonoBehaviour
    {
        [SerializeField] private Transform _destinationTransform;
        [SerializeField] public CinemachineVirtualCamera NewVirtualCamera;

        [SerializeField] private LayerMask _activationMask;

        [Space]
        [SerializeField]
        [Tooltip("If False, the camera stops to follow its target when the fade out effect starts.")]
        private bool _followTargetOutOfCamera = true;
        [SerializeField][Min(0f)][Tooltip("The duration of fade out effect. The character goes in script mode at the end of the fade out effect.")] private float _fadeOutTime = 0.5f;
        [SerializeField][Min(0f)][Tooltip("The duration of fade in effect.")] private float _fadeInTime = 0.5f;
        [Space]
        [Space]
        [SerializeField][Min(0f)][Tooltip("A delay on the start of the fade out time.")] private float _delayOnStart;
        [SerializeField][Min(0f)][Tooltip("The fade in effect delay; the camera remains with the white screen during this time.")] private float _delayFadeIn;

        [Space]
        [SerializeField][Tooltip("If True, the character returns in normal mode.")] private bool _returnToNormal = true;
        [SerializeField][Tooltip("The time to returns in normal mode after the character is script mode. If the character is already in script mode when the script starts, this time is from the start of the script (ignoring all other delays).")] private float _timeToReturnNormalMode = 10;

        private WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();

        public void ActivateTrigger(Character other)
        {
            StartCoroutine(FadeToSpawnpointCoroutine(other));
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // This is a bit test on the layer mask: a character on layer 8 passes only if bit 256
            // is set in _activationMask. Nothing happens while no GameManager instance exists.
            if ((_activationMask & (1 << other.gameObject.layer)) > 0 && GameManager.Instance != null)
            {
                Debug.Log(gameObject.name);
                StartCoroutine(FadeToSpawnpointCoroutine(other.GetComponent<Character>()));
                if (_returnToNormal)
                {
                    // Only collider entry starts this coroutine; ActivateTrigger runs the fade
                    // alone.
                    StartCoroutine(ReturnToNormalCoroutine(other.GetComponent<Character>()));
                }
            }
        }

        private IEnumerator FadeToSpawnpointCoroutine(Character character)
        {
            // Counts the time spent after the fade out, so the white-screen hold below can
            // subtract it.
            float timerDelayFadeIn = 0;

            
            if (_delayOnStart > 0)
            {
                yield return new WaitForSeconds(_delayOnStart);
            }

            UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeToColor, Color.white, _fadeOutTime);
            if (!_followTargetOutOfCamera)
            {
                GameEvents.StopFollowingTargetOnCamera.Trigger();
            }
            yield return new WaitForSeconds(_fadeOutTime);

            character.NextCharacterMode = CharacterStatus.CharacterModes.Script;
            // The mode switch is only requested, so the teleport waits until the character has
            // actually entered script mode.
            while (character.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Script)
            {
                timerDelayFadeIn += Time.deltaTime;
                yield return _waitForEndOfFrame;
            }

            if (character.GetEquipment() is DriveGunEquipment)
            {
                ((DriveGunEquipment)character.GetEquipment()).TeleportCompanionWithCharacter(_destinationTransform.position);
            }

            character.transform.position = _destinationTransform.position;

            timerDelayFadeIn += Time.deltaTime;
            yield return _waitForEndOfFrame;

            //If the next cinemachine stats outside the map..
            NewVirtualCamera.GetComponent<CameraBaseController>().FollowTargetOnPosition(character.transform.position, false);

            //Set to active the next cinemachine camera.
            if (CameraManager.Instance.CameraMain.GetComponent<CinemachineBrain>())
            {
                // Lowering the current live camera before raising the new one hands control to
                // NewVirtualCamera.
                CameraManager.Instance.CameraMain.GetComponent<CinemachineBrain>().ActiveVirtualCamera.Priority = CameraPriorityConstants.DISABLED;
            }

            NewVirtualCamera.Priority = CameraPriorityConstants.ACTIVE;

            // Keeps the screen white for at least _delayFadeIn after the fade out. With a delay of
            // 1 s and 0.3 s already spent waiting, it waits 0.7 s more; if the time spent already
            // exceeds the delay, the fade in starts at once.
            if (timerDelayFadeIn < _delayFadeIn)
            {
                yield return new WaitForSeconds(_delayFadeIn - timerDelayFadeIn);
            }

            //Start the fade in effect.
            UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeFromColor, Color.white, _fadeInTime);
            if (!_followTargetOutOfCamera)
            {
                GameEvents.StartFollowingTargetOnCamera.Trigger();
            }
        }

        private IEnumerator ReturnToNormalCoroutine(Character character)
        {
            // If the character is already in script mode, this loop exits at once, so the timer
            // below counts from trigger entry rather than from the end of the fade.
            while(character.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Script)
            {
                yield return _waitForEndOfFrame;
            }

            yield return new WaitForSeconds(_timeToReturnNormalMode);
            character.NextCharacterMode = CharacterStatus.CharacterModes.Normal;
        }
    }
}
