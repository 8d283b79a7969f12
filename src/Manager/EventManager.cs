/*
 * A static publish/subscribe registry that maps event name strings to lists of parameterless
 * callbacks. RegisterListener and both RemoveEvent overloads only queue their changes in side
 * maps. The queued changes are merged into the live map at the start of the next FireEvent call,
 * whichever name that call fires. Merging happens in a fixed order: whole-name removals, then
 * single-action removals, then registrations. Because of this, a callback that registers or
 * unregisters while an event is firing does not change the list being walked. Clear drops live and
 * queued entries alike.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Manager
{
    public class EventManager : MonoBehaviour
    {
        public const string GNOME_MERGED = "gnome_merged";
        public const string GNOME_CREATED = "gnome_created";
        public const string PACKAGE_CREATED = "package_created";
        public const string GNOME_REMOVED = "gnome_removed";
        public const string GAME_STARTED = "game_started";
        public const string TUTORIAL_OVER = "tutorial_over";
        public const string TUTORIAL_SHOWN = "tutorial_shown";
        public const string TAP_ON_BARREL_PROGRESS = "tap_on_barrel_progress";
        public const string TAP_ON_BARREL_PROGRESS_BAR = "tap_on_barrel_progress_bar";
        public const string DATA_MANAGER_STARTED = "data_manager_started";
        public const string MUSIC_TOGGLE = "music_toggle";
        public const string SPACE_FREED = "space_freed";
        public const string LEVEL_UP_ANIMATION_FINISH = "level_up_animation_finish";
        public const string SHOP_SHOWN = "shop_shown";
        public const string BUY_GNOME = "buy_gnome";
        public const string MINI_GAME = "mini_game";
        public const string GNOME_BOOK_UNLOCKED = "gnome_book_unlocked";
        public const string GNOME_BOOK_FIRST = "gnome_book_first";
        public const string POP_UP_HIDE = "popup_hide";
        public const string REWARDED_VIDEO_IS_LOADED = "rewarded_video_is_loaded";

        /// <summary>
        /// Live listeners per name. Only FireEvent and Clear change this map, so the list being
        /// fired is never edited through the queueing methods.
        /// </summary>
        static Dictionary<string, List<Action>> actions = new Dictionary<string, List<Action>>();
        /// <summary>
        /// Names whose whole listener list is dropped at the next FireEvent. Duplicate names are
        /// harmless because removing an absent key is a no-op.
        /// </summary>
        private static List<string> removingActions = new List<string>();
        /// <summary>
        /// Per-name actions to drop at the next FireEvent, applied after the whole-name removals.
        /// </summary>
        private static Dictionary<string, List<Action>> removingActionsMap = new Dictionary<string, List<Action>>();
        /// <summary>
        /// Pending registrations. At merge time the list for a name that is not yet live becomes
        /// that name's live list itself.
        /// </summary>
        private static Dictionary<string, List<Action>> registeringActionsMap = new Dictionary<string, List<Action>>();

        /// <summary>
        /// Null or empty names are ignored. A duplicate action is skipped: one already pending, or
        /// one live for this name that is not queued for removal.
        /// </summary>
        public static void RegisterListener(string eventName, Action action)
        {
            if (string.IsNullOrEmpty(eventName))
                return;

            // An action counts as live only if it is in the list and neither its name nor the
            // action is queued for removal. For example, RemoveEvent(name, A) followed by
            // RegisterListener(name, A) queues A again, and the next fire removes A and then
            // re-adds it, leaving one copy.
            bool isLive = actions.ContainsKey(eventName) && actions[eventName].Contains(action)
                && !removingActions.Contains(eventName)
                && !(removingActionsMap.ContainsKey(eventName) && removingActionsMap[eventName].Contains(action));
            if (registeringActionsMap.ContainsKey(eventName))
            {
                if (!registeringActionsMap[eventName].Contains(action) && !isLive)
                    registeringActionsMap[eventName].Add(action);
            }
            else if (!isLive)
            {
                registeringActionsMap.Add(eventName, new List<Action> { action });
            }
        }

        public static void RemoveEvent(string eventName)
        {
            removingActions.Add(eventName);
        }

        public static void RemoveEvent(string eventName, Action action)
        {
            if (!removingActionsMap.ContainsKey(eventName))
                removingActionsMap.Add(eventName, new List<Action>());

            removingActionsMap[eventName].Add(action);
        }

        public static void FireEvent(string eventName, bool removeEvent = false)
        {
            // Whole-name removals run first, so a name removed and re-registered before the same
            // fire ends up with only the new registrations.
            for (int i = 0; i < removingActions.Count; i++)
                actions.Remove(removingActions[i]);

            foreach (KeyValuePair<string, List<Action>> actionMap in removingActionsMap)
            {
                for (int i = 0; i < actionMap.Value.Count; i++)
                {
                    if (actions.ContainsKey(actionMap.Key))
                        actions[actionMap.Key].Remove(actionMap.Value[i]);
                }
            }

            foreach (KeyValuePair<string, List<Action>> actionMap in registeringActionsMap)
            {
                if (!actions.ContainsKey(actionMap.Key))
                    actions.Add(actionMap.Key, actionMap.Value);
                else
                {
                    for (int i = 0; i < actionMap.Value.Count; i++)
                        actions[actionMap.Key].Add(actionMap.Value[i]);
                }
            }

            // All queues are emptied once merged, so each queued change is applied exactly once.
            registeringActionsMap.Clear();
            removingActions.Clear();
            removingActionsMap.Clear();

            // Firing a name that has no listeners still applies the queued changes and then does
            // nothing more.
            if (actions.ContainsKey(eventName))
            {
                // Listeners run from the end of the list, so the most recently registered runs
                // first.
                for (int i = actions[eventName].Count - 1; i >= 0; i--)
                {
                    actions[eventName][i]();
                }
                // The name is dropped only after every listener has run.
                if (removeEvent)
                    actions.Remove(eventName);
            }
        }

        public static void Clear()
        {
            actions.Clear();
            registeringActionsMap.Clear();
            removingActions.Clear();
            removingActionsMap.Clear();
        }
    }
}
