/*
 * Lists the tile kinds and the fixed 6 by 6 board size.
 */
using UnityEngine;

public class Data {
	public enum Types{
		Empty,
		Wood,
		Stone,
		Item,
		Other
	}

	public const int Rows = 6;
	public const int Columns = 6;
}
