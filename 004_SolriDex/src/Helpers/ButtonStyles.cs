/*
 * Names the button styles, with the general ones first and the view-specific ones after; values
 * follow declaration order.
 */
namespace SolriDex.Helpers
{
    #region Enum

    public enum ButtonStyles
    {
        ButtonPrimary,  // values location: 0
        ButtonSecondary,
        ButtonTertiary,
        ButtonTransparentBlack,
        ButtonWhite,

        // View specific
        ButtonDarkerGray,
        ButtonDarkGray,
        ButtonMediumGray,
        ButtonDanger
    }

    #endregion
}
