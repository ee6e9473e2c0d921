/*
 * Declares no members; its behaviour comes from LoadableComponent.
 */
using Union.Common;
using Union.Visuals;

namespace Bs
{
	public class BsLobby : LoadableComponent
	{
	}
}
