using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty scene; the engine stand-in is static, so tests run one at a time.
/// </summary>
public class SceneTest {
	protected const string Empty = ". . . . . .";

	static SceneTest(){
		// The data folder is set once for the whole run, so the PlayerPrefs file and the
		// screenshots land in a fresh temp folder. Saves from one test stay visible to later
		// tests, which is why several tests set a slot's HasSave key first.
		Application.persistentDataPath = Directory.CreateTempSubdirectory("BroadGameTests").FullName;
	}

	public SceneTest(){
		// Unload spares kept objects. A leftover Sound would stay SoundManager.instance, and the
		// next Menu's SoundManager would then destroy its own object in Awake.
		Loop.Unload();
		if (GameObject.Find("Sound") != null)
			Object.Destroy(GameObject.Find("Sound"));
	}

	protected static BroadGame Start(int slot){
		Program.Menu(slot);
		var game = Program.Scene();
		// Plays frames so that Start, Update and any coroutines or delayed destroys finish before
		// the test asserts.
		Loop.Run();
		return game;
	}

	// Six rows of six cells such as W0 (tree), S3 (stone) or . (empty).
	private static List<Item> Cells(string[] rows){
		// With a row such as "S3 . W0", "S3" gives type ".WS".IndexOf('S') = 2 and level 3, and
		// "." gives type 0 and level 0. Cells must be split by single spaces, because Split(' ')
		// keeps empty entries, and an empty cell makes cells[column][0] throw.
		var items = new List<Item>();
		for (int row = 0; row < Data.Rows; row++) {
			string[] cells = rows[row].Split(' ');
			for (int column = 0; column < Data.Columns; column++)
				items.Add(new Item { row = row, colum = column, type = ".WS".IndexOf(cells[column][0]), level = cells[column].Length > 1 ? cells[column][1] - '0' : 0 });
		}
		return items;
	}

	// Saves this board in slot 0 through DataStorage and starts that slot.
	protected static BroadGame Load(int gold, int food, params string[] rows){
		DataStorage.put("Save0", JsonMapper.ToJson(new Maps { gold = gold, food = food, items = Cells(rows) }));
		DataStorage.put("HasSave0", "Yes");
		return Start(0);
	}

	protected static ItemArray Grid(params string[] rows){
		// Cells are loose GameObjects with no parent and no BroadGame, and each is stored at its
		// own row and column.
		var grid = new ItemArray();
		foreach (var data in Cells(rows)) {
			var cell = new GameObject("Cell");
			cell.AddComponent<ItemScript>().FromData(data);
			grid[data.row, data.colum] = cell;
		}
		return grid;
	}

	protected static UIManager UI(BroadGame game){
		return game.gameObject.GetComponent<UIManager>();
	}

	protected static SlotScript Piece(GameObject slot){
		return slot.transform.GetChild(0).gameObject.GetComponent<SlotScript>();
	}

	protected static void Drop(BroadGame game, Data.Types type, int level, int row, int column){
		// Overwriting the left piece's type and level makes the drop independent of the random
		// piece; its sprite is left as it was.
		Piece(game.itemSlotLeft).type = type;
		Piece(game.itemSlotLeft).level = level;
		Program.Drag(game, game.itemSlotLeft, row, column);
		Loop.Run();
	}

	// Presses the magic-orc button and drops the left piece; the caller presses it again.
	protected static void Magic(BroadGame game, int level, int row, int column){
		UI(game).MagicOrcs(level);
		Program.Drag(game, game.itemSlotLeft, row, column);
		Loop.Run();
	}

	protected static void AssertCell(BroadGame game, int row, int column, Data.Types type, int level){
		Assert.Equal((type, level), (Program.Cell(game, row, column).Type, Program.Cell(game, row, column).Level));
	}
}

public class GameTests : SceneTest {
	private static string Board(BroadGame game){
		// The board is read in row-major order: with 6 columns, i = 7 gives row 7 / 6 = 1 and
		// column 7 % 6 = 1.
		return string.Concat(Enumerable.Range(0, Data.Rows * Data.Columns).Select(i => Program.Cell(game, i / Data.Columns, i % Data.Columns).Type + "" + Program.Cell(game, i / Data.Columns, i % Data.Columns).Level));
	}

