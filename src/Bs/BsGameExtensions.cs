namespace Bs {
public static class BsGameExtensions {

	// Tells if any bit of the flag is set in the log mask.
	public static bool IsFlag(this BsGame.xLogs xLog, BsGame.xLogs flag) {
		// A zero flag always yields false; nothing can overlap it.
		return (xLog & flag) != 0;
	}
}
}
