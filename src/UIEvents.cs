/*
 * Declares the UI event types and one struct per message that components exchange through
 * MMEventManager. Each struct follows the same pattern: a read-only EventType, optional payload
 * fields, and a static Trigger that overwrites every field of one shared static instance and
 * dispatches it to all listeners registered for that struct type. Because listeners subscribe by
 * struct type, the struct, not the enum value, decides who receives a message. Several structs
 * carry no payload, and a few carry references or callbacks rather than plain values.
 */
using MoreMountains.Tools;
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using static SelveRa.EvbeLia.SpawnPointManager;
using static SelveRa.EvbeLia.UISoundManager;

namespace SelveRa.EvbeLia
{
    public static class UIEvents
    {
        public enum UIEventTypes
        {
            FadeToColor, FadeFromColor, DisplayLog, HideLog, PauseGame, ResumeGame, MainMenu, StartGoingToMainMenu, ChangeLanguage, UpdateUISelector, UpdateUIMap, CutsceneStart, CutsceneEnd,
            ChangeInputDevice, UpdateBrightnessSettings, HidingMenu, ShowHideFPS, UISoundEvent, ShowSpawnPointMenu, AskSpawnPointList, ChangeGrainSetting, SetActualSpawnPoint, SetLoreTutorialDone,
            ResetSpeedrunTimer, StopSpeedrunTimer, StartSpeedrunTimer
        }

        /// <summary>
        /// The only struct whose EventType comes from the caller, so it carries several
        /// UIEventTypes values and listeners have to branch on it; Color and Time pass through
        /// unchanged.
        /// </summary>
        public struct CameraFadeEvent
        {
            public UIEventTypes EventType { get; private set; }
            public Color Color;
            public float Time;

            static CameraFadeEvent e;

            public CameraFadeEvent(UIEventTypes type, Color color, float time)
            {
                EventType = type;
                Color = color;
                Time = time;
            }

