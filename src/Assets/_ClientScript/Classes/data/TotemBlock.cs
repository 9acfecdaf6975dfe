/*
 * Holds a totem block's type, level and its axis positions; addAxis skips duplicates, so axisList
 * stays free of repeats.
 */
using UnityEngine;
using System.Collections.Generic;

public class TotemBlock : MonoBehaviour {

	public Totem.Type type;
	public int level;
	public List<Vector2> axisList = new List<Vector2>();

	public override string ToString() {
		return "[TotemBlock: " + type + "] level: " + level; 
	}

	public void addAxis (Vector2 v) {
		if (!axisList.Contains(v)) {
			axisList.Add(v);
		}
	}
}
