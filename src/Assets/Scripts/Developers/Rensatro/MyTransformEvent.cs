/*
 * A serializable UnityEvent carrying a Transform, so listeners can be assigned in the Inspector.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class MyTransformEvent : UnityEvent<Transform>
{
}