            public static void Trigger(UIEventTypes type, Color color, float time)
            {
                e.EventType = type;
                e.Color = color;
                e.Time = time;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Carries an XmlNode reference as given; Trigger does not check it, so listeners receive
        /// whatever the caller passed, null included.
        /// </summary>
        public struct DisplayLogEvent
        {
            public UIEventTypes EventType { get; private set; }
            public XmlNode LogNode;

            static DisplayLogEvent e;

            public DisplayLogEvent(XmlNode logNode)
            {
                EventType = UIEventTypes.DisplayLog;
                LogNode = logNode;
            }

            public static void Trigger(XmlNode logNode)
            {
                e.EventType = UIEventTypes.DisplayLog;
                e.LogNode = logNode;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Payload-free; it reaches only listeners subscribed to HideLogEvent, separate from those
        /// of DisplayLogEvent.
        /// </summary>
        public struct HideLogEvent
        {
            public UIEventTypes EventType { get; private set; }

            static HideLogEvent e;

            public static void Trigger()
            {
                e.EventType = UIEventTypes.DisplayLog;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Carries no data; its arrival alone is the message.
        /// </summary>
        public struct PauseGameEvent
        {
            public UIEventTypes EventType { get; private set; }

            static PauseGameEvent e;

            public static void Trigger()
            {
                e.EventType = UIEventTypes.PauseGame;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// A separate struct from PauseGameEvent, so a listener handling both implements and
        /// subscribes to both listener interfaces.
        /// </summary>
        public struct ResumeGameEvent
        {
            public UIEventTypes EventType { get; private set; }

            static ResumeGameEvent e;

            public static void Trigger()
            {
                e.EventType = UIEventTypes.ResumeGame;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Payload-free; StartGoingToMainMenu is a distinct struct, so listeners of one do not
        /// receive the other.
        /// </summary>
        public struct MainMenu
        {
            public UIEventTypes EventType { get; private set; }

            static MainMenu e;

            public static void Trigger()
            {
                e.EventType = UIEventTypes.MainMenu;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Dispatched independently of MainMenu; nothing here orders the two, so any sequencing is
        /// up to callers.
        /// </summary>
        public struct StartGoingToMainMenu
        {
            public UIEventTypes EventType { get; private set; }

            static StartGoingToMainMenu e;

            public static void Trigger()
            {
                e.EventType = UIEventTypes.StartGoingToMainMenu;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Carries no language value, only the notice that a change happened.
        /// </summary>
        public struct ChangeLanguage
        {
            public UIEventTypes EventType { get; private set; }

            static ChangeLanguage e;

            public static void Trigger()
            {
                e.EventType = UIEventTypes.ChangeLanguage;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Carries a Transform, a click flag, a label element and a menu page; an omitted menuPage
        /// defaults to MenuPageID.NONE.
        /// </summary>
        public struct UpdateUISelector
        {
            public UIEventTypes EventType { get; private set; }
            public Transform Transform;
            public bool IsClicked;
            public TextUIElementV2 Label;
            public UIIdMenuTexts.MenuPageID MenuPage;

            static UpdateUISelector e;

            public static void Trigger(Transform transform, bool isClicked, TextUIElementV2 label, UIIdMenuTexts.MenuPageID menuPage = UIIdMenuTexts.MenuPageID.NONE)
            {
                e.Transform = transform;
                e.IsClicked = isClicked;
                e.Label = label;
                e.EventType = UIEventTypes.UpdateUISelector;
                e.MenuPage = menuPage;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Passes the level index as given, with no range check, so listeners have to cope with
        /// values outside their level list.
        /// </summary>
        public struct UpdateUIMap
        {
            public UIEventTypes EventType { get; private set; }
            public int LevelIndex;

            static UpdateUIMap e;

            public static void Trigger(int levelIndex)
            {
                e.LevelIndex = levelIndex;
                e.EventType = UIEventTypes.UpdateUIMap;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Start and end of a cutscene are separate payload-free structs; nothing here enforces
        /// that each start is followed by an end.
        /// </summary>
        public struct CutsceneStart
        {
            public UIEventTypes EventType { get; private set; }

            static CutsceneStart e;

            public static void Trigger()
            {
                e.EventType = UIEventTypes.CutsceneStart;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Carries no data, so listeners cannot tell from it which cutscene ended.
        /// </summary>
        public struct CutsceneEnd
        {
            public UIEventTypes EventType { get; private set; }

            static CutsceneEnd e;

            public static void Trigger()
            {
                e.EventType = UIEventTypes.CutsceneEnd;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Carries no device information, only the notice that a change happened.
        /// </summary>
        public struct ChangeInputDevice
        {
            public UIEventTypes EventType { get; private set; }

            static ChangeInputDevice e;

            public static void Trigger()
            {
                e.EventType = UIEventTypes.ChangeInputDevice;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Carries no brightness value, so listeners have to read the current setting when it
        /// arrives.
        /// </summary>
        public struct UpdateBrightnessSettings
        {
            public UIEventTypes EventType { get; private set; }

            static UpdateBrightnessSettings e;

            public static void Trigger()
            {
                e.EventType = UIEventTypes.UpdateBrightnessSettings;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Passes the Menu given by the caller as CallerMenu, so listeners can compare it with
        /// menus they hold.
        /// </summary>
        public struct HidingMenu
        {
            public UIEventTypes EventType { get; private set; }
            public Menu CallerMenu;

            static HidingMenu e;

            public static void Trigger(Menu menu)
            {
                e.EventType = UIEventTypes.HidingMenu;
                e.CallerMenu = menu;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Carries no on or off value, so the new visibility is not part of the message.
        /// </summary>
        public struct ShowHideFPS
        {
            public UIEventTypes EventType { get; private set; }

            static ShowHideFPS e;

            public static void Trigger()
            {
                e.EventType = UIEventTypes.ShowHideFPS;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Carries a UISoundTypes value chosen by the caller; what plays for it is decided by the
        /// listener.
        /// </summary>
        public struct UISoundEvent
        {
            public UIEventTypes EventType { get; private set; }
            public UISoundTypes Type;

            static UISoundEvent e;

            public static void Trigger(UISoundTypes type)
            {
                e.EventType = UIEventTypes.UISoundEvent;
                e.Type = type;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Payload-free; carries no spawn point data of its own.
        /// </summary>
        public struct ShowSpawnPointMenu
        {
            public UIEventTypes EventType { get; private set; }

            static ShowSpawnPointMenu e;

            public static void Trigger()
            {
                e.EventType = UIEventTypes.ShowSpawnPointMenu;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Carries two callbacks instead of values, so a listener replies by invoking them with a
        /// list of PlayerSpawnerReference and an index; Trigger itself invokes neither.
        /// </summary>
        public struct AskSpawnPointList
        {
            public UIEventTypes EventType { get; private set; }

            public Action<List<PlayerSpawnerReference>> SpawnPointList;
            public Action<int> ActualSpawnPointIndex;

            static AskSpawnPointList e;

            public static void Trigger(Action<List<PlayerSpawnerReference>> spawnPointList, Action<int> actualSpawnPointIndex)
            {
                e.EventType = UIEventTypes.AskSpawnPointList;
                e.SpawnPointList = spawnPointList;
                e.ActualSpawnPointIndex = actualSpawnPointIndex;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Carries the new grain state explicitly, unlike the payload-free settings events here.
        /// </summary>
        public struct ChangeGrainSetting
        {
            public UIEventTypes EventType { get; private set; }
            public bool IsGrainActive;

            static ChangeGrainSetting e;

            public static void Trigger(bool isGrainActive)
            {
                e.EventType = UIEventTypes.ChangeGrainSetting;
                e.IsGrainActive = isGrainActive;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Passes an int position as given, without bounds checking.
        /// </summary>
        public struct SetActualSpawnPoint
        {
            public UIEventTypes EventType { get; private set; }
            public int ActualSpawnPointPosition;

            static SetActualSpawnPoint e;

            public static void Trigger(int actualSpawnPointPosition)
            {
                e.EventType = UIEventTypes.SetActualSpawnPoint;
                e.ActualSpawnPointPosition = actualSpawnPointPosition;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Payload-free; each call dispatches again, as Trigger keeps no record of earlier calls.
        /// </summary>
        public struct SetLoreTutorialDone
        {
            public UIEventTypes EventType { get; private set; }

            static SetLoreTutorialDone e;

            public static void Trigger()
            {
                e.EventType = UIEventTypes.SetLoreTutorialDone;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// The three speedrun timer structs are separate types with no data; any order between
        /// reset, start and stop is left to callers.
        /// </summary>
        public struct ResetSpeedrunTimer
        {
            public UIEventTypes EventType { get; private set; }

            static ResetSpeedrunTimer e;

            public static void Trigger()
            {
                e.EventType = UIEventTypes.ResetSpeedrunTimer;
                MMEventManager.TriggerEvent(e);
            }
        }

        /// <summary>
        /// Dispatches at once to the listeners registered at that moment; a listener added later
        /// does not receive it.
        /// </summary>
        public struct StartSpeedrunTimer
        {
            public UIEventTypes EventType { get; private set; }

            static StartSpeedrunTimer e;

            public static void Trigger()
            {
                e.EventType = UIEventTypes.StartSpeedrunTimer;
                MMEventManager.TriggerEvent(e);
            }
        }
        /// <summary>
        /// Carries no elapsed time; the message only announces the stop.
        /// </summary>
        public struct StopSpeedrunTimer
        {
            public UIEventTypes EventType { get; private set; }

            static StopSpeedrunTimer e;

            public static void Trigger()
            {
                e.EventType = UIEventTypes.StopSpeedrunTimer;
                MMEventManager.TriggerEvent(e);
            }
        }
    }
}
