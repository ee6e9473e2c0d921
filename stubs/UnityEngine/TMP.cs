// Stand-in for TextMesh Pro (TMPro): only the two names the project uses and does not declare itself (TMPro.cs and
// TextCore.cs declare the rest); the input field keeps its text.
namespace TMPro
{
	public enum TagType
	{
		None = 0,
		NumericalValue = 1,
		StringValue = 2,
		ColorValue = 4,
	}

	public class TMP_InputField : UnityEngine.UI.Selectable
	{
		public string text { get; set; } = "";
	}
}
