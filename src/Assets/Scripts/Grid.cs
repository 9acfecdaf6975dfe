/*
 * Board cell that records up to two equipment occupants plus an edge flag, and is visible only as
 * a coloured overlay. Every change of state ends in initColor. That method hides the cell, then
 * chooses the error colour, the warning colour on edges, orange for two occupants or the base
 * highlight for one. An empty cell restores its colour and stays hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class Grid : Droppable
{
	public int row;
	public int col;

	public bool bEdge = false;
	public bool bError = false;

	public EquipmentSprite occupiedEQ;
	public EquipmentSprite occupiedEQ2;
	public Color warningColor = Color.yellow;
	public Color errorColor = Color.red;

	public override string ToString ()
	{
		return "[Grid: (" + row + "," + col + ")]";
	}

	public void reset()
	{
		bEdge = false;
		occupiedEQ = null;
		occupiedEQ2 = null;

		initColor ();
	}

	public void setAsOccupied(EquipmentSprite eq)
	{
		occupiedEQ = eq;
		bEdge = false;

		initColor ();
	}

	public void setAsNotOccupied()
	{
		occupiedEQ = null;
		// On an edge cell the second occupant is kept; only clearing a non-edge cell drops it as
		// well.
		if (!bEdge) {
			occupiedEQ2 = null;
		}
		bEdge = false;

		initColor ();
	}

	public bool isOccupied(EquipmentSprite exclusiveEQ = null)
	{
		// With no excluded equipment, any occupant makes the cell occupied. With one given, slots
		// holding that equipment count as empty.
		if (exclusiveEQ == null) {
			return occupiedEQ != null || occupiedEQ2 != null;
		} else {
			return (occupiedEQ != null && occupiedEQ != exclusiveEQ) || (occupiedEQ2 != null && occupiedEQ2 != exclusiveEQ);
		}
	}

	public void initColor()
	{
		// The cell is hidden first, so only the branches that apply a colour make it visible
		// again.
		gameObject.SetActive (false);

		// The error state takes priority over every occupancy state.
		if (bError) {
			changeColorAsError ();
		} else if (occupiedEQ != null && occupiedEQ2 != null) {
			if (bEdge) {
				changeColorAsWarning ();
			} else {
				MyUtils.setColor (gameObject, MyColor.orange);
				gameObject.SetActive (true);
			}
		} else if (occupiedEQ != null || occupiedEQ2 != null) {
			if (bEdge) {
				changeColorAsWarning ();
			} else {
				changeColor ();
			}
		} else {
			restoreColor ();
		}
	}

	private void changeColorAsWarning()
	{
		MyUtils.setColor (gameObject, warningColor);
		gameObject.SetActive (true);
	}

	private void changeColorAsError()
	{
		MyUtils.setColor (gameObject, errorColor);
		gameObject.SetActive (true);
	}

	public override void changeColor ()
	{
		base.changeColor ();

		gameObject.SetActive(true);
	}

	public override void restoreColor ()
	{
		base.restoreColor ();

		gameObject.SetActive(false);
	}
}
