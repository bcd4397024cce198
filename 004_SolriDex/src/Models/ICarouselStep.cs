/*
 * Defines carousel step contracts in which every step validates itself. A step signals that it is
 * done through a ContinueToNextStep event, either with no data or with a typed ICarouselStepReturn
 * result that GetStepData also returns.
 */
namespace SolriDex.Models
{
    public delegate void SendEventHandler(object source);

    public interface ICarouselStepBase
    {
        bool ValidateStep();
    }

    public interface ICarouselStep : ICarouselStepBase
    {
        event SendEventHandler ContinueToNextStep;
    }

    public delegate void SendResultEventHandler<T>(object source, T Result);

    public interface ICarouselStep<T> : ICarouselStepBase where T : ICarouselStepReturn
    {
        event SendResultEventHandler<T> ContinueToNextStep;

        T GetStepData();
    }
}
