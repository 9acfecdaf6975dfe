using UnityEngine;
using UnityEngine.UI;

// a block of the skill tree (SkillTreeDialog), standing for one player skill
public class SkillBlock : MonoBehaviour {

	public PlayerSkill.Type skillType = PlayerSkill.Type.Unknown;

	private Color origColor = Color.white;
	private bool bColorSaved;

	void saveColor() {
		Image img = GetComponent<Image>();
		if (!bColorSaved && img != null) {
			origColor = img.color;
			bColorSaved = true;
		}
	}

	// a learned skill is shown bright
	public void highlight() {
		saveColor();
		Image img = GetComponent<Image>();
		if (img != null) {
			img.color = Color.white;
		}
	}

	public void restoreColor() {
		saveColor();
		Image img = GetComponent<Image>();
		if (img != null) {
			img.color = origColor;
		}
	}
}
