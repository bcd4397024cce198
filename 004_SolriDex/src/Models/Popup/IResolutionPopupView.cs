namespace SolriDex.Models.Popup
{
    /// <summary>
    /// Popup view whose Resolution completes with the user's answer.
    /// </summary>
    public interface IResolutionPopupView<T> : IPopupView, IHasResolution<T>
    {
    }
}
