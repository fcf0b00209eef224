using UnityEngine;

/// <summary>
/// One board cell: its piece's type and level and its place on the board.
/// </summary>
public class ItemScript : MonoBehaviour {
	public Data.Types Type { get; set; }
	public int Level { get; set; }
	public int Row { get; set; }
	public int Column { get; set; }

	/// <summary>
	/// Mostly empty cells, the rest low trees and stones.
	/// </summary>
	public void setRandom(){
		Type = (Data.Types)Mathf.RoundToInt(Utils.Choose(60,20,20));
		Level = Type == Data.Types.Empty ? 0 : Mathf.RoundToInt(Utils.Choose(65,30,5));
	}

	public void Assign(int row, int column){
		Row = row;
		Column = column;
	}

	public Item ToData(){
		return new Item { row = Row, colum = Column, type = (int)Type, level = Level };
	}

	public void FromData(Item data){
		Row = data.row;
		Column = data.colum;
		Type = (Data.Types)data.type;
		Level = data.level;
	}

	public bool IsSameType(ItemScript other){
		return Type == other.Type && Level == other.Level;
	}

	/// <summary>
	/// Points for a piece placed here.
	/// </summary>
	public int AddItemText(){
		return (Level + 1) * 5;
	}

	/// <summary>
	/// Points for a merge of count pieces into this one.
	/// </summary>
	public int AddItemText(int count){
		return (count + 1) * (Level + 1) * 10;
	}

	/// <summary>
	/// Gold or food that this piece pays each move; only pieces above level 2 pay.
	/// </summary>
	public int AddCoinOrWood(){
		return Level - 2;
	}
}
