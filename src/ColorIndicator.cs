using UnityEngine;

// Shows the colour being drawn with; setColor changes it and tells onSetColorCB.
public class ColorIndicator : MonoBehaviour
{
	public delegate void OnSetColorDelagte(Color color);

	public OnSetColorDelagte onSetColorCB;

	public Color getColor()
	{
		return MyUtils.getColor(gameObject);
	}

	public void setColor(Color color)
	{
		MyUtils.setColor(gameObject, color);
		if (onSetColorCB != null) {
			onSetColorCB(color);
		}
	}
}
