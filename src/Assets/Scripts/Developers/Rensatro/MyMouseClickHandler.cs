using UnityEngine;
using UnityEngine.EventSystems;

// Mouse clicks on a UI block, sent with the block's transform: left click, right click, or a press held LONG_PRESS_TIME seconds.
public class MyMouseClickHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
{
	const float LONG_PRESS_TIME = 0.5f;

	public MyTransformEvent onLeftClick = new MyTransformEvent();
	public MyTransformEvent onRightClick = new MyTransformEvent();
	public MyTransformEvent onLongPress = new MyTransformEvent();

	bool bPressed;
	bool bLongPressTriggered;
	float pressedTime;

	void Update()
	{
		if (bPressed && !bLongPressTriggered) {
			pressedTime += Time.deltaTime;
			if (pressedTime >= LONG_PRESS_TIME) {
				bLongPressTriggered = true;
				onLongPress.Invoke(transform);
			}
		}
	}

	void OnDisable()
	{
		bPressed = false;
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		bPressed = true;
		bLongPressTriggered = false;
		pressedTime = 0f;
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		bPressed = false;
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (!enabled) {
			return;
		}
		// a click ends in the frame its button is released
		if (Input.GetMouseButtonUp(1)) {
			onRightClick.Invoke(transform);
		} else if (!bLongPressTriggered) {
			onLeftClick.Invoke(transform);
		}
	}
}
