/*
 * Builds tutorial trigger zones by hand around the grounded player's spawn and drives the player
 * with simulated key and gamepad presses. While the player is inside, the prompt must show; the
 * tests check that it moves under the UI canvas, takes the current device's glyph and text, and is
 * hidden again when the player leaves or when an external hide cue fires. A one-shot zone must
 * record its tutorial as played, and the next level start must leave its collider disabled.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using TMPro;
using UnityEngine.UI;
using Xunit;
using static Host.MasterScene;

namespace SelveRa.EvbeLia.Tests
{
    /// <summary>J26 tutorials: a trigger zone in the level shows its prompt through the UIManager.</summary>
    public class TutorialTests : GameTest
    {
        [Fact]
        public void PromptShowsWhileInsideOnceAndFollowsTheDevice()
        {
            Boot();
            Prefabs.UsePlayerPrefabOnGround();
            // The level's first checkpoint, at the spawn.
            GameObject checkpoint = new GameObject("Checkpoint");
            checkpoint.SetActive(false);
            checkpoint.AddComponent<BoxCollider2D>().isTrigger = true;
            checkpoint.AddComponent<UUID>();
            SaveGameTrigger save = checkpoint.AddComponent<SaveGameTrigger>();
            // Only bodies on the playable character layer activate the checkpoint.
            Set(save, "_activationMask", (LayerMask)(1 << GameLayersAndTags.L_PLAYABLE_CHARACTER));
            Set(save, "_icon", checkpoint.AddComponent<SpriteRenderer>());
            checkpoint.SetActive(true);
            // The level's tutorial zone (WhenIn / Show, one-shot) around the player's spawn, with its prompt.
            GameObject zone = new GameObject("TutorialJump");
            zone.SetActive(false);
            // A 4 by 4 box centred at (6, 1) lies to the right of the spawn, so the player must
            // walk right to reach it.
            zone.transform.position = new Vector3(6f, 1f, 0f);
            BoxCollider2D box = zone.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = new Vector2(4f, 4f);
            TutorialTrigger trigger = zone.AddComponent<TutorialTrigger>();
            GameObject prompt = new GameObject("Prompt");
            prompt.transform.SetParent(zone.transform, false);
            Image glyph = new GameObject("Glyph").AddComponent<Image>();
            glyph.transform.SetParent(prompt.transform, false);
            TextMeshProUGUI label = new GameObject("Label").AddComponent<TextMeshProUGUI>();
            label.transform.SetParent(prompt.transform, false);
            TutorialDeviceButton button = prompt.AddComponent<TutorialDeviceButton>();
            Sprite keyboard = Sprite.CreatePlaceholder("space"), xbox = Sprite.CreatePlaceholder("A");
            Set(button, "_tutorialImage", glyph); Set(button, "_tutorialText", label);
            Set(button, "_keyboardImage", keyboard); Set(button, "_keyboardText", "Space");
            Set(button, "_xboxImage", xbox); Set(button, "XboxText", "A");
            Set(trigger, "_ID", SettingsStatus.TutorialID.Interact);
            Set(trigger, "_tutorialUIGeneral", prompt);
            // The _event field is found by reflection and value 2 is set through Enum.ToObject on
            // the field's own type, so the test needs no name for that enum type.
            var when = typeof(TutorialTrigger).GetField("_event", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            when.SetValue(trigger, System.Enum.ToObject(when.FieldType, 2));   // WhenIn
            // One-shot: once shown and left, the zone must not fire again.
            Set(trigger, "_disposable", true);
            Set(trigger, "_playerMask", (LayerMask)(1 << GameLayersAndTags.L_PLAYABLE_CHARACTER));
            zone.SetActive(true);

            Play();
            // The prompt starts hidden until the player enters.
            Assert.False(prompt.activeSelf);
            // Holding D walks the player right into the zone; the test allows up to 300 frames.
            InputSystem.Press("<Keyboard>/d");
            RunUntil(() => prompt.activeSelf, 300);
            InputSystem.Release("<Keyboard>/d");
            // While shown, the prompt is moved under the UIManager's canvas, found even if that
            // canvas is inactive.
            Assert.Same(UIManager.Instance.GetComponentInChildren<Canvas>(true).transform, prompt.transform.parent);
            // With only a keyboard in use, the keyboard text is shown.
            Assert.Equal("Space", label.text);

            // A gamepad press turns the glyph into the pad's.
            InputSystem.AddDevice<Gamepad>("XInputControllerWindows");
            InputSystem.Press("<Gamepad>/buttonSouth");
            RunUntil(() => label.text == "A", 30);
            Assert.Same(xbox, glyph.sprite);

            // Walking out hides it and remembers it in the level save; the next start keeps it off.
            InputSystem.Release("<Gamepad>/buttonSouth");
            // Walking on to the right leaves the zone; the test allows up to 600 frames.
            InputSystem.Press("<Keyboard>/d");
            RunUntil(() => !prompt.activeSelf, 600);
            // On hiding, the prompt goes back under the zone.
            Assert.Same(zone.transform, prompt.transform.parent);
            Assert.True(GameManager.Instance.IsTutorialPlayed((int)SettingsStatus.TutorialID.Interact));
            // A new start must turn off the played zone's collider so it cannot show the prompt
            // again.
            LevelManager.Instance.StartGame();
            Assert.False(box.enabled);
        }

        [Fact]
        public void APromptShownInsideFadesOutWhenItsHideCueComes()
        {
            Boot();
            Prefabs.UsePlayerPrefabOnGround();
            // A tutorial zone (OnEnter / Show) around the player's spawn whose prompt the level hides on a cue.
            GameObject zone = new GameObject("TutorialCue");
            // This zone stays at the origin around the spawn, so the prompt is expected without
            // moving the player.
            zone.SetActive(false);
            BoxCollider2D box = zone.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = new Vector2(4f, 4f);
            HiddenOnCue trigger = zone.AddComponent<HiddenOnCue>();
            GameObject prompt = new GameObject("Prompt");
            prompt.transform.SetParent(zone.transform, false);
            Image glyph = new GameObject("Glyph").AddComponent<Image>();
            glyph.transform.SetParent(prompt.transform, false);
            Set(trigger, "_tutorialUIGeneral", prompt);
            Set(trigger, "_images", new System.Collections.Generic.List<Image> { glyph });
            Set(trigger, "_playerMask", (LayerMask)(1 << GameLayersAndTags.L_PLAYABLE_CHARACTER));
            zone.SetActive(true);

            Play();
            RunUntil(() => prompt.activeSelf, 300);
            // Setting Cue makes the overridden hide check return true; the prompt must then go
            // inactive within 120 frames.
            trigger.Cue = true;
            RunUntil(() => !prompt.activeSelf, 120);
        }

        /// <summary>A tutorial trigger whose hide event is a plain cue.</summary>
        class HiddenOnCue : TutorialTrigger
        {
            public bool Cue;
            /// <summary>
            /// Returns the test-set flag as the external hide event.
            /// </summary>
            protected override bool ExternalHideEvent() => Cue;
        }
    }
}
