/*
 * Sends scene, popup, button, tutorial, level and loading events to DevToDev, most of them tagged
 * with the current scene name and the time since that scene opened. Awake registers the singleton,
 * records the scene and sends its open event. TrackSceneClose stores the scene name in
 * DevToDevController.PrevSceneName, and the next scene's Awake reports it as the previous scene.
 * Popup, tutorial and loading durations come from DevToDevController's table of start times, so
 * each start call and its matching end call must use the same name. ProgressionParams gathers
 * spending for a level between TrackMoves, which clears it and starts a progression event, and
 * TrackEndProgression, which reports it.
 */
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using DevToDev;
using UnityEngine;

namespace Manager
{
	public class AnalyticsTracker : MonoBehaviour
	{
		/// <summary>
		/// Every Awake overwrites this with no check for an existing tracker, so the most recently
		/// awakened tracker receives the static calls.
		/// </summary>
		public static AnalyticsTracker Instance;


		[HideInInspector]
		public string CurrentSceneName;
		/// <summary>
		/// Set once in Awake. It is the base for every "scene time" and "level time" value and for
		/// the progression duration.
		/// </summary>
		private DateTime _openTime;

		/// <summary>
		/// Running totals keyed by spend name. TrackEndProgression reads only coins, shovel,
		/// colorBomb, lineRadial and extraMoves, so any other key is counted here and never
		/// reported.
		/// </summary>
		public Dictionary<string, int> ProgressionParams=new Dictionary<string, int>();


		private void Awake()
		{
			Instance = this;
			
			CurrentSceneName = SceneManager.GetActiveScene().name;
			CustomEventParams eventParams = new CustomEventParams();
			eventParams.AddParam("scene name", CurrentSceneName);
			// This is read before this scene's own TrackSceneClose updates it. On the first scene
			// it still holds DevToDevController's initial value.
			eventParams.AddParam("previous scene", DevToDevController.PrevSceneName);
			Analytics.CustomEvent(string.Format("$Scene_open_{0}", CurrentSceneName), eventParams);
			_openTime = DateTime.Now;
		}

		public void OnDestroy()
		{
		}

		/// <summary>
		/// Adds to an existing total instead of replacing it. For example, ("coins", 50) followed
		/// by ("coins", 20) leaves 70, and a negative value subtracts.
		/// </summary>
		public void AddProgressionParam(string key, int value)
		{
			if(ProgressionParams.ContainsKey(key))
			{
				ProgressionParams[key] += value;
			}
			else
			{
				ProgressionParams.Add(key,value);
			}
		}

		public void TrackSceneClose()
		{
			// The loading scene is skipped, so the scene shown after loading reports the scene
			// before loading as its previous scene.
			if (CurrentSceneName!="loading")
				DevToDevController.PrevSceneName = CurrentSceneName;

			Debug.Log("scene close "+CurrentSceneName);
			CustomEventParams eventParams = new CustomEventParams();
			eventParams.AddParam("scene name", CurrentSceneName);
			eventParams.AddParam("scene time", GetSceneTime());
			Analytics.CustomEvent(string.Format("$Scene_close_{0}", CurrentSceneName), eventParams);

		}

		private string GetSceneTime()
		{
			TimeSpan interval = DateTime.Now.Subtract(_openTime);
			// Minutes are the whole total and do not wrap at 60, while seconds stay within 0–59.
			// For example, 75 s gives "01 : 15" and 3725 s gives "62 : 05". D2 only pads to two
			// digits and does not cut longer values.
			return string.Format("{0:D2} : {1:D2}", (int) interval.TotalMinutes, interval.Seconds);
		}

		public void StartPopupTracking(string popupName)
		{
			// If this popup is already being timed, the earlier start time is kept.
			DevToDevController.StartTrackTimeFor(popupName);
			CustomEventParams eventParams = new CustomEventParams();
			eventParams.AddParam("popup name", popupName);
			eventParams.AddParam("scene name", CurrentSceneName);
			eventParams.AddParam("scene time", GetSceneTime());
			Analytics.CustomEvent("$Popup_open", eventParams);
		}

