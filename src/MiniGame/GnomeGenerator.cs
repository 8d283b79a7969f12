/*
 * Spawns gnomes, timers and hamsters into the board's empty frames in waves. Update waits until
 * _timeCounter passes _nextGenerationTime. It then picks a wave size from the time manager's
 * counter, fills that many random empty frames and parks the next wave at float.MaxValue.
 * DestroyGnome hides a hit gnome and, once no frame holds a gnome, restarts the countdown with a
 * delay that shrinks as the score grows. After Start, the odds for gnomes, timers and armored
 * hamsters stay zero until their Set methods copy in the values read from PlayerPrefs.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Spine.Asset_Types;
using Manager;

namespace MiniGame
{
	public class GnomeGenerator : MonoBehaviour
    {
	    public MiniGnome HumsterPrefab;
	    public MiniGnome GnomePrefab;
	    
	    public List<Manager.GnomeAnimationInfo> GnomeAnimation;
        public List<MiniGnome> GnomesPool;

        #region References
        private float _timeCounter;
        public SkeletonDataAsset[] GnomeDatas;
	    public SkeletonDataAsset[] HumsterDatas;

	    public float NextGenerationTimeMin { get; set; }
        public float NextGenerationTimeMax { get; set; }
        
	    
	    private float _nextGenerationTime = 1;

		public float HamsterProb { get; set; }
		private float _armoredHamsterProb;
		public float ArmoredHamsterProb { get; set; }
		private float _timerProb;
		public float TimerProb { get; set; }
		private float _gnomeProb;
		public float GnomeProb { get; set; }
		public int GeneratingCount { get; set; }

		#endregion

		#region Main Methods

		/// <summary>
		/// Loads each Spine skeleton data asset now, so SetAnimationLevelForGnome can hand them out
		/// without loading on the first spawn.
		/// </summary>
		void Awake()
	    {
		    foreach (var data in GnomeDatas)
		    {
			    data.GetSkeletonData(false);
		    }
		    
		    foreach (var data in HumsterDatas)
		    {
			    data.GetSkeletonData(false);
		    }
	    }
		
        void Start()
        {
	        // Settings are stored as strings and parsed with the invariant culture, so 1.5 reads
	        // the same under any device locale; a stored string that is not a number throws.
	        NextGenerationTimeMin = float.Parse(PlayerPrefs.GetString("NextGenerationTimeMin", MiniGameSettings.DefaultNextGenerationTimeMin), CultureInfo.InvariantCulture);
	        NextGenerationTimeMax = float.Parse(PlayerPrefs.GetString("NextGenerationTimeMax", MiniGameSettings.DefaultNextGenerationTimeMax), CultureInfo.InvariantCulture);

	        HamsterProb = float.Parse(PlayerPrefs.GetString("HamsterProb", MiniGameSettings.DefaultHamsterProb), CultureInfo.InvariantCulture);
	        // While these three stay zero, every roll in TimerCallback falls through to a plain
	        // hamster.
	        ArmoredHamsterProb = 0;
	        TimerProb = 0;
	        GnomeProb = 0;
	        _armoredHamsterProb = float.Parse(PlayerPrefs.GetString("ArmoredHamsterProb", MiniGameSettings.DefaultArmoredHamsterProb), CultureInfo.InvariantCulture);
	        _timerProb = float.Parse(PlayerPrefs.GetString("TimerProb", MiniGameSettings.DefaultTimerProb), CultureInfo.InvariantCulture);
	        _gnomeProb = float.Parse(PlayerPrefs.GetString("GnomeProb", MiniGameSettings.DefaultGnomeProb), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// _timerCount caps timers at three for the whole session; _hasTimer allows one per wave
        /// and is cleared after each wave.
        /// </summary>
        private int _timerCount;
        private bool _hasTimer;
		void Update()
        {
	        if (MiniGameController.Instance.IsGameOver)
	        {
		        return;
	        }

	        _timeCounter += Time.deltaTime;
	        if(_timeCounter > _nextGenerationTime)
            {
	            // Random.Range with ints excludes the upper bound: a counter above 40 gives waves
	            // of 1 or 2, above 30 gives 2 or 3, above 20 gives 2 to 4, and 20 or less gives 3
	            // to 6.
	            if (MiniGameController.Instance.TimeManager.TimeCounter > 50f)
	            {
		            GeneratingCount = Random.Range(1, 3);
	            }
	            else if (MiniGameController.Instance.TimeManager.TimeCounter > 40f)
	            {
		            GeneratingCount = Random.Range(1, 3);
	            }
		        else if (MiniGameController.Instance.TimeManager.TimeCounter > 30f)
		        {
			        GeneratingCount = Random.Range(2, 4);
		        }
		        else if (MiniGameController.Instance.TimeManager.TimeCounter > 20f)
		        {
			        GeneratingCount = Random.Range(2, 5);
		        }
		        else
		        {
			        GeneratingCount = Random.Range(3, 7);
		        }

		        for (var i = 0; i < GeneratingCount; i++)
		        {
			        TimerCallback();
		        }
		        _hasTimer = false;

		        // No further wave starts until DestroyGnome sees an empty board and resets both
		        // values.
		        _nextGenerationTime = float.MaxValue;
            }
        }

		public void SetArmoredHamsterProb()
		{
			ArmoredHamsterProb = _armoredHamsterProb;
		}
		
		public void SetTimerProb()
		{
			TimerProb = _timerProb;
		}
		
		public void SetGnomeProb()
		{
			GnomeProb = _gnomeProb;
		}

		/// <summary>
		/// Compares one roll against cumulative thresholds, and spawns nothing when no frame is
		/// empty. With GnomeProb 0.2, TimerProb 0.1 and ArmoredHamsterProb 0.3, a roll of 0.15
		/// gives a gnome of level 1 to 7. A roll of 0.25 gives a timer, unless three exist or this
		/// wave has one; then it becomes an armored hamster, since 0.25 &lt; 0.6. A roll of 0.7
		/// gives a plain hamster.
		/// </summary>
		private void TimerCallback()
	    {
			var randomFrame = MiniGameController.Instance.Frames.GetEmptyframe();
		    
		    if (randomFrame != null)
		    {
			    float r = Random.value;
			    if (r < GnomeProb)
			    {
				    GenerateGnome(Random.Range(1, 8), GnomeType.Gnome, randomFrame);
			    }
			    else if (r < TimerProb + GnomeProb && _timerCount < 3 && !_hasTimer)
			    {
				    _hasTimer = true;
				    _timerCount += 1;
				    GenerateGnome(-1, GnomeType.Timer, randomFrame);
			    }
			    else if (r < TimerProb + GnomeProb + ArmoredHamsterProb)
			    {
				    GenerateGnome(2323, GnomeType.ArmoredHamster, randomFrame);
			    }
			    else
			    {
				    GenerateGnome(2323, GnomeType.Hamster, randomFrame);
			    }
		    }
	    }
	    
	    /// <summary>
	    /// Only fills a frame whose Gnome is null. The frame is assigned before
	    /// SetAnimationLevelForGnome because that method picks the skeleton asset from the gnome's
	    /// frame; the level -1 that timers pass skips animation setup.
	    /// </summary>
	    public void GenerateGnome(int level, GnomeType type, MiniFrame frame)
	    {
		    if (frame.Gnome == null)
		    {
			    MiniGnome gnome;
			    if (type == GnomeType.Gnome)
			    {
				    gnome = Instantiate(GnomePrefab);
			    }
			    else
			    {
				    gnome = Instantiate(HumsterPrefab);
			    }
			    
			    gnome.Type = type;
                frame.SetGnome(gnome);

                if (level != -1)
                {
					SetAnimationLevelForGnome(gnome, level);
                }
                
                if (type == GnomeType.ArmoredHamster || type == GnomeType.Hamster)
                {
	                MiniGameController.Instance.ScoreController.ItemsAppearedCount += 1;
                }
		    }
	    }
	    
		public void InitGnome(int level)
		{
			_gnomeForInit = Instantiate(GnomePrefab);
			_gnomeForInit.Type = GnomeType.Gnome;

			Debug.LogError($"type ====== {_gnomeForInit.Type}");

		    SetAnimationLevelForGnome(_gnomeForInit, level);

		}

        private MiniGnome _gnomeForInit;
        public void RemoveInitedGnome()
		{
		}

		/// <summary>
		/// Maps board rows to skeleton asset indices: frames 0 to 2 give 1, 3 to 5 give 0, and 6
		/// onward give 2; a null frame gives 0.
		/// </summary>
		public int GetMaterialIndex(MiniFrame frame)
		{
			int result = 0;
			if (frame != null)
			{
				var index = frame.Index;
				if (index < 3)
				{
					result = 1;
				}
				else if (index < 6)
				{
					result = 0;
				}
				else
				{
					result = 2;
				}
			}

			return result;
		}

	    /// <summary>
	    /// Gnomes take level-specific info from the factory plus the row's gnome asset; every other
	    /// type gets fresh info carrying only the row's hamster asset.
	    /// </summary>
	    public void SetAnimationLevelForGnome(MiniGnome gnome, int level)
	    {
		    GnomeAnimationInfo animInfo;
			int materialIndex = GetMaterialIndex(gnome.Frame);
			if (gnome.Type == GnomeType.Gnome)
			{
				animInfo = MiniGameController.Instance.Factory.GetGnomeAnimInfo(level);
				animInfo.Data = GnomeDatas[materialIndex];
			}
		    else
			{
				animInfo = new GnomeAnimationInfo()
				{
					Data = HumsterDatas[materialIndex]
				};
			}

			gnome.SetAnitmationInfo(animInfo);
	    }
	    
	    /// <summary>
	    /// Deactivates the gnome rather than destroying it, and adds it to GnomesPool. The next
	    /// wave is scheduled only if every frame's Gnome is already null when this runs. The delay
	    /// falls linearly with score: with max 3, min 1 and a score of half ThreeStarScore, it is 3
	    /// - 2 * 0.5 = 2 seconds.
	    /// </summary>
	    public void DestroyGnome(MiniGnome gnome)
	    {
		    gnome.gameObject.SetActive(false);
		    GnomesPool.Add(gnome);

		    
		    
		    int count = 0;
		    foreach (var frame in MiniGameController.Instance.Frames.MiniFrames)
		    {
			    if (frame.Gnome != null)
			    {
				    count += 1;
			    }
		    }

		    if (MiniGameController.Instance.Frames.IsFramesEmpty)
		    {
		        _timeCounter = 0;
			    _nextGenerationTime = NextGenerationTimeMax - (NextGenerationTimeMax - NextGenerationTimeMin) *
				    MiniGameController.Instance.ScoreController.Score / ScoreController.ThreeStarScore;
		    }
	    }

	    #endregion
    }  
}
