/*
 * Runs the round clock down from 59 seconds. Update subtracts frame time and turns on the
 * generator's armored-hamster, timer and gnome odds once the clock reaches each configured second
 * count. It also loops a ticking sound below 10 seconds and redraws the text. Timer bonuses and
 * gnome penalties change TimeCounter through its setter, which ends the game when the value drops
 * below zero.
 */
using Manager;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Timer;

namespace MiniGame
{
    public class TimeManager : MonoBehaviour
	{
	    [FormerlySerializedAs("timeText")]
		public Text TimeText;

		private float _time;

	    private bool _isTimerStarted;

		public float TimeCounter
		{
		    get
		    {
		        return _time;
		    }

		    set
		    {
				// Negative values clamp to 0 and end the game, so a penalty that overshoots ends
				// the round at once; exactly 0 is stored without ending it.
				if (value < 0)
				{
					_time = 0;
					MiniGameController.Instance.EndGame();
					TimeText.text = string.Format("{0:0:00}", TimeCounter);
				}
				else
				{
					_time = value;
				}
			}
		}

	    public int ArmoredHamsterTime { get; set; }

	    public int TimerTime { get; set; }

	    public int GnomeTime { get; set; }

		private void Start () {
			TimeCounter = 59;
			// The format pads to three digits with a colon after the first, e.g. 42.3 shows as
			// 0:42.
			TimeText.text = string.Format("{0:0:00}", TimeCounter);
            ArmoredHamsterTime = int.Parse(PlayerPrefs.GetString("ArmoredHamsterTime", MiniGameSettings.DefaultArmoredHamsterTime));
		    TimerTime = int.Parse(PlayerPrefs.GetString("TimerTime", MiniGameSettings.DefaultTimerTime));
		    GnomeTime = int.Parse(PlayerPrefs.GetString("GnomeTime", MiniGameSettings.DefaultGnomeTime));

        }

		private void Update () {
            if (MiniGameController.Instance.IsGameOver) return;
		    if (TimeCounter > 0)
		    {
			    TimeCounter -= Time.deltaTime;

			    // Once a threshold is reached, these checks pass on every later frame, so the
			    // generator setters are called again each frame.
			    if (TimeCounter <= ArmoredHamsterTime)
			    {
			        MiniGameController.Instance.Generator.SetArmoredHamsterProb();
			    }

			    if (TimeCounter <= TimerTime)
			    {
			        MiniGameController.Instance.Generator.SetTimerProb();
			    }

			    if (TimeCounter <= GnomeTime)
			    {
			        MiniGameController.Instance.Generator.SetGnomeProb();
			    }

			    if (TimeCounter <= 0)
			    {
			        TimeCounter = 0;
			    }
			    // A bonus that lifts the clock back above 10 stops the ticking, which restarts if
			    // the clock drops again.
			    if (TimeCounter <= 10)
			    {
			        if (!_isTimerStarted)
			        {
			            _isTimerStarted = true;
			            SoundManager.Instance.PlayTimerSoundLoop();
			        }
			    }
			    else if (_isTimerStarted)
			    {
			        _isTimerStarted = false;
			        SoundManager.Instance.StopTimer();
			    }

            }
			TimeText.text = string.Format("{0:0:00}", TimeCounter);
		}
	}
}
