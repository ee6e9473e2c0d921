/*
 * Declares a callback contract for holders of a camera interactor, plus the state and run-mode
 * enums.
 */
namespace Union.Visuals
{
    public interface IPureCameraInteractorHolder
    {
        /// <summary>
        /// The holder returns a processing result to the interactor, while skipping returns
        /// nothing.
        /// </summary>
        PureCameraInteractor.ProcessingResult OnInteractorIsProcessing(PureCameraInteractor interactor);
        void OnInteractorIsSkipping(PureCameraInteractor interactor);
    }

    public enum States
    {
        Start, End, None
    }

    /// <summary>
    /// Unlike States, this has no None value, and it fixes Start at 0 and End at 1.
    /// </summary>
    public enum CurrentStates
    {
        Start = 0,
        End = 1
    }

    public enum RunMode
    {
        Update,
        FixedUpdate
    }
}
