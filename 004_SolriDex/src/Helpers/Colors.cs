/*
 * Names the app's colors, with implicit values in declaration order, so inserting a member shifts
 * every later value. Some names match style names, such as ButtonPrimary and BackgroundSuccess.
 */
namespace SolriDex.Helpers
{
    public enum Colors
    {
        Primary, // values location: 0
        PrimaryDark,
        PrimaryDarker,
        ButtonPrimary,
        Secondary,
        ButtonSecondary,
        Tertiary,
        ButtonTertiary,
        White,
        Black,
        LightGray,
        MediumGray,
        DarkGray,
        DarkerGray,

        // View specific
        TextGray,
        TextSuccess,
        TextDanger,
        TextInfo,
        BackgroundSuccess,
        BackgroundDanger,
        BackgroundDangerDark,
        BackgroundInfo,
        TextError,

        // Brand 2 Specific
        BackgroundInfoDark
    }
}
