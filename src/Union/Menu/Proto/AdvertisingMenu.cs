using Union.Common;
using Union.Services;

namespace Union.Menu.Proto
{
public class AdvertisingMenu : ServiceMenu
{
	public string CloseTransition;

	private bool isAdvertisingStarted;

	/// <summary>
	/// The back transition takes precedence. If both targets are empty the menu stays open.
	/// </summary>
	public void CloseNow()
	{
		if ( ! string.IsNullOrEmpty(Scene.BackTransitionTargetName)) {
			TransitionBack();
		}else if ( ! string.IsNullOrEmpty(CloseTransition)) {
			TransitionTo(CloseTransition);
		}
	}

	protected override void OnAdvertisingFinished()
	{
		base.OnAdvertisingFinished();
	}
	
	protected override void OnControlIsLoading()
	{
		base.OnControlIsLoading();
		
		isAdvertisingStarted = false;
	}
	
	protected override void OnControlIsEnabled()
	{
		base.OnControlIsEnabled();
	}
	
	protected override void OnControlIsDisabled()
	{
		base.OnControlIsDisabled();
		
		isAdvertisingStarted = false;
	}
	
	protected override void OnControlIsActiveUpdating()
	{
		base.OnControlIsActiveUpdating();

		// The flag makes ShowAd run once per activation. It is cleared on load, on disable and on
		// each ad outcome.
		if ( ! isAdvertisingStarted) {
			isAdvertisingStarted = true;
			ShowAd();
		}
	}
	
	public override void OnAdvertisingEvent(Advertiser.ShowResults showResult)
	{
		base.OnAdvertisingEvent(showResult);

		// Finished only clears the flag, so while the menu stays active the next active update
		// calls ShowAd again.
		if (showResult == Advertiser.ShowResults.Failed || showResult == Advertiser.ShowResults.Skipped || showResult == Advertiser.ShowResults.NotReady) {
			isAdvertisingStarted = false;
			CloseNow();
		}else if (showResult == Advertiser.ShowResults.Finished) {
			isAdvertisingStarted = false;
		}
	}
}
}
