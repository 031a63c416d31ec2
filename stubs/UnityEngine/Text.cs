// Stand-in for UnityEngine.TextMesh and Font (Unity engine): the text and its look are kept, nothing is drawn.
namespace UnityEngine
{
	public enum TextAlignment { Left = 0, Center = 1, Right = 2 }
	/// <summary>
	/// Unity has nine anchors; only five are here.
	/// </summary>
	public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, MiddleLeft = 3, MiddleRight = 5, LowerCenter = 7 }

	public class Font : Object
	{
		public Font() { name = ""; }

		public Material material { get; } = new Material((Shader)null) { name = "Font Material" };
	}

	public class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Color color { get; set; } = Color.white;
		public Font font { get; set; }
		public TextAlignment alignment { get; set; } = TextAlignment.Left;
		public TextAnchor anchor { get; set; } = TextAnchor.UpperLeft;
	}
}
