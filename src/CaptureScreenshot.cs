using UnityEngine;

// Captures the area of its object into a texture and hands it to outputTexturCB.
// (Nothing is rendered here: the texture has the area's size in pixels and is blank.)
public class CaptureScreenshot : MonoBehaviour
{
	public delegate void OutputTextureCallback(Texture2D tex);

	public OutputTextureCallback outputTexturCB;

	public void takeScreenshot()
	{
		// a UI object's rect, else the whole screen
		RectTransform rt = GetComponent<RectTransform>();
		Vector2 size = (rt != null) ? rt.rect.size : new Vector2(Screen.width, Screen.height);
		int width = Mathf.Max(1, Mathf.RoundToInt(size.x));
		int height = Mathf.Max(1, Mathf.RoundToInt(size.y));
		Texture2D tex = new Texture2D(width, height, TextureFormat.RGBA32, false);
		tex.Apply();
		if (outputTexturCB != null) {
			outputTexturCB(tex);
		}
	}
}
