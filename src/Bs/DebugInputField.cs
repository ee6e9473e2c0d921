namespace Bs
{
	/// <summary>
	/// The last text typed into the debug input, polled and answered by BsGlobals.
	/// </summary>
	public static class DebugInputField
	{
		// The typed text, or the answer to it, null when there is nothing
		public static string LastText;

		// Prefix of an answer
		public static string LastText_PrintPrefix_OK = "OK: ";
	}
}