	[Fact]
	public void NewGameInSlotMakesBoardAndPiecesWithMusic(){
		DataStorage.put("HasSave0", "No");
		var game = Start(0);
		Assert.Equal(36, game.grid.transform.childCount);
		Assert.NotEqual(Data.Types.Empty, Piece(game.itemSlotLeft).type);
		Assert.NotEqual(Data.Types.Empty, Piece(game.itemSlotRight).type);
		Assert.Same(game.music, SoundManager.instance.musicSource.clip);
		Assert.True(SoundManager.instance.musicSource.isPlaying);
	}

	[Fact]
	public void WithoutSoundObjectAsksForMenu(){
		// Application is static, so an earlier test may have set the name. The constructor
		// destroyed Sound, and Scene runs without Menu.
		Application.loadedLevelName = null;
		Program.Scene();
		Assert.Equal("Menu", Application.loadedLevelName);
	}

	[Fact]
	public void DropFillsEmptyCellAndTakenCellSendsPieceBack(){
		var game = Load(0, 0, "S2 . . . . .", Empty, Empty, Empty, Empty, Empty);
		Drop(game, Data.Types.Wood, 1, 3, 3);
		AssertCell(game, 3, 3, Data.Types.Wood, 1);
		// The score of 10 fits ItemScript.AddItemText for a level-1 piece: (1 + 1) * 5.
		Assert.Equal(("10", "1"), (UI(game).scoreText.text, UI(game).moveText.text));
		Assert.True(Piece(game.itemSlotLeft).gameObject.activeSelf);
		Drop(game, Data.Types.Wood, 1, 0, 0);
		AssertCell(game, 0, 0, Data.Types.Stone, 2);
		Assert.Equal(game.itemSlotLeft.transform.position, Piece(game.itemSlotLeft).transform.position);
		// The drop on the taken cell sends the piece back to the slot's position and leaves the
		// move count at 1.
		Assert.Equal("1", UI(game).moveText.text);
	}

	[Fact]
	public void ThreeAlikeMergeIntoTargetOneLevelUp(){
		var game = Load(0, 0, Empty, Empty, ". W0 W0 . . .", Empty, Empty, Empty);
		Drop(game, Data.Types.Wood, 0, 2, 3);
		AssertCell(game, 2, 3, Data.Types.Wood, 1);
		Assert.Equal(Data.Types.Empty, Program.Cell(game, 2, 1).Type);
		Assert.Equal(Data.Types.Empty, Program.Cell(game, 2, 2).Type);
		// The score of 35 fits 5 for placing W0, (0 + 1) * 5, plus 30 for merging two pieces into
		// it, (2 + 1) * (0 + 1) * 10.
		Assert.Equal("35", UI(game).scoreText.text);
	}

	[Fact]
	public void PiecesAboveLevelTwoPayGoldAndFood(){
		var game = Load(0, 0, Empty, Empty, Empty, Empty, Empty, ". . . . W4 S3");
		Drop(game, Data.Types.Wood, 0, 0, 0);
		// AddCoinOrWood gives 4 - 2 = 2 for W4 and 3 - 2 = 1 for S3, so the stone is expected to
		// pay gold and the wood food.
		Assert.Equal(("1", "2"), (UI(game).goldText.text, UI(game).foodText.text));
	}

	[Fact]
	public void FillingLastEmptyCellShowsGameOver(){
		// Rows alternate W0 and W1 and shift by one each row, so no two orthogonal neighbours
		// match. Dropping S0 at (5, 5) beside W0 and W1 merges nothing and fills the board.
		string even = "W0 W1 W0 W1 W0 W1", odd = "W1 W0 W1 W0 W1 W0";
		var game = Load(0, 0, even, odd, even, odd, even, "W1 W0 W1 W0 W1 .");
		Assert.False(UI(game).gameOver.activeSelf);
		Drop(game, Data.Types.Stone, 0, 5, 5);
		Assert.True(UI(game).gameOver.activeSelf);
	}

