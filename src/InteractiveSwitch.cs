/*
 * Switch that shows its state by sprite colour, red when active and blue when inactive. When a
 * character activates it, it also plays a five-second scripted move of that character toward the
 * switch.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class InteractiveSwitch : InteractiveElement
    {
        SpriteRenderer sprite;

        protected override void LateInitialization()
        {
            base.LateInitialization();
            // Assigned after base.LateInitialization, which may already have toggled the switch;
            // ChangeColor therefore fetches the renderer itself while it is still null.
            sprite = GetComponent<SpriteRenderer>();
        }

        public override void Activate(Character activator)
        {
            ChangeColor();
            // The coroutine runs on this switch, so it stops if the switch's GameObject is
            // deactivated or the component destroyed before the five seconds end.
            StartCoroutine(Script(activator));
        }

        protected override void Activate()
        {
            ChangeColor();
        }

        private void ChangeColor()
        {
            Active = !Active;
            if (sprite == null)
            {
                sprite = GetComponent<SpriteRenderer>();
            }
            if (Active)
            {
                sprite.color = Color.red;
            }
            else
            {
                sprite.color = Color.blue;
            }
        }

        IEnumerator Script(Character activator)
        {
            activator.NextCharacterMode = CharacterStatus.CharacterModes.Script;
            float time = 0;
            float originalRotation = activator.transform.rotation.eulerAngles.z;
            // Mathf.Lerp clamps its factor to 0..1, so once time passes 1 the target position is
            // reached and held for the rest of the loop.
            while (time < 5)
            {
                float newX = Mathf.Lerp(activator.transform.position.x, transform.position.x, time);
                float newY = Mathf.Lerp(activator.transform.position.y, transform.position.y + 3, time);
                float newY2 = Mathf.Lerp(activator.transform.position.y, transform.position.y, time);
                float newRotationZ = activator.transform.rotation.eulerAngles.z;
                // Adds time*5 degrees to the current angle each frame, so the spin speeds up; at
                // time 2 a frame adds 10 degrees.
                newRotationZ += time * 5;
                activator.transform.position = new Vector3(newX, newY, newY2);
                activator.transform.eulerAngles = new Vector3(activator.transform.eulerAngles.x, activator.transform.eulerAngles.y, newRotationZ);

                time += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            // Restores the rotation saved before the loop and hands the character back to normal
            // control in the falling state.
            activator.transform.eulerAngles = new Vector3(activator.transform.eulerAngles.x, activator.transform.eulerAngles.y, originalRotation);
            activator.NextCharacterMode = CharacterStatus.CharacterModes.Normal;
            activator.NextCharacterState = CharacterStatus.CharacterActionStates.Falling;
        }
    }
}
