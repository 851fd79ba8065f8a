// Stand-in for UnityEngine.UI.RawImage (Unity UI): shows a texture.
namespace UnityEngine.UI
{
	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }

		/// <summary>Sizes the rectangle to the texture's pixel size (a texture without pixels leaves it as it is).</summary>
		public override void SetNativeSize()
		{
			if (texture != null && texture.width > 0 && texture.height > 0) rectTransform.sizeDelta = new Vector2(texture.width, texture.height);
		}
	}
}