	[Fact]
	public void MagicOrcsDestroyConvertAndDevourForGold(){
		var game = Load(100, 0, "W2 . . . . .", ". . S1 . . .", Empty, ". . . . W0 W0", Empty, Empty);
		foreach (var (level, row, column) in new[] { (0, 0, 0), (1, 1, 2), (2, 3, 3) }) {
			Magic(game, level, row, column);
			Assert.Equal((Data.Types.Other, level), (Piece(game.itemSlotRight).type, Piece(game.itemSlotRight).level));
			UI(game).MagicOrcs(level);
			Assert.NotEqual(Data.Types.Other, Piece(game.itemSlotLeft).type);
		}
		AssertCell(game, 0, 0, Data.Types.Empty, 2);
		AssertCell(game, 1, 2, Data.Types.Wood, 1);
		AssertCell(game, 3, 3, Data.Types.Wood, 1);
		// The gold of 10 fits three rounds of 30: 20 for the press that fills both slots and 10
		// more while the helper is on.
		Assert.Equal(("10", "2"), (UI(game).goldText.text, UI(game).moveText.text));
	}

	[Fact]
	public void TreeAndRockGivesUsedPieceBackForFood(){
		var game = Load(0, 20, Empty, Empty, Empty, Empty, Empty, Empty);
		UI(game).TreeAndRock();
		Drop(game, Data.Types.Stone, 2, 0, 0);
		Assert.Equal((Data.Types.Stone, 2), (Piece(game.itemSlotLeft).type, Piece(game.itemSlotLeft).level));
		// With food 20 the helper turns on, since 20 >= 5, and one returned piece costs 5, leaving
		// 15.
		Assert.Equal("15", UI(game).foodText.text);
		UI(game).TreeAndRock();
		Assert.False(UI(game).helpTreeAndRock);
	}

	[Fact]
	public void SavedSlotLoadsOnNextStart(){
		// Setting "No" forces a new board even if an earlier test saved slot 2 in the shared prefs
		// file.
		DataStorage.put("HasSave2", "No");
		var game = Start(2);
		string saved = Board(game);
		game.SaveGame();
		Loop.Unload();
		Assert.Equal(saved, Board(Start(2)));
	}

	[Fact]
	public void GivenUpSaveStartsNewBoard(){
		var game = Load(0, 0, "W3 . . . . .", Empty, Empty, Empty, Empty, Empty);
		game.NoSaveGame();
		Loop.Unload();
		game = Start(0);
		// setRandom draws levels from Choose(65, 30, 5), which gives 0 to 2, so a fresh board can
		// never hold level 3 and this check is deterministic.
		Assert.NotEqual(3, Program.Cell(game, 0, 0).Level);
	}

	[Fact]
	public void ScreenshotIsPngNamedAfterSlot(){
		var game = Start(1);
		game.TakeScreenShoot();
		Loop.Run();
		byte[] png = File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "Save1.png"));
		// These are the first four bytes of the PNG signature. The stub's pixels are blank, so
		// only the format and the slot's file name are checked.
		Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png[..4]);
	}

	[Fact]
	public void CameraAspectIsFixed(){
		Start(0);
		// 0.6 is the stub's fixed screen size, 600 / 800.
		Assert.Equal(0.6f, Camera.main.aspect);
	}

	[Fact]
	public void StorageWritesToDiskAndGivesEmptyForMissingKey(){
		DataStorage.put("Kept", "value");
		Assert.True(DataStorage.exist("Kept"));
		Assert.Equal("value", DataStorage.get("Kept"));
		// The value appears on disk right after put, so put is expected to reach PlayerPrefs.Save.
		Assert.Contains("value", File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json")));
		Assert.False(DataStorage.exist("Missing"));
		Assert.Equal("", DataStorage.get("Missing"));
	}
}

public class RuleTests : SceneTest {
	[Fact]
	public void GetMatchesTakesLAndReachButNoLoneDiagonalOrCorner(){
		var grid = Grid(". . W0 . . .", ". . W0 W0 . .", ". . W0 W0 W0 .", Empty, "W0 . . . W0 W1", ". W0 . W0 . W0");
		// The expected list follows each match before the next. From (2, 2) it goes up to (1, 2)
		// and on to (0, 2), then right to (1, 3), down to (2, 3) and right to (2, 4). The start
		// cell itself is not listed.
		Assert.Equal(new[] { grid[1, 2], grid[0, 2], grid[1, 3], grid[2, 3], grid[2, 4] }, grid.GetMatches(grid[2, 2]));
		// (4, 0) touches W0 only diagonally at (5, 1). (5, 5) has W1 above it and W0 only at the
		// corner (4, 4).
		Assert.Empty(grid.GetMatches(grid[4, 0]));
		Assert.Empty(grid.GetMatches(grid[5, 5]));
	}

