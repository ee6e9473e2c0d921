using Union.Common;
using Union.Common.Globals;
using Union.Visuals;
using Union.Services.Advertiser;
using UnityEngine;

namespace Union.Menu.Proto
{
public class AddNumberButton : BasicNumberButton
{
	public string AdditionTarget;
}
}
