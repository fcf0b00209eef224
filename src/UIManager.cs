using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the counters and the game-over panel, and runs the two helper buttons with their payment.
/// </summary>
public class UIManager : MonoBehaviour {
	public bool helpMagicOrcs;
	public bool helpTreeAndRock;

	public Text scoreText;
	public Text moveText;
	public Text goldText;
	public Text foodText;
	public GameObject gameOver;

	// Gold for each magic-orc piece, food for each tree or stone given back.
	public int magicOrcsPrice = 10;
	public int treeAndRockPrice = 5;

	private int score;
	private int move;
	private int gold;
	private int food;
	private int magicLevel;

	public void LoadScreen(){
		gameOver.SetActive (false);
	}

	public void ResetUI(){
		ResetUI (0, 0, 0, 0);
		LoadScreen ();
	}

	public void ResetUI(int gold, int food, int score, int move){
		this.gold = gold;
		this.food = food;
		this.score = score;
		this.move = move;
		ShowCounters ();
	}

	public void HasGameOver(){
		gameOver.SetActive (true);
	}

	public void UpdateScore(int add){
		score += add;
		ShowCounters ();
	}

	public void UpdateMove(int move){
		this.move = move;
		ShowCounters ();
	}

	public int UpdateCoin(int add){
		gold += add;
		ShowCounters ();
		return gold;
	}

	public int UpdateFood(int add){
		food += add;
		ShowCounters ();
		return food;
	}

	private void ShowCounters(){
		scoreText.text = score.ToString ();
		moveText.text = move.ToString ();
		goldText.text = gold.ToString ();
		foodText.text = food.ToString ();
	}

	/// <summary>
	/// Magic-orc button: both slots get a magic piece of this level if gold pays for both; pressed
	/// again, the slots get new random pieces.
	/// </summary>
	public void MagicOrcs(int level){
		if (helpMagicOrcs) {
			MagicOrcsOff ();
		} else if (gold >= magicOrcsPrice * 2) {
			helpMagicOrcs = true;
			magicLevel = level;
			BroadGame game = gameObject.GetComponent<BroadGame> ();
			UpdateGoldCount (game.itemSlotLeft.transform.GetChild (0).gameObject);
			UpdateGoldCount (game.itemSlotRight.transform.GetChild (0).gameObject);
		}
	}

	/// <summary>
	/// Tree-and-rock button: on if food pays for one piece, off when pressed again.
	/// </summary>
	public void TreeAndRock(){
		helpTreeAndRock = !helpTreeAndRock && food >= treeAndRockPrice;
	}

	/// <summary>
	/// Pays for a magic piece and makes the slot piece one; without the gold the helper turns off.
	/// </summary>
	public int UpdateGoldCount(GameObject item){
		if (gold < magicOrcsPrice) {
			MagicOrcsOff ();
			return gold;
		}
		item.GetComponent<SlotScript> ().type = Data.Types.Other;
		item.GetComponent<SlotScript> ().level = magicLevel;
		item.GetComponent<SpriteRenderer> ().sprite = gameObject.GetComponent<BroadGame> ().itemSpriteItem[magicLevel];
		return UpdateCoin (-magicOrcsPrice);
	}

	/// <summary>
	/// Pays for giving the same tree or stone back; without the food the helper turns off.
	/// </summary>
	public int UpdateFoodCount(GameObject item){
		if (food < treeAndRockPrice) {
			helpTreeAndRock = false;
			return food;
		}
		return UpdateFood (-treeAndRockPrice);
	}

	private void MagicOrcsOff(){
		helpMagicOrcs = false;
		BroadGame game = gameObject.GetComponent<BroadGame> ();
		Destroy (game.itemSlotLeft.transform.GetChild (0).gameObject);
		Destroy (game.itemSlotRight.transform.GetChild (0).gameObject);
		game.InitItemLeftRight ();
	}
}
