using UnityEngine;

// Animation events of a clip call trigger1..3, which run the callbacks the code set.
public class MyAnimationEventTrigger : MonoBehaviour
{
	public MyUtils.MyCallback callback1;
	public MyUtils.MyCallback callback2;
	public MyUtils.MyCallback callback3;

	/// <summary>
	/// A clip's animation event finds this method by its name. An unset callback makes the event do
	/// nothing.
	/// </summary>
	public void trigger1()
	{
		if (callback1 != null) {
			callback1();
		}
	}

	public void trigger2()
	{
		if (callback2 != null) {
			callback2();
		}
	}

	public void trigger3()
	{
		if (callback3 != null) {
			callback3();
		}
	}
}
