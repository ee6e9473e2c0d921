using Bs;
using UnityEngine;
using Union.Session;
using Union.Common;

namespace Bs
{
	/// <summary>
	/// In game Level source.
	/// </summary>
	public class BsLevelSource : SessionLevelSource
	{	
	}
}