		public void FinishPopupTracking(string popupName)
		{
			CustomEventParams eventParams = new CustomEventParams();
			// GetTimeFor removes the start time as it reads it. A later read for the same popup
			// gets "00 : 00" until StartPopupTracking runs again.
			string popupTime = DevToDevController.GetTimeFor(popupName);
			eventParams.AddParam("popup name", popupName);
			eventParams.AddParam("popup time", popupTime);
			eventParams.AddParam("scene name", CurrentSceneName);
			eventParams.AddParam("scene time", GetSceneTime());
			Analytics.CustomEvent("$Popup_close", eventParams);
		}

		public void TrackPopupButtonClick(string buttonName,string popupName,int level=-1)
		{
			CustomEventParams eventParams = new CustomEventParams();
			// This reads the same popup timer and removes it the same way, so the click consumes
			// the popup's start time.
			string popupTime = DevToDevController.GetTimeFor(popupName);
			eventParams.AddParam("button name", buttonName);
			eventParams.AddParam("popup name", popupName);
			eventParams.AddParam("popup time", popupTime);
			eventParams.AddParam("scene name", CurrentSceneName);
			eventParams.AddParam("scene time", GetSceneTime());
			// The default of -1 means "no level", and the level parameter is left out in that
			// case.
			if(level!=-1)
				eventParams.AddParam("level", level);
			
			Analytics.CustomEvent("$Popup_button_click", eventParams);
		}

		public void TrackSceneButtonClick(string buttonName)
		{
			CustomEventParams eventParams = new CustomEventParams();
			eventParams.AddParam("button name", buttonName);
			eventParams.AddParam("scene name", CurrentSceneName);
			eventParams.AddParam("scene time", GetSceneTime());
			Analytics.CustomEvent("$Scene_button_click", eventParams);
		}

		public void TrackTutorialStart(string tutorialName)
		{
			DevToDevController.StartTrackTimeFor(tutorialName);
			CustomEventParams eventParams = new CustomEventParams();
			eventParams.AddParam("tutorial name", tutorialName);
			eventParams.AddParam("scene name", CurrentSceneName);
			eventParams.AddParam("scene time", GetSceneTime());
			Analytics.CustomEvent("$Tutorial_start", eventParams);
		}

		public void LogAppVersionEvent(string version, string buildType)
		{
			Dictionary<string,object>dict=new Dictionary<string, object>();
			dict["Version"]=version;
			dict["BuildType"]=buildType;
		}

		public void TrackTutorialEnd(string tutorialName)
		{
			CustomEventParams eventParams = new CustomEventParams();
			eventParams.AddParam("tutorial name", tutorialName);
			eventParams.AddParam("tutorial time",  DevToDevController.GetTimeFor(tutorialName));
			eventParams.AddParam("scene name", CurrentSceneName);
			eventParams.AddParam("scene time", GetSceneTime());
			Analytics.CustomEvent("$Tutorial_end", eventParams);
		}

		public void TrackBoosterUse(string boosterName,int level)
		{
			CustomEventParams eventParams = new CustomEventParams();
			eventParams.AddParam("booster type", boosterName);
			eventParams.AddParam("level", level);
			// "level time" is measured from when the scene opened, not from a separate level
			// start.
			eventParams.AddParam("level time", GetSceneTime());
			Analytics.CustomEvent("$Booster_act", eventParams);
		}

		public void TrackMoves(int level,int moves)
		{
			CustomEventParams eventParams = new CustomEventParams();
			eventParams.AddParam("level", level);
			eventParams.AddParam("moves number", moves);
			Analytics.CustomEvent("$Moves", eventParams);
			// Spending is reset here, and a progression named "level N" is started.
			// TrackEndProgression builds the same name from its level argument, so both calls must
			// pass the same level number.
			ProgressionParams.Clear();
			LocationEventParams locationParams=new LocationEventParams();
			Analytics.StartProgressionEvent(string.Format("level {0}", level), locationParams);
		}

		public void TrackDailyBonusClaimed(string bonusName,int day)
		{
			CustomEventParams eventParams=new CustomEventParams();
			eventParams.AddParam("bonus name",bonusName);
			eventParams.AddParam("day",day);
			Analytics.CustomEvent("$Daily bonus claimed",eventParams);
		}
		
		public void TrackMovesResult(int level,int moves,int movesLeft,int levelProgress,string result)
		{
			CustomEventParams eventParams = new CustomEventParams();
			eventParams.AddParam("level", level);
			eventParams.AddParam("moves number", moves);
			eventParams.AddParam("level time", GetSceneTime());
			eventParams.AddParam("moves left", movesLeft);
			// Sent as text, so 45 becomes "45 %".
			eventParams.AddParam("level progress", levelProgress +" %");
			eventParams.AddParam("result", result);
			
			Analytics.CustomEvent("$Moves_result", eventParams);
		}

