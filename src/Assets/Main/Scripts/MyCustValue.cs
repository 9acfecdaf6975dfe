using UnityEngine;

// Custom values kept on a list block or button (its index, an id...), read back when it is clicked.
public class MyCustValue : MonoBehaviour
{
	public int num1;
	public int num2;
	public string str1;
}
