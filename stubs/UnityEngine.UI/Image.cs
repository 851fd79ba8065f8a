// Stand-in for UnityEngine.UI.Image (Unity UI): shows a sprite; the fill amount is kept as data.
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		internal float m_fillAmount = 1f;

		public Sprite sprite { get; set; }
		public float fillAmount { get { return m_fillAmount; } set { m_fillAmount = Mathf.Clamp01(value); } }

		/// <summary>Sprites here are blank placeholders without pixels, so the rectangle keeps its size.</summary>
		public override void SetNativeSize() { }
	}
}
