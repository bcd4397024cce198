/*
 * Names the background styles. VerticalRow passes a member's name, not its number, to StyleHelper,
 * so renaming a member changes the style name that is requested.
 */
namespace SolriDex.Helpers
{
    public enum BackgroundStyles
    {
        BackgroundWhite, // values location: 0
        BackgroundLightGray,
        BackgroundMediumGray,
        BackgroundBlack,

        // View specific
        BackgroundPrimary,
        BackgroundPrimaryDark,
        BackgroundSecondary,
        BackgroundTertiary,
        BackgroundDarkGray,
        BackgroundDarkerGray,
        BackgroundGray,
        BackgroundSuccess,
        BackgroundSuccessDark,
        BackgroundInfo,
        BackgroundDanger,
        BackgroundDangerDark,
        BackgroundDangerDarker,

        // Brand 2 Specific
        BackgroundInfoDark
    }
}
