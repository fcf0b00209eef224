using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Does the host's part that Unity does for the game: the menu's Sound object and slot choice, the
/// Game scene's objects, the frame loop and the player's mouse and buttons, read from standard input.
/// </summary>
public class Program {
	/// <summary>
	/// What the menu leaves behind: the persistent Sound object and the chosen slot.
	/// </summary>
	public static void Menu(int slot){
		var sound = new GameObject("Sound");
		sound.SetActive(false);
		var manager = sound.AddComponent<SoundManager>();
		manager.musicSource = sound.AddComponent<AudioSource>();
		manager.efxSource = sound.AddComponent<AudioSource>();
		sound.SetActive(true);
		DataStorage.put("Save", slot.ToString());
	}

	/// <summary>
	/// The Game scene's objects with their fields set, then made active, so BroadGame wakes up.
	/// </summary>
	public static BroadGame Scene(){
		var camera = new GameObject("Main Camera");
		camera.transform.position = new Vector3(0, 0, -10);
		camera.AddComponent<Camera>();
		camera.AddComponent<ScreenScale>();
		// Prefabs sit under an inactive object: they never wake, and their copies are active.
		var prefabs = new GameObject("Prefabs");
		prefabs.SetActive(false);
		var board = new GameObject("BroadGame");
		board.SetActive(false);
		var game = board.AddComponent<BroadGame>();
		var ui = board.AddComponent<UIManager>();
		game.grid = new GameObject("Grid");
		game.item = Prefab(prefabs, "Item", true);
		game.item.AddComponent<ItemScript>();
		game.itemClick = Prefab(prefabs, "ItemClick", true);
		game.itemClick.AddComponent<SlotScript>();
		game.itemSlotLeft = new GameObject("SlotLeft");
		game.itemSlotLeft.transform.position = new Vector3(-1, -3.5f);
		game.itemSlotRight = new GameObject("SlotRight");
		game.itemSlotRight.transform.position = new Vector3(1, -3.5f);
		game.coin = Prefab(prefabs, "Coin", false);
		game.fruit = Prefab(prefabs, "Fruit", false);
		game.itemSpriteTrees = Sprites(10);
		game.itemSpriteStone = Sprites(10);
		game.itemSpriteItem = Sprites(3);
		game.music = new AudioClip();
		game.sound = new[] { new AudioClip(), new AudioClip() };
		ui.scoreText = new GameObject("Score").AddComponent<Text>();
		ui.moveText = new GameObject("Move").AddComponent<Text>();
		ui.goldText = new GameObject("Gold").AddComponent<Text>();
		ui.foodText = new GameObject("Food").AddComponent<Text>();
		ui.gameOver = new GameObject("GameOver");
		board.SetActive(true);
		return game;
	}

	private static GameObject Prefab(GameObject prefabs, string name, bool collider){
		var prefab = new GameObject(name);
		prefab.transform.parent = prefabs.transform;
		prefab.AddComponent<SpriteRenderer>();
		if (collider)
			prefab.AddComponent<BoxCollider2D>();
		return prefab;
	}

	// Blank placeholders for the art.
	private static List<Sprite> Sprites(int levels){
		return Enumerable.Range(0, levels).Select(level => new Sprite()).ToList();
	}

	/// <summary>
	/// Presses on a slot's piece, moves it over cell [row, column] and lets go, in screen points.
	/// </summary>
	public static void Drag(BroadGame game, GameObject slot, int row, int column){
		Loop.MouseDown(Camera.main.WorldToScreenPoint(slot.transform.GetChild(0).position));
		Loop.MouseDrag(Camera.main.WorldToScreenPoint(Cell(game, row, column).transform.position));
		Loop.MouseUp();
	}

	public static ItemScript Cell(BroadGame game, int row, int column){
		return Enumerable.Range(0, game.grid.transform.childCount).Select(i => game.grid.transform.GetChild(i).gameObject.GetComponent<ItemScript>())
			.First(cell => cell.Row == row && cell.Column == column);
	}

	private static string Piece(Data.Types type, int level){
		return type == Data.Types.Empty ? " ." : type.ToString()[0] + level.ToString();
	}

	private static void Print(BroadGame game){
		var ui = game.gameObject.GetComponent<UIManager>();
		Console.WriteLine("    " + string.Join(" ", Enumerable.Range(0, Data.Columns).Select(column => " " + column)));
		for (int row = 0; row < Data.Rows; row++)
			Console.WriteLine(row + ":  " + string.Join(" ", Enumerable.Range(0, Data.Columns).Select(column => Piece(Cell(game, row, column).Type, Cell(game, row, column).Level))));
		var left = game.itemSlotLeft.transform.GetChild(0).gameObject.GetComponent<SlotScript>();
		var right = game.itemSlotRight.transform.GetChild(0).gameObject.GetComponent<SlotScript>();
		Console.WriteLine("left " + Piece(left.type, left.level) + "  right " + Piece(right.type, right.level));
		Console.WriteLine("score " + ui.scoreText.text + "  move " + ui.moveText.text + "  gold " + ui.goldText.text + "  food " + ui.foodText.text
			+ (ui.gameOver.activeSelf ? "  GAME OVER" : "") + (ui.helpMagicOrcs ? "  magic on" : "") + (ui.helpTreeAndRock ? "  trees on" : ""));
	}

	public static void Main(string[] args){
		Menu(int.Parse(args[0]));
		var game = Scene();
		var ui = game.gameObject.GetComponent<UIManager>();
		Loop.Run();
		Print(game);
		string line;
		while ((line = Console.ReadLine()) != null) {
			string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				continue;
			switch (words[0]) {
			case "drag":
				Drag(game, words[1] == "left" ? game.itemSlotLeft : game.itemSlotRight, int.Parse(words[2]), int.Parse(words[3]));
				break;
			case "magic":
				ui.MagicOrcs(int.Parse(words[1]));
				break;
			case "trees":
				ui.TreeAndRock();
				break;
			case "save":
				game.SaveGame();
				game.TakeScreenShoot();
				break;
			case "nosave":
				game.NoSaveGame();
				break;
			case "quit":
				return;
			default:
				Console.WriteLine("commands: drag left|right ROW COLUMN, magic LEVEL, trees, save, nosave, quit");
				continue;
			}
			Loop.Run();
			Print(game);
		}
	}
}
