/*
 * Builds a settings popup whose input fields edit mini game tuning values and keep them in
 * PlayerPrefs as text under one fixed key per field. Start first attaches a listener to every
 * field that saves the typed text only when it parses: as a float in the invariant culture, or as
 * an int. It then fills every field from its stored value or its default string. Because the
 * listeners are already attached, those assignments raise onValueChanged whenever the text
 * changes, so the values on screen are written back to PlayerPrefs. ResetToDefaults reuses that
 * same path to store the defaults.
 */
using System.Globalization;
using UnityEngine;

namespace MiniGame
{
	/// <summary>
	/// Every public InputField below is dereferenced in Start without a null check, so each one
	/// must be assigned on the popup, or Start throws before later fields are wired or filled.
	/// </summary>
	public class MiniGameSettings : UI.Popup
	{
		/// <summary>
		/// The defaults are strings so they can go straight into InputField.text, and they use '.'
		/// decimals, which is the format the invariant-culture parse expects. These are static and
		/// not readonly, so a change made at runtime also changes what Start falls back to and what
		/// ResetToDefaults assigns.
		/// </summary>
		public static string DefaultHamsterLifeTimeMin = "1";
		public static string DefaultHamsterLifeTimeMax = "1.5";
		public static string DefaultArmoredHamsterLifeTimeMin = "1.5";
		public static string DefaultArmoredHamsterLifeTimeMax = "1.7";
		public static string DefaultTimerLifeTimeMin = "1.1";
		public static string DefaultTimerLifeTimeMax = "1.2";
		public static string DefaultGnomeLifeTimeMin = "1.5";
		/// <summary>
		/// Minimum and maximum are the same value here. Nothing in this class checks that a minimum
		/// is at most its maximum, so a user can store min 2 with max 1.5.
		/// </summary>
		public static string DefaultGnomeLifeTimeMax = "1.5";
		public static string DefaultTimerPlusTime = "10";
		public static string DefaultGnomeMinusTime = "10";
		public static string DefaultNextGenerationTimeMin = "0.6";
		public static string DefaultNextGenerationTimeMax = "0.9";

		/// <summary>
		/// The score, time and star-threshold defaults are whole numbers because their fields are
		/// checked with int.TryParse. A value such as "50.5" would fail that check and never be
		/// saved.
		/// </summary>
		public static string DefaultHamsterScore = "50";
		public static string DefaultArmoredHamsterScore = "200";

		/// <summary>
		/// The probability fields are only checked for being a parsable float. A negative value or
		/// one above 1 is stored just the same.
		/// </summary>
		public static string DefaultHamsterProb = "0.4";
		public static string DefaultArmoredHamsterProb = "0.5";
		public static string DefaultTimerProb = "0.03";
		public static string DefaultGnomeProb = "0.3";

		public static string DefaultArmoredHamsterTime = "45";
		public static string DefaultTimerTime = "25";
		public static string DefaultGnomeTime = "32";

		/// <summary>
		/// The three star thresholds are saved independently, and their ascending order is not
		/// enforced.
		/// </summary>
		public static string DefaultOneStarScore = "100";
		public static string DefaultTwoStarScore = "2500";
		public static string DefaultThreeStarScore = "5000";

		public UnityEngine.UI.InputField HamsterMinLifeTime;
		public UnityEngine.UI.InputField HamsterMaxLifeTime;
		public UnityEngine.UI.InputField ArmoredHamsterMinLifeTime;
		public UnityEngine.UI.InputField ArmoredHamsterMaxLifeTime;
		public UnityEngine.UI.InputField TimerMinLifeTime;
		public UnityEngine.UI.InputField TimerMaxLifeTime;
		public UnityEngine.UI.InputField GnomeMinLifeTime;
		public UnityEngine.UI.InputField GnomeMaxLifeTime;
		public UnityEngine.UI.InputField NextGenerationTimeMin;
		public UnityEngine.UI.InputField NextGenerationTimeMax;
		public UnityEngine.UI.InputField HamsterScore;
		public UnityEngine.UI.InputField ArmoredHamsterScore;
		public UnityEngine.UI.InputField HamsterProb;
		public UnityEngine.UI.InputField ArmoredHamsterProb;
		public UnityEngine.UI.InputField TimerProb;
		public UnityEngine.UI.InputField GnomeProb;
		public UnityEngine.UI.InputField ArmoredHamsterTime;
		public UnityEngine.UI.InputField TimerTime;
		public UnityEngine.UI.InputField GnomeTime;
		public UnityEngine.UI.InputField OneStarScore;
		public UnityEngine.UI.InputField TwoStarScore;
		public UnityEngine.UI.InputField ThreeStarScore;

