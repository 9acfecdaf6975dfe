/*
 * Gives potion sprites fixed x and y display offsets when initOffset is called.
 */
using UnityEngine;

public class PotionSprite : ItemSprite
{
	public void initOffset()
	{
		offsetX = -0.4f;
		offsetY = 0.62f;
	}
}
