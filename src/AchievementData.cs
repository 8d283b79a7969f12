/*
 * Serializable record of per-achievement stars, claim flags and progress, created with seven slots
 * each: zero stars, zero progress and every slot already marked claimed.
 */
using System.Collections.Generic;

[System.Serializable]
public class AchievementData
{
    public const int MERGE_EXPLORER = 0;
    public const int NOVICE_MERGER = 1;
    public const int TINY_SPENDER = 2;
    public const int LITTLE_MAYOR = 3;
    public const int GOTTA_TAP_FAST = 4;
    public const int UNPACKER_BRONZE = 5;
    public const int MYSTERY_HERO = 6;

    /// <summary>
    /// All three lists are read by the integer constants above as indices.
    /// </summary>
    public List<int> starByAchievment;
    public List<bool> isClaimedByAchievment;
    public List<int> progressByAchievement;

    public AchievementData()
    {
        starByAchievment = new List<int> { 0, 0, 0, 0, 0, 0, 0 };
        isClaimedByAchievment = new List<bool> { true, true, true, true, true, true, true };
        progressByAchievement = new List<int> { 0, 0, 0, 0, 0, 0, 0 };
    }
}
