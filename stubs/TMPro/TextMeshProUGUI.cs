// Stand-in for TMPro.TMP_Text and TMPro.TextMeshProUGUI (TextMesh Pro): a UI text label.
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic
	{
		public virtual string text { get; set; } = "";
	}

	public class TextMeshProUGUI : TMP_Text { }
}