	[Fact]
	public void GetMatchesWithMaxTakesHighestNeighbourThatMatches(){
		var grid = Grid(". . . . W0 .", ". . S2 . . .", "W1 W1 . . . .", ". . W0 . . .", ". . W0 . . .", Empty);
		// Around the empty (2, 2), S2 has no partner, while the W1 pair and the W0 pair both
		// match. The higher W1 pair is chosen, and the cell takes type Wood.
		Assert.Equal(new[] { grid[2, 1], grid[2, 0] }, grid.GetMatchesWithMax(grid[2, 2]));
		Assert.Equal(Data.Types.Wood, grid[2, 2].GetComponent<ItemScript>().Type);
		Assert.Null(grid.GetMatchesWithMax(grid[0, 5]));
		Assert.Equal(Data.Types.Empty, grid[0, 5].GetComponent<ItemScript>().Type);
	}

	[Fact]
	public void MagicPiecesOnWrongCellsGoBackWithoutMove(){
		var game = Load(100, 0, "W0 . . . . .", Empty, Empty, Empty, Empty, Empty);
		// Level 0 and level 1 are dropped on the empty (3, 3), and level 2 on the W0 at (0, 0).
		// Every one is expected back at its slot.
		foreach (var (level, row, column) in new[] { (0, 3, 3), (1, 3, 3), (2, 0, 0) }) {
			Magic(game, level, row, column);
			Assert.Equal(game.itemSlotLeft.transform.position, Piece(game.itemSlotLeft).transform.position);
			UI(game).MagicOrcs(level);
		}
		UI(game).MagicOrcs(0);
		// With the helper on, even a left piece that Drop has set to W0 comes back from the empty
		// cell.
		Drop(game, Data.Types.Wood, 0, 3, 3);
		Assert.Equal(game.itemSlotLeft.transform.position, Piece(game.itemSlotLeft).transform.position);
		UI(game).MagicOrcs(0);
		AssertCell(game, 0, 0, Data.Types.Wood, 0);
		AssertCell(game, 3, 3, Data.Types.Empty, 0);
		Assert.Equal("0", UI(game).moveText.text);
	}

	[Fact]
	public void MergeChainsIntoSecondMerge(){
		var game = Load(0, 0, ". W0 W0 . . .", "W1 . . . . .", "W1 . . . . .", Empty, Empty, Empty);
		Drop(game, Data.Types.Wood, 0, 0, 0);
		// W0 merges with (0, 1) and (0, 2) into W1 at (0, 0), and that W1 then merges with (1, 0)
		// and (2, 0) into W2.
		AssertCell(game, 0, 0, Data.Types.Wood, 2);
		Assert.Equal(Data.Types.Empty, Program.Cell(game, 2, 0).Type);
	}

	[Fact]
	public void HelpersNeedPaymentAndTurnOffWhenRefillCannotBePaid(){
		var game = Load(15, 4, Empty, Empty, Empty, Empty, Empty, Empty);
		UI(game).MagicOrcs(0);
		UI(game).TreeAndRock();
		// Gold 15 is below 2 * 10 and food 4 is below 5, so neither helper turns on and no gold is
		// spent.
		Assert.False(UI(game).helpMagicOrcs || UI(game).helpTreeAndRock);
		Assert.Equal("15", UI(game).goldText.text);
		Loop.Unload();
		game = Load(25, 5, "W2 . . . . .", Empty, Empty, Empty, Empty, Empty);
		Magic(game, 0, 0, 0);
		// Turning on costs 20 of the 25 gold. The 5 left is below the price of 10, so
		// UpdateGoldCount calls MagicOrcsOff, which renews both slots.
		Assert.False(UI(game).helpMagicOrcs);
		Assert.NotEqual(Data.Types.Other, Piece(game.itemSlotLeft).type);
		UI(game).TreeAndRock();
		Drop(game, Data.Types.Wood, 0, 3, 3);
		Assert.True(UI(game).helpTreeAndRock);
		Drop(game, Data.Types.Wood, 0, 4, 4);
		// Food 5 pays for the first returned piece and drops to 0. The next UpdateFoodCount finds
		// 0 < 5 and turns the helper off.
		Assert.False(UI(game).helpTreeAndRock);
	}
}