		public void TrackEndProgression(int level,int moves,int stars,int score,bool success)
		{
			LocationEventParams eventParams=new LocationEventParams();
			
			// Whole seconds since the scene opened, with the fraction dropped: 90.7 s becomes 90.
			eventParams.SetDuration((long)DateTime.Now.Subtract(_openTime).TotalSeconds);

			eventParams.SetSuccessfulCompletion(success);
			Dictionary<string, int> spent=new Dictionary<string, int>();
			spent["moves"] = moves;
			// Any spend that was never added through AddProgressionParam is reported as 0.
			spent["coins"] = ProgressionParams.ContainsKey("coins")?ProgressionParams["coins"]:0;
			spent["shovel"] = ProgressionParams.ContainsKey("shovel")?ProgressionParams["shovel"]:0;
			spent["colorBomb"] = ProgressionParams.ContainsKey("colorBomb")?ProgressionParams["colorBomb"]:0;
			spent["lineRadial"] = ProgressionParams.ContainsKey("lineRadial")?ProgressionParams["lineRadial"]:0;
			spent["extraMoves"] = ProgressionParams.ContainsKey("extraMoves")?ProgressionParams["extraMoves"]:0;
			eventParams.SetSpent(spent);
			Dictionary<string, int> earned=new Dictionary<string, int>();
			earned["stars"] = stars;
			earned["score"] = score;
			eventParams.SetEarned(earned);
			// The name format matches TrackMoves, so this ends the progression that TrackMoves
			// started.
			Analytics.EndProgressionEvent(string.Format("level {0}", level), eventParams);
		}

		public void TrackSwap(int level, int moves, int movesLeft, int levelProgress)
		{
			CustomEventParams eventParams = new CustomEventParams();
			eventParams.AddParam("level", level);
			eventParams.AddParam("moves number", moves);
			eventParams.AddParam("level time", GetSceneTime());
			eventParams.AddParam("moves left", movesLeft);
			eventParams.AddParam("level progress", levelProgress +" %");
			
			Analytics.CustomEvent("$Swap", eventParams);
		}

		public void TrackSwapResult(int level,int moves,int movesLeft,int levelProgress,string result)
		{
			CustomEventParams eventParams = new CustomEventParams();
			eventParams.AddParam("level", level);
			eventParams.AddParam("moves number", moves);
			eventParams.AddParam("level time", GetSceneTime());
			eventParams.AddParam("moves left", movesLeft);
			eventParams.AddParam("level progress", levelProgress +" %");
			eventParams.AddParam("result", result);
			
			Analytics.CustomEvent("$Swap_result", eventParams);
		}

		public void TrackLoadingStart()
		{
			// Uses the fixed key "Loading", which TrackLoadingFinish reads. The previous scene is
			// the one being left.
			DevToDevController.StartTrackTimeFor("Loading");
			CustomEventParams eventParams=new CustomEventParams();
			eventParams.AddParam("scene name","Loading");
			eventParams.AddParam("previous scene", CurrentSceneName);
			Analytics.CustomEvent("$Start_loading", eventParams);
			Debug.Log("track loading start");
		}

		public void TrackLoadingFinish()
		{
			string text = DevToDevController.GetTimeFor("Loading");
			CustomEventParams eventParams=new CustomEventParams();
			eventParams.AddParam("scene name","Loading");
			eventParams.AddParam("scene time", text);
			Analytics.CustomEvent("$Finish_loading", eventParams);
			Debug.Log("track loading end " + text);
		}

		public void Tutorial(bool isLastStep=false)
		{
			if (!isLastStep)
			{
				// The counter is kept in PlayerPrefs, so it carries across sessions. Each call
				// reports the stored index and then saves index + 1, so the first call reports 0
				// and the next reports 1.
				int tutorialIndex = PlayerPrefs.GetInt("tutorialIndex", 0);
				Analytics.Tutorial(tutorialIndex);
				tutorialIndex++;
				PlayerPrefs.SetInt("tutorialIndex", tutorialIndex);
			}
			else
			{
				// The last step reports -2 and leaves the stored counter unchanged.
				Analytics.Tutorial(-2);
			}
		}
	}
}
