/*
 * Holds the 6 by 6 grid of cell objects and finds groups of like tiles around a cell. GetMatches
 * collects matching neighbours for a placed tile. GetMatchesWithMax tries neighbour types on an
 * empty cell until one yields a match, and GetItemHasFoodorGold picks the cells high enough to pay
 * out. The bounds 5 and 4 in the lookups assume that Data.Rows and Data.Columns are 6.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class ItemArray {
	private GameObject[,] items = new GameObject[Data.Rows, Data.Columns];

	public GameObject this[int row, int column]{
		get{
			return items[row, column];
		}set{
			items[row, column] = value;
		}
	}

	/// <summary>
	/// Returns every cell at level 3 or above, whatever its type; the caller decides what each type
	/// pays.
	/// </summary>
	public List<GameObject> GetItemHasFoodorGold(){
		var result = new List<GameObject> ();
		for (int i = 0; i < Data.Rows; i++) {
			for (int j = 0; j < Data.Columns; j++) {
				if(items[i,j].GetComponent<ItemScript>().Level > 2){
					result.Add(items[i,j]);
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Tries the orthogonal neighbours of an empty cell, highest level first. For each wood or
	/// stone neighbour it copies that type and level onto go, and keeps them if GetMatches then
	/// finds two or more cells. Otherwise it sets go back to Empty and tries the next. It returns
	/// null when none works, leaving go Empty.
	/// </summary>
	public List<GameObject> GetMatchesWithMax(GameObject go){
		List<GameObject> result = new List<GameObject> ();
		var script = go.GetComponent<ItemScript> ();
		if (script.Row > 0)
			result.Add (items [script.Row - 1, script.Column]);
		if (script.Row < 5)
			result.Add (items [script.Row + 1, script.Column]);
		if (script.Column > 0)
			result.Add (items [script.Row, script.Column - 1]);
		if (script.Column < 5)
			result.Add (items [script.Row, script.Column + 1]);
		result = result.OrderByDescending (x => x.GetComponent<ItemScript> ().Level).ToList ();
		foreach (var item in result) {
			if(item.GetComponent<ItemScript>().Type == Data.Types.Wood || item.GetComponent<ItemScript>().Type == Data.Types.Stone){
				go.GetComponent<ItemScript>().Type = item.GetComponent<ItemScript>().Type;
				go.GetComponent<ItemScript>().Level = item.GetComponent<ItemScript>().Level;
				List<GameObject> tempResult = GetMatches(go);
				if(tempResult.Count > 1){
					return tempResult;
				}
				go.GetComponent<ItemScript>().Type = Data.Types.Empty;
			}
		}
		return null;
	}

	/// <summary>
	/// Collects the like cells around go, never go itself. For each matching orthogonal neighbour
	/// it adds that neighbour and the cell two steps on in the same line. The top and bottom
	/// neighbours also add the matching diagonals beside them.
	/// </summary>
	public List<GameObject> GetMatches(GameObject go){
		List<GameObject> result = new List<GameObject> ();
		var script = go.GetComponent<ItemScript> ();
		bool tl = false;
		bool tr = false;
		bool bl = false;
		bool br = false;
		// totalTop and totalBot stay true only when the top or bottom neighbour matched. In that
		// case the left and right branches skip the diagonals on that side, which the vertical
		// branch already checked, so those cells are not added twice.
		bool totalTop = true;
		bool totalBot = true;
		if (script.Row > 0 && items[script.Row - 1, script.Column].GetComponent<ItemScript>().IsSameType(script)) {
			result.Add (items [script.Row - 1, script.Column]);
			if(script.Row > 1 && items[script.Row - 2, script.Column].GetComponent<ItemScript>().IsSameType(script))
			{
				result.Add(items[script.Row - 2, script.Column]);
			}
			if (script.Column > 0 && items [script.Row - 1, script.Column - 1].GetComponent<ItemScript> ().IsSameType (script)) {
				result.Add (items [script.Row - 1, script.Column - 1]);
				tl = true;
			}
			if (script.Column < 5 && items [script.Row - 1, script.Column + 1].GetComponent<ItemScript> ().IsSameType (script)) {
				result.Add (items [script.Row - 1, script.Column + 1]);
				tr = true;
			}
		} else {
			totalTop = false;
		}
		if (script.Row < 5 && items [script.Row + 1, script.Column].GetComponent<ItemScript> ().IsSameType (script)) {
			result.Add (items [script.Row + 1, script.Column]);
			if(script.Row < 4 && items[script.Row + 2, script.Column].GetComponent<ItemScript>().IsSameType(script))
			{
				result.Add(items[script.Row + 2, script.Column]);
			}
			if (script.Column > 0 && items [script.Row + 1, script.Column - 1].GetComponent<ItemScript> ().IsSameType (script)) {
				result.Add (items [script.Row + 1, script.Column - 1]);
				bl = true;
			}
			
			if (script.Column < 5 && items [script.Row + 1, script.Column + 1].GetComponent<ItemScript> ().IsSameType (script)) {
				result.Add (items [script.Row + 1, script.Column + 1]);
				br = true;
			}
		} else {
			totalBot = false;
		}
		
		// With go at (2,2) and like tiles at (1,2), (1,1) and (2,1), the top branch adds (1,2) and
		// (1,1). The left branch then adds (2,1) but not (1,1) again, for a count of 3.
		if (script.Column > 0 && items [script.Row, script.Column - 1].GetComponent<ItemScript> ().IsSameType (script)) {
			result.Add (items [script.Row, script.Column - 1]);
			if(script.Column > 1 && items[script.Row, script.Column - 2].GetComponent<ItemScript>().IsSameType(script))
			{
				result.Add(items[script.Row, script.Column - 2]);
			}
			if (!totalTop && script.Row > 0 && items [script.Row - 1, script.Column - 1].GetComponent<ItemScript> ().IsSameType (script)) {
				result.Add (items [script.Row - 1, script.Column - 1]);
			}
			if (!totalBot && script.Row < 5 && items [script.Row + 1, script.Column - 1].GetComponent<ItemScript> ().IsSameType (script)) {
				result.Add (items [script.Row + 1, script.Column - 1]);
			}
		}
		if (script.Column < 5 && items [script.Row, script.Column + 1].GetComponent<ItemScript> ().IsSameType (script)) {
			result.Add (items [script.Row, script.Column + 1]);
			if(script.Column < 4 && items[script.Row, script.Column + 2].GetComponent<ItemScript>().IsSameType(script))
			{
				result.Add(items[script.Row, script.Column + 2]);
			}
			if (!totalTop && script.Row > 0 && items [script.Row - 1, script.Column + 1].GetComponent<ItemScript> ().IsSameType (script)) {
				result.Add (items [script.Row - 1, script.Column + 1]);
			}
			if (!totalBot && script.Row < 5 && items [script.Row + 1, script.Column + 1].GetComponent<ItemScript> ().IsSameType (script)) {
				result.Add (items [script.Row + 1, script.Column + 1]);
			}
		}

		return result;
	}
}
