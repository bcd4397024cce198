namespace SolriDex.Models
{
    /// <summary>
    /// Marks the value a carousel step hands on when it continues.
    /// </summary>
    public interface ICarouselStepReturn
    {
    }
}
