/*
 * Builds per-level lookup data once in Awake: localized names and descriptions, plus a table
 * mapping each gnome level to a Spine animation name and skeleton asset. CreateGnome places a
 * gnome on a frame, reusing a pooled inactive gnome when one exists and instantiating the prefab
 * otherwise, then assigns the animation for its level. DestroyGnome deactivates a gnome and puts
 * it back in that pool, so the two calls share gnomesPool. Awake must have run before CreateGnome,
 * because the pool and the animation table are created there. The object survives scene loads, so
 * the pool and tables last across scenes.
 */
using I2.Loc;
using Items;
using Spine.Asset_Types;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Manager {
  /// <summary>
  /// One row of the animation table. LevelId is the key that lookups match on; GnomeScale defaults
  /// to 1 and is never set by the shown table.
  /// </summary>
  [Serializable]
  public class GnomeAnimationInfo {
    public int LevelId;
    public string AnimationName;
    public SkeletonDataAsset Data;
    public float GnomeScale = 1f;
  }

  public class GnomeFactory : MonoBehaviour {
    /// <summary>
    /// Element i comes from the localization key for level i + 1. Awake replaces any list set in
    /// the Inspector.
    /// </summary>
    public List<string> namesByLevel;
    public List<string> descriptionByLevel;

    /// <summary>
    /// Stays 0 until Awake runs, then holds the number of table rows. Adding a row to the table
    /// raises it automatically.
    /// </summary>
    public static int MAX_LEVEL = 0;

    public Gnome gnomePrefab;

    /// <summary>
    /// These three assets must be assigned in the Inspector before Awake, which both preloads them
    /// and copies their references into the table.
    /// </summary>
    [Header("SkeletonAssets")]
    public SkeletonDataAsset Dwarfs1;
    public SkeletonDataAsset Dwarfs2;
    public SkeletonDataAsset Dwarfs3;

    /// <summary>
    /// Holds deactivated gnomes for reuse. CreateGnome takes from the end and DestroyGnome appends,
    /// so the most recently removed gnome is reused first.
    /// </summary>
    [HideInInspector] public List<Gnome> gnomesPool;
    [HideInInspector] public List<GnomeAnimationInfo> GnomeAnimation;
    public static bool IsCameraCreated;

    /// <summary>
    /// When debug is true, every lookup uses lvldebug instead of the requested level, so all gnomes
    /// share one animation.
    /// </summary>
    public bool debug = false;
    public int lvldebug;

    /// <summary>
    /// The order matters: PreloadSpineAnimations and the table both read the Dwarfs fields, and the
    /// table stores the references it sees at that moment. Assigning a Dwarfs field later does not
    /// change rows already built.
    /// </summary>
    private void Awake() {
      DontDestroyOnLoad(gameObject);
      PreloadSpineAnimations();
      // Each key is translated once, here. The lists hold plain strings, so a later language
      // switch does not update them.
      descriptionByLevel = new List<string>() {
            LocalizationManager.GetTranslation("Sheet1/1_1"),
            LocalizationManager.GetTranslation("Sheet1/2_1"),
            LocalizationManager.GetTranslation("Sheet1/3_1"),
            LocalizationManager.GetTranslation("Sheet1/4_1"),
            LocalizationManager.GetTranslation("Sheet1/5_1"),
            LocalizationManager.GetTranslation("Sheet1/6_1"),
            LocalizationManager.GetTranslation("Sheet1/7_1"),
            LocalizationManager.GetTranslation("Sheet1/8_1"),
            LocalizationManager.GetTranslation("Sheet1/9_1"),
            LocalizationManager.GetTranslation("Sheet1/10_1"),
            LocalizationManager.GetTranslation("Sheet1/11_1"),
            LocalizationManager.GetTranslation("Sheet1/12_1"),
            LocalizationManager.GetTranslation("Sheet1/13_1"),
            LocalizationManager.GetTranslation("Sheet1/14_1"),
            LocalizationManager.GetTranslation("Sheet1/15_1"),
            LocalizationManager.GetTranslation("Sheet1/16_1"),
            LocalizationManager.GetTranslation("Sheet1/17_1"),
            LocalizationManager.GetTranslation("Sheet1/18_1"),
            LocalizationManager.GetTranslation("Sheet1/19_1"),
            LocalizationManager.GetTranslation("Sheet1/20_1"),
            LocalizationManager.GetTranslation("Sheet1/21_1"),
            LocalizationManager.GetTranslation("Sheet1/22_1"),
            LocalizationManager.GetTranslation("Sheet1/23_1"),
            LocalizationManager.GetTranslation("Sheet1/24_1"),
            LocalizationManager.GetTranslation("Sheet1/25_1"),
            LocalizationManager.GetTranslation("Sheet1/26_1"),
            LocalizationManager.GetTranslation("Sheet1/27_1"),
            LocalizationManager.GetTranslation("Sheet1/28_1"),
            LocalizationManager.GetTranslation("Sheet1/29_1"),
            LocalizationManager.GetTranslation("Sheet1/30_1"),
            LocalizationManager.GetTranslation("Sheet1/31_1"),
            LocalizationManager.GetTranslation("Sheet1/32_1"),
            LocalizationManager.GetTranslation("Sheet1/33_1"),
            LocalizationManager.GetTranslation("Sheet1/34_1"),
            LocalizationManager.GetTranslation("Sheet1/35_1"),
            LocalizationManager.GetTranslation("Sheet1/36_1"),
            LocalizationManager.GetTranslation("Sheet1/37_1"),
            LocalizationManager.GetTranslation("Sheet1/38_1"),
            LocalizationManager.GetTranslation("Sheet1/39_1"),
             };
      namesByLevel = new List<string>() {
            LocalizationManager.GetTranslation("Sheet1/1"),
            LocalizationManager.GetTranslation("Sheet1/2"),
            LocalizationManager.GetTranslation("Sheet1/3"),
            LocalizationManager.GetTranslation("Sheet1/4"),
            LocalizationManager.GetTranslation("Sheet1/5"),
            LocalizationManager.GetTranslation("Sheet1/6"),
            LocalizationManager.GetTranslation("Sheet1/7"),
            LocalizationManager.GetTranslation("Sheet1/8"),
            LocalizationManager.GetTranslation("Sheet1/9"),
            LocalizationManager.GetTranslation("Sheet1/10"),
            LocalizationManager.GetTranslation("Sheet1/11"),
            LocalizationManager.GetTranslation("Sheet1/12"),
            LocalizationManager.GetTranslation("Sheet1/13"),
            LocalizationManager.GetTranslation("Sheet1/14"),
            LocalizationManager.GetTranslation("Sheet1/15"),
            LocalizationManager.GetTranslation("Sheet1/16"),
            LocalizationManager.GetTranslation("Sheet1/17"),
            LocalizationManager.GetTranslation("Sheet1/18"),
            LocalizationManager.GetTranslation("Sheet1/19"),
            LocalizationManager.GetTranslation("Sheet1/20"),
            LocalizationManager.GetTranslation("Sheet1/21"),
            LocalizationManager.GetTranslation("Sheet1/22"),
            LocalizationManager.GetTranslation("Sheet1/23"),
            LocalizationManager.GetTranslation("Sheet1/24"),
            LocalizationManager.GetTranslation("Sheet1/25"),
            LocalizationManager.GetTranslation("Sheet1/26"),
            LocalizationManager.GetTranslation("Sheet1/27"),
            LocalizationManager.GetTranslation("Sheet1/28"),
            LocalizationManager.GetTranslation("Sheet1/29"),
            LocalizationManager.GetTranslation("Sheet1/30"),
            LocalizationManager.GetTranslation("Sheet1/31"),
            LocalizationManager.GetTranslation("Sheet1/32"),
            LocalizationManager.GetTranslation("Sheet1/33"),
            LocalizationManager.GetTranslation("Sheet1/34"),
            LocalizationManager.GetTranslation("Sheet1/35"),
            LocalizationManager.GetTranslation("Sheet1/36"),
            LocalizationManager.GetTranslation("Sheet1/37"),
            LocalizationManager.GetTranslation("Sheet1/38"),
            LocalizationManager.GetTranslation("Sheet1/39"),
    };
      // Lookups match LevelId rather than list position, so the row order does not affect results.
      // Each LevelId must stay unique, because Find returns the first match.
      GnomeAnimation = new List<GnomeAnimationInfo>() {
                new GnomeAnimationInfo(){ LevelId = 1, AnimationName = "_1a_", Data = Dwarfs1 },
                new GnomeAnimationInfo(){ LevelId = 2, AnimationName = "_1c_", Data = Dwarfs1 },
                new GnomeAnimationInfo(){ LevelId = 3, AnimationName = "_2a_", Data = Dwarfs1 },
                new GnomeAnimationInfo(){ LevelId = 4, AnimationName = "_2b_", Data = Dwarfs1 },
                new GnomeAnimationInfo(){ LevelId = 5, AnimationName = "_5a_", Data = Dwarfs1 },
                new GnomeAnimationInfo(){ LevelId = 6, AnimationName = "_5c_", Data = Dwarfs1 },
                new GnomeAnimationInfo(){ LevelId = 7, AnimationName = "_7a_", Data = Dwarfs1 },
                new GnomeAnimationInfo(){ LevelId = 8, AnimationName = "_7b_", Data = Dwarfs1 },
                new GnomeAnimationInfo(){ LevelId = 9, AnimationName = "_8a_", Data = Dwarfs1 },
                new GnomeAnimationInfo(){ LevelId = 10, AnimationName = "_8c_", Data = Dwarfs1 },
                new GnomeAnimationInfo(){ LevelId = 11, AnimationName = "_92_", Data = Dwarfs2   },
                new GnomeAnimationInfo(){ LevelId = 12, AnimationName = "_91_", Data = Dwarfs2   },
                new GnomeAnimationInfo(){ LevelId = 13, AnimationName = "_10a_", Data =   Dwarfs1  },
                new GnomeAnimationInfo(){ LevelId = 14, AnimationName = "_9a_", Data = Dwarfs1},
                new GnomeAnimationInfo(){ LevelId = 15, AnimationName = "_11a_", Data =  Dwarfs1 },
                new GnomeAnimationInfo(){ LevelId = 16, AnimationName = "_12a_", Data = Dwarfs1 },
                new GnomeAnimationInfo(){ LevelId = 17, AnimationName = "hulk_", Data = Dwarfs1 },
                new GnomeAnimationInfo(){ LevelId = 18, AnimationName = "astronaut_", Data = Dwarfs1 },
                new GnomeAnimationInfo(){ LevelId = 19, AnimationName = "wolverine_", Data = Dwarfs1 },
                new GnomeAnimationInfo(){ LevelId = 20, AnimationName = "_10b_", Data =  Dwarfs1 },
                new GnomeAnimationInfo(){ LevelId = 21, AnimationName = "_11b_", Data =  Dwarfs1 },
                new GnomeAnimationInfo(){ LevelId = 22, AnimationName = "angel_", Data = Dwarfs1 },
                new GnomeAnimationInfo(){ LevelId = 23, AnimationName = "_10c_", Data =  Dwarfs1 },
                new GnomeAnimationInfo(){ LevelId = 24, AnimationName = "_10d_", Data =  Dwarfs1 },
                new GnomeAnimationInfo(){ LevelId = 25, AnimationName = "police_", Data = Dwarfs2 },
                new GnomeAnimationInfo(){ LevelId = 26, AnimationName = "_11c_", Data =  Dwarfs1 },
                new GnomeAnimationInfo(){ LevelId = 27, AnimationName = "wrestler_", Data = Dwarfs2 },
                new GnomeAnimationInfo(){ LevelId = 28, AnimationName = "elvis_", Data = Dwarfs1 },
                new GnomeAnimationInfo(){ LevelId = 29, AnimationName = "Burjuy_", Data = Dwarfs3},
                new GnomeAnimationInfo(){ LevelId = 30, AnimationName = "Sumo_", Data = Dwarfs3},
                new GnomeAnimationInfo(){ LevelId = 31, AnimationName = "devil_", Data = Dwarfs2},
                new GnomeAnimationInfo(){ LevelId = 32, AnimationName = "Obelix_", Data = Dwarfs3},
                new GnomeAnimationInfo(){ LevelId = 33, AnimationName = "mario_", Data = Dwarfs1},
                new GnomeAnimationInfo(){ LevelId = 34, AnimationName = "Dumb_", Data = Dwarfs3},
                new GnomeAnimationInfo(){ LevelId = 35, AnimationName = "Nerd_", Data = Dwarfs3},
                new GnomeAnimationInfo(){ LevelId = 36, AnimationName = "mr_t_", Data = Dwarfs2},
                new GnomeAnimationInfo(){ LevelId = 37, AnimationName = "Santa_", Data = Dwarfs3},
                new GnomeAnimationInfo(){ LevelId = 38, AnimationName = "bunny_", Data = Dwarfs1},
                new GnomeAnimationInfo(){ LevelId = 39, AnimationName = "chuck_", Data = Dwarfs1},
            };
      MAX_LEVEL = GnomeAnimation.Count;
      gnomesPool = new List<Gnome>();
    }

    /// <summary>
    /// Parses each skeleton data asset at startup, so the first gnome created does not pay that
    /// cost.
    /// </summary>
    private void PreloadSpineAnimations() {
      Dwarfs1.GetSkeletonData(false);
      Dwarfs2.GetSkeletonData(false);
      Dwarfs3.GetSkeletonData(false);
    }

    /// <summary>
    /// A frameIndex of -1 asks frameManager for an empty frame. Any other value indexes frames
    /// directly, so it must be in range. If the frame is null, nothing is taken from the pool or
    /// created, and the method returns null.
    /// </summary>
    public Gnome CreateGnome(int level = 1, int frameIndex = -1) {
      Frame frame;

      if (frameIndex == -1)
        frame = GameController.instance.frameManager.GetEmptyFrame();
      else
        frame = GameController.instance.frameManager.frames[frameIndex];
      if (frame != null) {
        Gnome gnome;
        // Taking the last element keeps the choice constant-time. Remove then drops that same
        // instance from the list.
        if (gnomesPool.Count > 0) {
          gnome = gnomesPool[gnomesPool.Count - 1];
          gnome.gameObject.SetActive(true);
          gnomesPool.Remove(gnome);
        }
        else
          gnome = Instantiate(gnomePrefab, GameController.instance.frameManager.transform);
        gnome.Init(level);
        gnome.SetFrame(frame);
        // The event fires before the animation info is set, so listeners see the gnome already
        // initialized and framed but not yet animated.
        EventManager.FireEvent("gnome_created");
        SetAnimationLevelForGnome(gnome, level);
        return gnome;
      }
      return null;
    }

    /// <summary>
    /// For a level with no table row, the gnome keeps whatever animation info it had, possibly one
    /// left over from its previous use in the pool.
    /// </summary>
    public void SetAnimationLevelForGnome(Gnome gnome, int level) {
      var levelInfo = GetGnomeAnimInfo(level);
      if (levelInfo != null)
        gnome.SetAnitmationInfo(levelInfo);
      else {
        Debug.Log($"level = {level} not found");
      }
    }

    /// <summary>
    /// This is a linear search that returns null when no row matches, for example for level 0 or
    /// 40.
    /// </summary>
    public GnomeAnimationInfo GetGnomeAnimInfo(int level) {
      return GnomeAnimation.Find(x => x.LevelId == (debug ? lvldebug : level));
    }

    /// <summary>
    /// The gnome is deactivated and pooled instead of destroyed, so CreateGnome can reactivate the
    /// same instance later.
    /// </summary>
    public void DestroyGnome(Gnome gnome) {
      gnome.gameObject.SetActive(false);
      gnomesPool.Add(gnome);
      EventManager.FireEvent("gnome_removed");
    }
  }
}
