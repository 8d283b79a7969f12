/// <summary>
/// Achievements counted by the board; each value is the AchievementData index it advances.
/// </summary>
public class AchievementController
{
    public enum AchievmentID
    {
        GNOME_UNLOCK = AchievementData.MERGE_EXPLORER,
        MERGE_COUNT_50 = AchievementData.NOVICE_MERGER,
        MERGE_COUNT_500 = AchievementData.LITTLE_MAYOR
    }
}

/// <summary>
/// Achievements counted by the Market.
/// </summary>
public static class AchievementId
{
    public const int GnomeBought = AchievementData.TINY_SPENDER;
}
