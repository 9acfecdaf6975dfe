using UnityEngine;

// A place a dragged object can be dropped on: lights up in dropColor while something is over it.
public class Droppable : MonoBehaviour
{
	public Color dropColor = new Color(0f, 1f, 0f, 0.5f);

	bool bHasOrgColor;
	Color orgColor;

	void Awake()
	{
		keepOrgColor();
	}

	void keepOrgColor()
	{
		if (!bHasOrgColor) {
			orgColor = MyUtils.getColor(gameObject);
			bHasOrgColor = true;
		}
	}

	public virtual void changeColor()
	{
		keepOrgColor();
		MyUtils.setColor(gameObject, dropColor);
	}

	public virtual void restoreColor()
	{
		if (bHasOrgColor) {
			MyUtils.setColor(gameObject, orgColor);
		}
	}
}
