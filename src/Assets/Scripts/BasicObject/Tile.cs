/*
 * Holds a map tile's index, sector, grid axis coordinates (-9999 until assigned) and two state
 * flags.
 */
using UnityEngine;

public class Tile : MonoBehaviour {
	
	public int		index;
	public int		sector;
	public int		axisX = -9999;
	public int		axisY = -9999;
	public bool		bHaveObject;
	public bool		bIsFinal;

	public override string ToString () {
		return ("[Tile: "+index+"] sector: "+sector+", axis: ("+axisX+","+axisY+")");
	}
}
