/*
 * Declares how many decimal places a time keeps and how it is cut to that many places. Each member
 * carries a localization key for its display name.
 */
namespace evdaro.Competition
{
    /// <summary>
    /// Each value equals the count of decimal digits, so p1_1000 is 3 and 10^3 = 1000 steps per
    /// unit.
    /// </summary>
    public enum Precision
    {
        [Localization.LocalizedEnumDisplayName("p1_1")]
        p1_1 = 0,
        [Localization.LocalizedEnumDisplayName("p1_10")]
        p1_10 = 1,
        [Localization.LocalizedEnumDisplayName("p1_100")]
        p1_100 = 2,
        [Localization.LocalizedEnumDisplayName("p1_1000")]
        p1_1000 = 3,
        [Localization.LocalizedEnumDisplayName("p1_10000")]
        p1_10000 = 4
    }

    /// <summary>
    /// Values 0 to 3 are fixed explicitly, and each display key matches its member name.
    /// </summary>
    public enum RoundingMode
    {
        [Localization.LocalizedEnumDisplayName("Trim")]
        Trim = 0,
        [Localization.LocalizedEnumDisplayName("Round")]
        Round = 1,
        [Localization.LocalizedEnumDisplayName("RoundUp")]
        RoundUp = 2,
        [Localization.LocalizedEnumDisplayName("RoundDown")]
        RoundDown = 3
    }
}
