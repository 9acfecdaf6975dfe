using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Types a message into its Text (or TextMesh) one character every interval seconds, then calls onFinishCB.
// In a TextMesh the lines wrap at maxWidth (between words, or between any characters when bSeperatedByChar)
// and only the last lines that fit in maxHeight show.
public class TextTyper : MonoBehaviour
{
	public MyUtils.MyCallback onFinishCB;
	public bool bSpeedUp;			// types faster while the mouse button is held
	public bool bSeperatedByChar;	// for languages without spaces between words
	public float maxWidth;			// 0: no limit
	public float maxHeight;			// 0: no limit

	const float SPEED_UP_FACTOR = 4f;

	Text text;
	TextMesh textMesh;
	string message = string.Empty;
	int shownLength;
	float interval;
	float elapsed;
	bool bTyping;

	public void begin(string msg, float aInterval)
	{
		findTarget();
		// Wrapped once up front, so lines don't jump as characters appear.
		message = wrap(msg ?? string.Empty);
		interval = aInterval;
		shownLength = 0;
		elapsed = 0f;
		bTyping = true;
		setText(string.Empty);
		// An empty message or a zero interval finishes at once and still calls onFinishCB.
		if (message.Length == 0 || interval <= 0f) {
			displayFull();
		}
	}

	// shows the whole message at once and finishes
	public void displayFull()
	{
		// Guarded so onFinishCB runs only once per begin.
		if (bTyping) {
			shownLength = message.Length;
			setText(message);
			finish();
		}
	}

	// stops typing where it is
	public void stop()
	{
		bTyping = false;
	}

	void Update()
	{
		if (!bTyping) {
			return;
		}
		float dt = Time.deltaTime;
		if (bSpeedUp && Input.GetMouseButton(0)) {
			dt *= SPEED_UP_FACTOR;
		}
		elapsed += dt;
		// A long frame can add several characters; the leftover time carries over.
		while (elapsed >= interval && shownLength < message.Length) {
			elapsed -= interval;
			shownLength = nextLength(shownLength);
		}
		setText(message.Substring(0, shownLength));
		if (shownLength >= message.Length) {
			finish();
		}
	}

	void finish()
	{
		bTyping = false;
		if (onFinishCB != null) {
			onFinishCB();
		}
	}

	// one more character; a rich text tag comes whole
	int nextLength(int i)
	{
		// Skips whole tags, so a half tag never shows; a '<' with no '>' is typed as a plain
		// character.
		while (i < message.Length && message[i] == '<') {
			int end = message.IndexOf('>', i);
			if (end < 0) {
				break;
			}
			i = end + 1;
		}
		// In "a<b>c", from 1 this returns 5, showing "a<b>c".
		return Mathf.Min(i + 1, message.Length);
	}

	void findTarget()
	{
		if (text != null || textMesh != null) {
			return;
		}
		// A TextMesh on this object wins; otherwise a UI Text here or below is used.
		if (!TryGetComponent(out textMesh)) {
			text = GetComponentInChildren<Text>();
			if (text == null) {
				text = GetComponent<Text>();
			}
		}
	}

	void setText(string str)
	{
		if (textMesh != null) {
			textMesh.text = lastLines(str);
		} else if (text != null) {
			text.text = str;
		}
	}

	// a character of a TextMesh is about fontSize * characterSize / 10 high and half as wide
	float charHeight()
	{
		return (textMesh != null) ? textMesh.fontSize * textMesh.characterSize / 10f : 0f;
	}

	string wrap(string msg)
	{
		float h = charHeight();
		if (maxWidth <= 0f || h <= 0f) {
			return msg;
		}
		// Character width is taken as half the height: fontSize 20 and characterSize 1 give height
		// 2, so maxWidth 10 fits 10 characters.
		int maxChars = Mathf.Max(1, (int)(maxWidth / (h / 2f)));
		List<string> lines = new List<string>();
		foreach (string para in msg.Split('\n')) {
			string line = string.Empty;
			string[] parts = bSeperatedByChar ? null : para.Split(' ');
			int count = bSeperatedByChar ? para.Length : parts.Length;
			for (int i = 0; i < count; i++) {
				string part = bSeperatedByChar ? para[i].ToString() : parts[i];
				string sep = (bSeperatedByChar || line.Length == 0) ? string.Empty : " ";
				if (line.Length > 0 && line.Length + sep.Length + part.Length > maxChars) {
					lines.Add(line);
					line = string.Empty;
					sep = string.Empty;
				}
				line += sep + part;
				// a word longer than a line is broken
				while (line.Length > maxChars) {
					lines.Add(line.Substring(0, maxChars));
					line = line.Substring(maxChars);
				}
			}
			lines.Add(line);
		}
		return string.Join("\n", lines);
	}

	string lastLines(string str)
	{
		float h = charHeight();
		if (maxHeight <= 0f || h <= 0f) {
			return str;
		}
		// Keeps the newest lines, so long text scrolls up as it types.
		int maxLines = Mathf.Max(1, (int)(maxHeight / h));
		string[] lines = str.Split('\n');
		if (lines.Length <= maxLines) {
			return str;
		}
		return string.Join("\n", lines, lines.Length - maxLines, maxLines);
	}
}
