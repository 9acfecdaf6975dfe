using System.Collections.Generic;
using UnityEngine;

// Plays its sprites one after another on its Image or SpriteRenderer, one every frameInterval seconds.
// At the end of the list it calls onFinishCB (which may set up the next animation), else it starts again.
public class MyImageAnimation : MonoBehaviour
{
	public delegate void OnFinishDelegate(GameObject imgObj, string mainFilename, string spriteSheetName);

	public OnFinishDelegate onFinishCB;
	public string mainFilename;
	public string spriteSheetName;
	public float frameInterval = 0.2f;

	List<Sprite> sprites = new List<Sprite>();
	int index;
	float elapsed;

	public void clearSpriteList()
	{
		sprites.Clear();
		index = 0;
		elapsed = 0f;
	}

	/// <summary>
	/// The first sprite is shown at once; the others follow one every frameInterval.
	/// </summary>
	public void addSprite(Sprite sprite)
	{
		sprites.Add(sprite);
		if (sprites.Count == 1) {
			MyUtils.changeSprite(gameObject, sprite);
		}
	}

	void Update()
	{
		if (sprites.Count == 0) {
			return;
		}
		elapsed += Time.deltaTime;
		if (elapsed < frameInterval) {
			return;
		}
		// Subtracting keeps the leftover time, so frames keep their pace when a frame runs long.
		elapsed -= frameInterval;
		index++;
		if (index >= sprites.Count) {
			index = 0;
			if (onFinishCB != null) {
				// The callback may clear and refill the list. If it leaves the list empty, nothing
				// more is shown.
				onFinishCB(gameObject, mainFilename, spriteSheetName);
				if (sprites.Count == 0) {
					return;
				}
			}
		}
		MyUtils.changeSprite(gameObject, sprites[index]);
	}
}
