namespace Bs
{
	/// <summary>
	/// Listener of the performance settings held by BsGlobals (SetPerformance/FinishPerformance).
	/// </summary>
	public interface BsPerformanceListener
	{
		/// <summary>
		/// Asks the current listener if the performance may be changed, false queues the new one.
		/// </summary>
		bool OnPerformanceIsChanging(BsGlobals.PerformanceSettings newPerformance);

		/// <summary>
		/// Tells the listener its performance is the current one.
		/// </summary>
		void OnPerformanceIsChanged(BsGlobals.PerformanceSettings newPerformance);

		/// <summary>
		/// Tells the listener its performance is no longer the current one.
		/// </summary>
		void OnPerformanceIsTerminated();
	}
}
