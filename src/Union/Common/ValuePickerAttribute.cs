using UnityEngine;

namespace Union.Common {
	/// <summary>
	/// Marks a ValuePicker field for its inspector drawer.
	/// </summary>
	public class ValuePickerAttribute : PropertyAttribute {
	}
}