		/// <summary>
		/// Unity calls Start once, before the popup's first Update. The order matters: the
		/// listeners are added before the fields are filled, so filling a field also persists its
		/// value.
		/// </summary>
		void Start()
		{
			// Each listener runs on every keystroke. It stores the raw text str and not the parsed
			// number, so "1." is saved as "1.". The load code below shows such a stored value
			// reformatted.
			HamsterMinLifeTime.onValueChanged.AddListener(str =>
			{
				float value;
				// NumberStyles.Float allows a sign, one decimal point, an exponent and surrounding
				// white space, but not thousands separators, so "1,5" fails. Worked example:
				// deleting "1.5" one character at a time saves "1." and then "1". The empty text
				// then fails to parse, so "1" stays stored instead of nothing.
				if (float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					// Writes go through PlayerPrefs.SetString only. This class never calls
					// PlayerPrefs.Save, so the values reach disk when Unity next saves its prefs.
					PlayerPrefs.SetString("HamsterMinLifeTime", str);
				}
			});
			HamsterMaxLifeTime.onValueChanged.AddListener(str =>
			{
				float value;
				if (float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					PlayerPrefs.SetString("HamsterMaxLifeTime", str);
				}
			});
			ArmoredHamsterMinLifeTime.onValueChanged.AddListener(str =>
			{
				float value;
				if (float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					PlayerPrefs.SetString("ArmoredHamsterMinLifeTime", str);
				}
			});
			ArmoredHamsterMaxLifeTime.onValueChanged.AddListener(str =>
			{
				float value;
				if (float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					PlayerPrefs.SetString("ArmoredHamsterMaxLifeTime", str);
				}
			});
			TimerMinLifeTime.onValueChanged.AddListener(str =>
			{
				float value;
				if (float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					PlayerPrefs.SetString("TimerMinLifeTime", str);
				}
			});
			TimerMaxLifeTime.onValueChanged.AddListener(str =>
			{
				float value;
				if (float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					PlayerPrefs.SetString("TimerMaxLifeTime", str);
				}
			});
			GnomeMinLifeTime.onValueChanged.AddListener(str =>
			{
				float value;
				if (float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					PlayerPrefs.SetString("GnomeMinLifeTime", str);
				}
			});
			GnomeMaxLifeTime.onValueChanged.AddListener(str =>
			{
				float value;
				if (float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					PlayerPrefs.SetString("GnomeMaxLifeTime", str);
				}
			});
			NextGenerationTimeMin.onValueChanged.AddListener(str =>
			{
				float value;
				if (float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					PlayerPrefs.SetString("NextGenerationTimeMin", str);
				}
			});
			NextGenerationTimeMax.onValueChanged.AddListener(str =>
			{
				float value;
				if (float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					PlayerPrefs.SetString("NextGenerationTimeMax", str);
				}
			});
			// The score and time fields use int.TryParse with the current culture and integer
			// style. Digits with an optional sign and white space pass. "2.5" fails, and so does
			// anything outside the int range, for example "3000000000". In each failing case the
			// previous stored text is kept.
			HamsterScore.onValueChanged.AddListener(str =>
			{
				int value;
				if (int.TryParse(str, out value))
				{
					PlayerPrefs.SetString("HamsterScore", str);
				}
			});
			ArmoredHamsterScore.onValueChanged.AddListener(str =>
			{
				int value;
				if (int.TryParse(str, out value))
				{
					PlayerPrefs.SetString("ArmoredHamsterScore", str);
				}
			});
			// The keys are the same strings used in the load blocks below. Renaming one side
			// without the other makes the field fall back to its default on every open.
			HamsterProb.onValueChanged.AddListener(str =>
			{
				float value;
				if (float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					PlayerPrefs.SetString("HamsterProb", str);
				}
			});
			ArmoredHamsterProb.onValueChanged.AddListener(str =>
			{
				float value;
				if (float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					PlayerPrefs.SetString("ArmoredHamsterProb", str);
				}
			});
			TimerProb.onValueChanged.AddListener(str =>
			{
				float value;
				if (float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					PlayerPrefs.SetString("TimerProb", str);
				}
			});
			GnomeProb.onValueChanged.AddListener(str =>
			{
				float value;
				if (float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					PlayerPrefs.SetString("GnomeProb", str);
				}
			});
			// The three time fields follow the same int rule as the scores. Values such as "0" or
			// "-5" parse and are stored.
			ArmoredHamsterTime.onValueChanged.AddListener(str =>
			{
				int value;
				if (int.TryParse(str, out value))
				{
					PlayerPrefs.SetString("ArmoredHamsterTime", str);
				}
			});
			TimerTime.onValueChanged.AddListener(str =>
			{
				int value;
				if (int.TryParse(str, out value))
				{
					PlayerPrefs.SetString("TimerTime", str);
				}
			});
			GnomeTime.onValueChanged.AddListener(str =>
			{
				int value;
				if (int.TryParse(str, out value))
				{
					PlayerPrefs.SetString("GnomeTime", str);
				}
			});
			// The star-threshold listeners, like all others, only write. They never read the other
			// thresholds or adjust them.
			OneStarScore.onValueChanged.AddListener(str =>
			{
				int value;
				if (int.TryParse(str, out value))
				{
					PlayerPrefs.SetString("OneStarScore", str);
				}
			});
			TwoStarScore.onValueChanged.AddListener(str =>
			{
				int value;
				if (int.TryParse(str, out value))
				{
					PlayerPrefs.SetString("TwoStarScore", str);
				}
			});
			ThreeStarScore.onValueChanged.AddListener(str =>
			{
				int value;
				if (int.TryParse(str, out value))
				{
					PlayerPrefs.SetString("ThreeStarScore", str);
				}
			});

			{
				// Each load block tries the stored string for its key. If no value was ever saved,
				// or the stored one no longer parses, the block takes the else branch and shows
				// the default.
				float value;
				if (float.TryParse(PlayerPrefs.GetString("HamsterMinLifeTime"), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					// The field shows the parsed value formatted again, not the stored text. For
					// example, a stored "1.50" is shown as "1.5". Parsing and formatting both use
					// the invariant culture the defaults are written in, so a comma-decimal locale
					// reads the default "1.5" as 1.5.
					HamsterMinLifeTime.text = value.ToString(CultureInfo.InvariantCulture);
				}
				else
				{
					// The default string is assigned without being parsed. Through the listener
					// above it is saved only if it parses.
					HamsterMinLifeTime.text = DefaultHamsterLifeTimeMin;
				}
			}
			{
				// The float blocks repeat the pattern documented in the first block, each with its
				// own key and default. They run in the same order as the listeners, but each block
				// touches only its own field, so their order does not matter.
				float value;
				if (float.TryParse(PlayerPrefs.GetString("HamsterMaxLifeTime"), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					HamsterMaxLifeTime.text = value.ToString(CultureInfo.InvariantCulture);
				}
				else
				{
					HamsterMaxLifeTime.text = DefaultHamsterLifeTimeMax;
				}
			}
			{
				float value;
				if (float.TryParse(PlayerPrefs.GetString("ArmoredHamsterMinLifeTime"), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					ArmoredHamsterMinLifeTime.text = value.ToString(CultureInfo.InvariantCulture);
				}
				else
				{
					ArmoredHamsterMinLifeTime.text = DefaultArmoredHamsterLifeTimeMin;
				}
			}
			{
				float value;
				if (float.TryParse(PlayerPrefs.GetString("ArmoredHamsterMaxLifeTime"), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					ArmoredHamsterMaxLifeTime.text = value.ToString(CultureInfo.InvariantCulture);
				}
				else
				{
					ArmoredHamsterMaxLifeTime.text = DefaultArmoredHamsterLifeTimeMax;
				}
			}
			{
				float value;
				if (float.TryParse(PlayerPrefs.GetString("TimerMinLifeTime"), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					TimerMinLifeTime.text = value.ToString(CultureInfo.InvariantCulture);
				}
				else
				{
					TimerMinLifeTime.text = DefaultTimerLifeTimeMin;
				}
			}
			{
				float value;
				if (float.TryParse(PlayerPrefs.GetString("TimerMaxLifeTime"), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					TimerMaxLifeTime.text = value.ToString(CultureInfo.InvariantCulture);
				}
				else
				{
					TimerMaxLifeTime.text = DefaultTimerLifeTimeMax;
				}
			}
			{
				float value;
				if (float.TryParse(PlayerPrefs.GetString("GnomeMinLifeTime"), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					GnomeMinLifeTime.text = value.ToString(CultureInfo.InvariantCulture);
				}
				else
				{
					GnomeMinLifeTime.text = DefaultGnomeLifeTimeMin;
				}
			}
			{
				float value;
				if (float.TryParse(PlayerPrefs.GetString("GnomeMaxLifeTime"), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					GnomeMaxLifeTime.text = value.ToString(CultureInfo.InvariantCulture);
				}
				else
				{
					GnomeMaxLifeTime.text = DefaultGnomeLifeTimeMax;
				}
			}
			{
				float value;
				if (float.TryParse(PlayerPrefs.GetString("NextGenerationTimeMin"), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					NextGenerationTimeMin.text = value.ToString(CultureInfo.InvariantCulture);
				}
				else
				{
					NextGenerationTimeMin.text = DefaultNextGenerationTimeMin;
				}
			}
			{
				float value;
				if (float.TryParse(PlayerPrefs.GetString("NextGenerationTimeMax"), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					NextGenerationTimeMax.text = value.ToString(CultureInfo.InvariantCulture);
				}
				else
				{
					NextGenerationTimeMax.text = DefaultNextGenerationTimeMax;
				}
			}
			{
				// The int blocks also rebuild the text from the parsed value. Leading zeros and a
				// plus sign are dropped, for example "007" shows as "7", and the listener then
				// stores that shorter text.
				int value;
				if (int.TryParse(PlayerPrefs.GetString("HamsterScore"), out value))
				{
					// For an int with no format string, interpolation produces plain digits with
					// no group separators. int.TryParse in the listener therefore accepts the text
					// again.
					HamsterScore.text = $"{value}";
				}
				else
				{
					HamsterScore.text = DefaultHamsterScore;
				}
			}
			{
				int value;
				if (int.TryParse(PlayerPrefs.GetString("ArmoredHamsterScore"), out value))
				{
					ArmoredHamsterScore.text = $"{value}";
				}
				else
				{
					ArmoredHamsterScore.text = DefaultArmoredHamsterScore;
				}
			}
			{
				// The probability values are reloaded with the same invariant parse and format as
				// the lifetimes. For example, a stored "0.030" shows as "0.03".
				float value;
				if (float.TryParse(PlayerPrefs.GetString("HamsterProb"), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					HamsterProb.text = value.ToString(CultureInfo.InvariantCulture);
				}
				else
				{
					HamsterProb.text = DefaultHamsterProb;
				}
			}
			{
				float value;
				if (float.TryParse(PlayerPrefs.GetString("ArmoredHamsterProb"), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					ArmoredHamsterProb.text = value.ToString(CultureInfo.InvariantCulture);
				}
				else
				{
					ArmoredHamsterProb.text = DefaultArmoredHamsterProb;
				}
			}
			{
				float value;
				if (float.TryParse(PlayerPrefs.GetString("TimerProb"), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					TimerProb.text = value.ToString(CultureInfo.InvariantCulture);
				}
				else
				{
					TimerProb.text = DefaultTimerProb;
				}
			}
			{
				float value;
				if (float.TryParse(PlayerPrefs.GetString("GnomeProb"), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					GnomeProb.text = value.ToString(CultureInfo.InvariantCulture);
				}
				else
				{
					GnomeProb.text = DefaultGnomeProb;
				}
			}
			{
				int value;
				if (int.TryParse(PlayerPrefs.GetString("ArmoredHamsterTime"), out value))
				{
					ArmoredHamsterTime.text = $"{value}";
				}
				else
				{
					ArmoredHamsterTime.text = DefaultArmoredHamsterTime;
				}
			}
			{
				int value;
				if (int.TryParse(PlayerPrefs.GetString("TimerTime"), out value))
				{
					TimerTime.text = $"{value}";
				}
				else
				{
					TimerTime.text = DefaultTimerTime;
				}
			}
			{
				int value;
				if (int.TryParse(PlayerPrefs.GetString("GnomeTime"), out value))
				{
					GnomeTime.text = $"{value}";
				}
				else
				{
					GnomeTime.text = DefaultGnomeTime;
				}
			}
			{
				// The star thresholds load like the other int fields. A threshold the user never
				// edited shows its default and is stored through the listener.
				int value;
				if (int.TryParse(PlayerPrefs.GetString("OneStarScore"), out value))
				{
					OneStarScore.text = $"{value}";
				}
				else
				{
					OneStarScore.text = DefaultOneStarScore;
				}
			}
			{
				int value;
				if (int.TryParse(PlayerPrefs.GetString("TwoStarScore"), out value))
				{
					TwoStarScore.text = $"{value}";
				}
				else
				{
					TwoStarScore.text = DefaultTwoStarScore;
				}
			}
			{
				int value;
				if (int.TryParse(PlayerPrefs.GetString("ThreeStarScore"), out value))
				{
					ThreeStarScore.text = $"{value}";
				}
				else
				{
					ThreeStarScore.text = DefaultThreeStarScore;
				}
			}
		}

		/// <summary>
		/// Resets only by assigning text. Each assignment that changes a field fires that field's
		/// listener, which saves the default, because every default string passes its field's parse
		/// check. A field that already shows its default fires no event and keeps whatever is
		/// stored. The method does nothing useful before Start has run, because until then no
		/// listener is attached and nothing gets saved.
		/// </summary>
		public void ResetToDefaults()
		{
			// The assignments are independent, so their order has no effect. Between two lines a
			// minimum can briefly differ from its matching maximum, and nothing here compares
			// them.
			HamsterMinLifeTime.text = DefaultHamsterLifeTimeMin;
			HamsterMaxLifeTime.text = DefaultHamsterLifeTimeMax;
			ArmoredHamsterMinLifeTime.text = DefaultArmoredHamsterLifeTimeMin;
			ArmoredHamsterMaxLifeTime.text = DefaultArmoredHamsterLifeTimeMax;
			TimerMinLifeTime.text = DefaultTimerLifeTimeMin;
			TimerMaxLifeTime.text = DefaultTimerLifeTimeMax;
			GnomeMinLifeTime.text = DefaultGnomeLifeTimeMin;
			GnomeMaxLifeTime.text = DefaultGnomeLifeTimeMax;
			NextGenerationTimeMin.text = DefaultNextGenerationTimeMin;
			NextGenerationTimeMax.text = DefaultNextGenerationTimeMax;
			HamsterScore.text = DefaultHamsterScore;
			ArmoredHamsterScore.text = DefaultArmoredHamsterScore;
			HamsterProb.text = DefaultHamsterProb;
			ArmoredHamsterProb.text = DefaultArmoredHamsterProb;
			TimerProb.text = DefaultTimerProb;
			GnomeProb.text = DefaultGnomeProb;
			ArmoredHamsterTime.text = DefaultArmoredHamsterTime;
			TimerTime.text = DefaultTimerTime;
			GnomeTime.text = DefaultGnomeTime;
			OneStarScore.text = DefaultOneStarScore;
			TwoStarScore.text = DefaultTwoStarScore;
			// After this last assignment every field shows a default. PlayerPrefs holds the same
			// text for each field whose listener fired, and Unity saves it to disk on its own
			// schedule.
			ThreeStarScore.text = DefaultThreeStarScore;
		}
	}
}
