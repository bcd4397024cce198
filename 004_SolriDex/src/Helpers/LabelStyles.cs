/*
 * Names the label styles, with implicit values in declaration order; inserting a member renumbers
 * everything after it.
 */
namespace SolriDex.Helpers
{
    #region Enum

    public enum LabelStyles
    {
        LabelWhite, // values location: 0
        LabelPrimary,
        LabelSecondary,
        LabelTertiary,
        LabelGray,
        LabelLightGray,
        LabelMediumGray,
        LabelDarkGray,
        LabelDarkerGray,

        // View specific
        LabelSuccess,
        LabelInfo,
        LabelDanger,
        LabelError
    }

    #endregion
}
