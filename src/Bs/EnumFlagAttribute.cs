using UnityEngine;

namespace Bs {
	/// <summary>
	/// Marks an enum field whose values are combined as flags (shown as a mask in the inspector).
	/// </summary>
	public class EnumFlagAttribute : PropertyAttribute {
	}
}
