// Stand-in for TMPro.TextMeshProUGUI (TextMesh Pro): a UI text label.
using UnityEngine.UI;

namespace TMPro
{
	public class TextMeshProUGUI : MaskableGraphic
	{
		public string text { get; set; } = "";
	}
}
