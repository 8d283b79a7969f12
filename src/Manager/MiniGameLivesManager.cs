/*
 * Tracks a capped pool of mini-game lives that refills one life per RefillTime seconds, both live
 * and across app closes. Init claims the singleton, creates a one-second repeating timer, and
 * settles the saved state through CheckToStartTimer. Each tick counts down the saved
 * seconds-to-next-life and stamps the current time into the user data. On regaining focus, that
 * stamp is used to credit the time spent away. All life state lives in DataManager's user data,
 * not in this class.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Manager
{
	public class MiniGameLivesManager : MonoBehaviour
	{
		public static MiniGameLivesManager Instance;
		
		[SerializeField]
		private Timer.UnityTimer.Timer _timer;

		public  static int MaxEnergyCount = 3;
		public const int RefillTime = 3600;
		private long _lifeLoseTime; 

		/// <summary>
		/// Only the first instance survives scene loads; later copies destroy themselves. The timer
		/// fires OnTimerComplete every second, up to int.MaxValue times.
		/// </summary>
		public void Init()
		{

			if (Instance == null)
			{
				Instance = this;
				DontDestroyOnLoad(gameObject);
				_timer = Timer.UnityTimer.Instance.Init(1, int.MaxValue, OnTimerComplete);

				CheckToStartTimer();
			}
			else
			{
				Destroy(gameObject);
			}
		}


		private void CheckToStartTimer()
		{
			// The save time is a DateTime.ToBinary value, written on every tick; zero means
			// nothing has been saved yet.
			var saveTime = DataManager.instance.userData.MiniGameLivesSaveTime;

			if (saveTime != 0)
			{
				TimeSpan ts = DateTime.Now.Subtract(DateTime.FromBinary(saveTime));
				int passedSeconds = (int)ts.TotalSeconds;
				var livesAdded = 0;

				// MiniGameLivesTimeCounter holds the seconds left until the next life. Example: 1
				// life, counter 600, 4000 s away: one life is added, 3400 s remain, and the extra
				// lives are min(0, 3-1-1) = 0, so the count becomes 2.
				if (passedSeconds >= DataManager.instance.userData.MiniGameLivesTimeCounter)
				{
					livesAdded++;
					passedSeconds -= DataManager.instance.userData.MiniGameLivesTimeCounter;
					DataManager.instance.userData.MiniGameLivesTimeCounter = 0;
					// The cap term is Max - count - 1 because one life was already added above.
					// When lives were already full it goes negative, and Math.Max keeps the count
					// from dropping.
					livesAdded += Math.Min(passedSeconds / RefillTime, MaxEnergyCount - DataManager.instance.userData.MiniGameLivesCount - 1);
					DataManager.instance.userData.MiniGameLivesCount += Math.Max(livesAdded, 0);

					if(GameController.instance.MiniGameSlider.LivesCountText !=null)
						GameController.instance.MiniGameSlider.LivesCountText.text = DataManager.instance.userData.MiniGameLivesCount.ToString();
				}

				if (DataManager.instance.userData.MiniGameLivesCount < MaxEnergyCount)
				{
					if (passedSeconds < DataManager.instance.userData.MiniGameLivesTimeCounter)
					{
						DataManager.instance.userData.MiniGameLivesTimeCounter -= passedSeconds;
					}
					else
					{
						// Continuing the example, 3400 s past the refill gives a counter of 3600 -
						// 3400 % 3600 = 200 s.
						DataManager.instance.userData.MiniGameLivesTimeCounter = RefillTime - passedSeconds % RefillTime;
					}

					StartTimer();
				}
				else
				{
					DataManager.instance.userData.MiniGameLivesTimeCounter = RefillTime;
				}
			}
			else
			{
				// With no save stamp, lives start full with a fresh full-length counter.
				DataManager.instance.userData.MiniGameLivesTimeCounter = RefillTime;
				DataManager.instance.userData.MiniGameLivesCount = MaxEnergyCount;
				DataManager.instance.userData.MiniGameLivesSaveTime = 0;
            }
		}

		/// <summary>
		/// Runs once per second while lives are below the cap.
		/// </summary>
		private void OnTimerComplete()
		{
			DataManager.instance.userData.MiniGameLivesTimeCounter--;
			string calculateTime = GameController.instance.OutOfEnergyPopup.CalculateAndShowTime();


			if (DataManager.instance.userData.MiniGameLivesTimeCounter <= 0)
			{
				if (DataManager.instance.userData.MiniGameLivesCount < MaxEnergyCount)
				{
					DataManager.instance.userData.MiniGameLivesCount++;
					GameController.instance.MiniGameSlider.LivesCountText.text = DataManager.instance.userData.MiniGameLivesCount.ToString();
					DataManager.instance.userData.MiniGameLivesTimeCounter = RefillTime;
					Debug.Log("saving time timer = " + DateTime.Now);
				}

				// StartTimer does nothing while the timer is running, so it is stopped first and
				// restarted only if another life is still owed.
				StopTimer();
				if (DataManager.instance.userData.MiniGameLivesCount < MaxEnergyCount)
				{
					StartTimer();
				}
			}

			// Without this per-tick stamp, CheckToStartTimer could not measure the time spent
			// away.
			DataManager.instance.userData.MiniGameLivesSaveTime = DateTime.Now.ToBinary();
		}

		private void StopTimer()
		{
			_timer.StopTimer();
		}

		/// <summary>
		/// Unlimited energy returns true without spending. Otherwise it returns false at zero
		/// lives, and each spend (re)starts the refill timer.
		/// </summary>
		public bool SpendLife()
		{
			if(DataManager.instance.userData.HasUnlimitedEnergy)
				return true;
			
			if (DataManager.instance.userData.MiniGameLivesCount > 0)
			{
				DataManager.instance.userData.MiniGameLivesCount--;
				DataManager.instance.SynchLocalProgress();
				StartTimer();
				return true;
			}

			return false;
		}

		private void StartTimer()
		{
			if (_timer.running)
				return;
			
			_timer.StartTimer();
		}

		/// <summary>
		/// Regaining focus recomputes lives from the last tick stamp, which also covers time spent
		/// paused, then restarts the timer if needed.
		/// </summary>
		private void OnApplicationFocus(bool hasFocus)
		{
			if (hasFocus && _timer != null)
			{
				_timer.StopTimer();
				CheckToStartTimer();
			}
		}
	}
}
