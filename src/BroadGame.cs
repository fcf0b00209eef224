/*
 * Runs the board scene of a merge game: it builds or loads a 6 by 6 grid of tile objects, deals
 * random wood or stone pieces into a left and a right slot, and places a dropped piece onto a cell
 * through UpCell. A placement scores and counts a move. When GetMatches finds two or more like
 * neighbours, it starts MoveAnimation, which clears them, raises the target's level and re-checks
 * it for chained merges. The grid lives in the shared ItemArray, and score, moves, food and gold
 * live in fields. SaveGame writes these as JSON under the current slot key, and LoadGame reads
 * them back in the same row-major order.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using LitJson;
using System.Linq;

public class BroadGame : MonoBehaviour {
	public GameObject grid;
	public GameObject item;
	public GameObject itemClick;
	public GameObject itemSlotLeft;
	public GameObject itemSlotRight;
	public GameObject coin;
	public GameObject fruit;
	public List<Sprite> itemSpriteTrees = new List<Sprite>();
	public List<Sprite> itemSpriteStone = new List<Sprite>();
	public List<Sprite> itemSpriteItem = new List<Sprite>();

	public AudioClip music;
	public AudioClip[] sound;

	/// <summary>
	/// Grid of the 36 cell objects, indexed [row, column]. InitItemsAndSpawn and LoadGame replace
	/// it wholesale, destroying the old cells first.
	/// </summary>
	private ItemArray items;

	/// <summary>
	/// Slot key such as "Save1". Its flag key is "Has" plus this value, so Save1 pairs with
	/// HasSave1 in Start, SaveGame and NoSaveGame.
	/// </summary>
	private string curSave;
	//Điểm
	private int Score;
	//Số bước (nước đi)
	private int Move;
	//Thức ăn
	private int food;
	//Số vàng
	private int gold;
	private int pointMove = 0;

	/// <summary>
	/// Holds the last spawned coin and fruit effects. Each new one overwrites the field, while the
	/// earlier one is left to its timed Destroy.
	/// </summary>
	private GameObject goCoin;
	private GameObject goFruit;

	private bool checkGameover;

	/// <summary>
	/// Set in Start; a second BroadGame that finds it already taken destroys its own GameObject.
	/// </summary>
	public static BroadGame instance = null;

	/// <summary>
	/// Without the persistent Sound object the menu was never loaded, so this returns to the menu
	/// and turns itself off, so that Start never runs.
	/// </summary>
	void Awake(){
		if (GameObject.Find ("Sound") == null) {
			Application.LoadLevel("Menu");
			enabled = false;
			return;
		} else {
			SoundManager.instance.PlayMusic (music);
		}

	}

	// Use this for initialization
	void Start () {
		if (instance == null)
			instance = this;
		else if (instance != this)
			Destroy (gameObject);
		// The Save value picks slot 0, 1 or 2. A slot whose Has flag is "Yes" is loaded; otherwise
		// a fresh random board is built for it. curSave must be set before LoadGame, because
		// LoadGame reads the save under that key.
		if (DataStorage.exist ("Save")) {
			int save = int.Parse (DataStorage.get ("Save"));
			switch (save) {
			case 0:
				if(DataStorage.exist("HasSave0") && DataStorage.get("HasSave0").Equals("Yes")){
					curSave = "Save0";
					LoadGame();				
				}else{
					InitItemsAndSpawn();
					curSave = "Save0";
				}
				break;
			case 1:
				if(DataStorage.exist("HasSave1") && DataStorage.get("HasSave1").Equals("Yes")){
					curSave = "Save1";
					LoadGame();				
				}else{
					InitItemsAndSpawn();
					curSave = "Save1";
				}
				break;
			case 2:
				if(DataStorage.exist("HasSave2") && DataStorage.get("HasSave2").Equals("Yes")){
					curSave = "Save2";
					LoadGame();				
				}else{
					InitItemsAndSpawn();
					curSave = "Save2";
				}
				break;
			}
		} else {
			// With no stored Save value curSave stays null, so saving has no slot name and no
			// screenshot is taken.
			InitItemsAndSpawn ();
		}
		// Both slots are filled after the board exists, whether it was loaded or new.
		InitItemLeftRight ();

	}

	public void InitItemLeftRight(){
		AddItem (itemSlotLeft);
		AddItem (itemSlotRight);
	}

	/// <summary>
	/// Handles a slot piece (item) dropped on grid cell temp. With the magic orcs help on, only an
	/// Other piece acts: level 0 clears a stone or wood cell, level 1 swaps stone and wood, and
	/// level 2 fills an empty cell from its best matching neighbour. Otherwise a piece lands only
	/// on an Empty cell. A refused drop calls BackToBegin on the piece, and after every drop the
	/// board is tested for game over.
	/// </summary>
	public void UpCell(GameObject temp, GameObject item){
		//Check Magic Or
		if (gameObject.GetComponent<UIManager> ().helpMagicOrcs) {
			if (item.GetComponent<SlotScript>().type == Data.Types.Other) {
				switch (item.GetComponent<SlotScript>().level) {
				case 0:
				//	Magic orcs destroy tile
					if(temp.GetComponent<ItemScript>().Type == Data.Types.Stone || temp.GetComponent<ItemScript>().Type == Data.Types.Wood){
						temp.GetComponent<ItemScript>().Type = Data.Types.Empty;
						temp.GetComponent<SpriteRenderer>().sprite = null;
						item.SetActive(false);
						StartCoroutine(ResetItemLeftRight(item));
					}else{					
						item.GetComponent<SlotScript>().BackToBegin();
					}
					break;
				case 1:
				//	Magic orcs convert tile
					if(temp.GetComponent<ItemScript>().Type == Data.Types.Empty || temp.GetComponent<ItemScript>().Type == Data.Types.Other || temp.GetComponent<ItemScript>().Type == Data.Types.Item){
						item.GetComponent<SlotScript>().BackToBegin();
					}else{
						if(temp.GetComponent<ItemScript>().Type == Data.Types.Stone){
							temp.GetComponent<ItemScript>().Type = Data.Types.Wood;
							// Swapping keeps the level, so a stone at level 2 becomes wood at
							// level 2 and may then merge with wood neighbours through CheckResult.
							temp.GetComponent<SpriteRenderer>().sprite = SetSprite(temp.GetComponent<ItemScript>().Type, temp.GetComponent<ItemScript>().Level);
						}else if(temp.GetComponent<ItemScript>().Type == Data.Types.Wood){
							temp.GetComponent<ItemScript>().Type = Data.Types.Stone;
							temp.GetComponent<SpriteRenderer>().sprite = SetSprite(temp.GetComponent<ItemScript>().Type, temp.GetComponent<ItemScript>().Level);
						}
						item.SetActive(false);
						AddItemPoint(temp);
						CheckResult(temp);
						StartCoroutine(ResetItemLeftRight(item));
						AddMovesPoint();
					}
					break;
				case 2:
				//	Magic devour tile
					if(temp.GetComponent<ItemScript>().Type == Data.Types.Empty){
						// GetMatchesWithMax already writes the chosen neighbour's type and level
						// into temp, so CheckResult below sees the filled cell. A null result
						// leaves temp Empty.
						List<GameObject> result = items.GetMatchesWithMax(temp);
						if(result != null){
							item.SetActive(false);
							AddItemPoint(temp);
							CheckResult(temp);
							StartCoroutine(ResetItemLeftRight(item));						
							AddMovesPoint();
						}else{
							item.GetComponent<SlotScript>().BackToBegin();
						}
					}else{
						item.GetComponent<SlotScript>().BackToBegin();					
					}
					break;
				}
			}else{
				item.GetComponent<SlotScript>().BackToBegin();
			}
		} else if (temp.GetComponent<ItemScript> ().Type == Data.Types.Empty) {
			// Normal placement copies the piece's type and level onto the cell before scoring, so
			// AddItemPoint and CheckResult read the new tile.
			temp.GetComponent<ItemScript> ().Type = item.GetComponent<SlotScript> ().type;
			temp.GetComponent<ItemScript> ().Level = item.GetComponent<SlotScript> ().level;
			temp.GetComponent<SpriteRenderer> ().sprite = SetSprite (temp.GetComponent<ItemScript> ().Type, temp.GetComponent<ItemScript> ().Level);
			item.SetActive (false);		
			AddItemPoint (temp);		
			CheckResult (temp);
			StartCoroutine(ResetItemLeftRight(item));
			AddMovesPoint();			
		}else{
			item.GetComponent<SlotScript>().BackToBegin();		
		}
		if(CheckGameOver()){
			gameObject.GetComponent<UIManager>().HasGameOver();
		}

	}



	/// <summary>
	/// Adds the points that ItemScript.AddItemText reports for this cell to both the UI and the
	/// Score field that SaveGame stores.
	/// </summary>
	private void AddItemPoint(GameObject go){
		int scoreadd = go.GetComponent<ItemScript>().AddItemText();
		gameObject.GetComponent<UIManager>().UpdateScore(scoreadd);
		Score = Score + scoreadd;
	}



	/// <summary>
	/// Every counted move also re-runs the food and gold payout over the whole board.
	/// </summary>
	private void AddMovesPoint(){
		Move++;
		gameObject.GetComponent<UIManager>().UpdateMove(Move);
		StartCoroutine(CheckFoodAndCoin());
	}

	/// <summary>
	/// Pays out for each cell above level 2: stone gives gold, wood gives food, and any other type
	/// gives nothing. Each payout spawns a flying effect and waits 1.5 seconds before taking the
	/// new total from UIManager, so three such cells take 4.5 seconds in all.
	/// </summary>
	IEnumerator CheckFoodAndCoin(){
		foreach (var go in items.GetItemHasFoodorGold ()) {
			if(go.GetComponent<ItemScript>().Type == Data.Types.Stone){
				//Gold
				goCoin = Instantiate(coin) as GameObject;
				goCoin.SetActive(true);
				goCoin.transform.localPosition = go.transform.position;
				iTween.ScaleTo(goCoin, iTween.Hash("x", 1.0f, "y",1.0f, "delay", 0f,"time", 0.5f));
				iTween.MoveTo(goCoin,iTween.Hash("position", new Vector3(-1.884f,3.79f,-0.1f),"delay",0f,"easetype",iTween.EaseType.linear,"time",1.5f));
				iTween.ScaleTo(goCoin, iTween.Hash("x", 0.5f, "y",0.5f, "delay", 1.6f,"time", 0.8f));
				Destroy(goCoin,2f);

				int coinNumber = go.GetComponent<ItemScript>().AddCoinOrWood();			
				yield return new WaitForSeconds(1.5f);
				gold = gameObject.GetComponent<UIManager>().UpdateCoin(coinNumber);
			}else if(go.GetComponent<ItemScript>().Type == Data.Types.Wood){
				//Food
				goFruit = Instantiate(fruit) as GameObject;
				goFruit.SetActive(true);
				goFruit.transform.localPosition = go.transform.position;
				iTween.ScaleTo(goFruit, iTween.Hash("x", 1.0f, "y",1.0f, "delay", 0f,"time", 0.3f));
				iTween.MoveTo(goFruit,iTween.Hash("position",new Vector3(-0.926f,3.59f,-0.1f),"delay",0f,"easetype",iTween.EaseType.linear,"time",1.5f));
				iTween.ScaleTo(goFruit, iTween.Hash("x", 0.5f, "y",0.5f, "delay", 1.2f,"time", 0.8f));
				goFruit.transform.localPosition = go.transform.position;
				Destroy(goFruit,2f);
				int fruitNumber = go.GetComponent<ItemScript>().AddCoinOrWood();
				yield return new WaitForSeconds(1.5f);
				food = gameObject.GetComponent<UIManager>().UpdateFood(fruitNumber);
			}
		}
	}

	private void CoinNotActive(){
		goCoin.SetActive (false);
	}
	private void FruitNotActive(){
		goFruit.SetActive (false);
	}

	/// <summary>
	/// GetMatches never lists go itself, so a count above 1 means at least two like cells around
	/// it.
	/// </summary>
	private void CheckResult(GameObject go){
		var result = items.GetMatches (go);
		if (result.Count > 1) {
			StartCoroutine(MoveAnimation(result, go));
		}
	}

	/// <summary>
	/// Waits 0.2 seconds, then for each matched cell empties it and flies a temporary copy of its
	/// sprite into the target, shrinking it and destroying it after 1.1 seconds. The target then
	/// scores for result.Count, rises one level and takes the sprite for that level: wood uses the
	/// tree list and every other type the stone list. The closing CheckResult lets the raised tile
	/// merge again, so three wood level 0 tiles become a wood level 1 that can join two more level
	/// 1 neighbours.
	/// </summary>
	IEnumerator MoveAnimation(List<GameObject> result, GameObject target){
		yield return new WaitForSeconds (0.2f);
		foreach (var go in result) {
			SoundManager.instance.PlaySingle(sound[1]);
			var temp = go.GetComponent<SpriteRenderer> ().sprite;
			go.GetComponent<SpriteRenderer> ().sprite = null;
			go.GetComponent<ItemScript>().Type = Data.Types.Empty;
			var newGo = Instantiate (item, go.transform.position, Quaternion.identity) as GameObject;
			newGo.GetComponent<SpriteRenderer> ().sprite = temp;
			iTween.MoveTo (newGo, target.transform.position, 1.0f);
			iTween.ScaleTo(newGo, iTween.Hash("x", 0.1f, "y",0.1f, "delay", 0.2f,"time", 0.8f));
			Destroy (newGo, 1.1f);
		}
		int tempScore = target.GetComponent<ItemScript> ().AddItemText (result.Count);
		gameObject.GetComponent<UIManager>().UpdateScore(tempScore);
		Score = Score + tempScore;
		target.GetComponent<ItemScript> ().Level += 1;
		if (target.GetComponent<ItemScript> ().Type == Data.Types.Wood) {
			target.GetComponent<SpriteRenderer> ().sprite = itemSpriteTrees[target.GetComponent<ItemScript> ().Level];
		} else {
			target.GetComponent<SpriteRenderer> ().sprite = itemSpriteStone[target.GetComponent<ItemScript> ().Level];
		}
		iTween.ScaleFrom(target, iTween.Hash("x", 0.2f, "y",0.2f, "delay", 0.2f,"time", 0.6f));
		SoundManager.instance.PlaySingle(sound[1]);
		yield return new WaitForSeconds (0.2f);
		CheckResult (target);
	}

	/// <summary>
	/// Refills a used slot piece after 0.2 seconds and shows it again 0.2 seconds later. In tree
	/// and rock help mode, or in magic orcs mode, the piece is reset and passed to UIManager, whose
	/// return value replaces food or gold. Otherwise it is re-rolled as a random wood or stone
	/// piece, as in AddItem.
	/// </summary>
	IEnumerator ResetItemLeftRight(GameObject item){
		yield return new WaitForSeconds (0.2f);
		SoundManager.instance.PlaySingle(sound[0]);
		//Magic trees and rock
		if(gameObject.GetComponent<UIManager>().helpTreeAndRock){
			item.transform.localPosition = new Vector3( 0,0,-0.1f);
			item.transform.localScale = Vector3.one * 0.9f;
			food = gameObject.GetComponent<UIManager>().UpdateFoodCount(item);

		}
		//Magic orcs
		else if(gameObject.GetComponent<UIManager>().helpMagicOrcs){
			item.transform.localPosition = new Vector3( 0,0,-0.1f);
			gold = gameObject.GetComponent<UIManager>().UpdateGoldCount(item);
		}
		//New tile init
		else{
			item.transform.localPosition = Vector3.zero;
			item.transform.localScale = Vector3.one * 0.9f;
			// Choose(60,40) returning 0 gives wood and anything else gives stone. The
			// Choose(65,30,5) result is rounded and used directly as the level and the sprite
			// index.
			if(Utils.Choose(60,40) == 0){
				item.GetComponent<SlotScript>().type = Data.Types.Wood;
				item.GetComponent<SlotScript>().level = Mathf.RoundToInt(Utils.Choose(65,30,5));
				item.GetComponent<SpriteRenderer> ().sprite = itemSpriteTrees[item.GetComponent<SlotScript>().level];
			}else{
				item.GetComponent<SlotScript>().type = Data.Types.Stone;
				item.GetComponent<SlotScript>().level = Mathf.RoundToInt(Utils.Choose(65,30,5));
				item.GetComponent<SpriteRenderer>().sprite = itemSpriteStone[item.GetComponent<SlotScript>().level];
			}
		}

		yield return new WaitForSeconds (0.2f);		
		item.SetActive (true);

	}
	

	/// <summary>
	/// Creates a new clickable piece under the given slot and rolls its type and level the same way
	/// as ResetItemLeftRight. It enables the piece's collider and returns the new piece.
	/// </summary>
	public GameObject AddItem(GameObject parent){
		SoundManager.instance.PlaySingle(sound[0]);
		GameObject temp = Instantiate(itemClick) as GameObject;
		temp.transform.parent = parent.transform;
		if(Utils.Choose(60,40) == 0){
			temp.GetComponent<SlotScript>().type = Data.Types.Wood;
			temp.GetComponent<SlotScript>().level = Mathf.RoundToInt(Utils.Choose(65,30,5));
			temp.GetComponent<SpriteRenderer> ().sprite = itemSpriteTrees[temp.GetComponent<SlotScript>().level];
		}else{
			temp.GetComponent<SlotScript>().type = Data.Types.Stone;
			temp.GetComponent<SlotScript>().level = Mathf.RoundToInt(Utils.Choose(65,30,5));
			temp.GetComponent<SpriteRenderer>().sprite = itemSpriteStone[temp.GetComponent<SlotScript>().level];
		}
		temp.GetComponent<BoxCollider2D> ().enabled = true;
		temp.transform.localPosition = Vector3.zero;
		temp.transform.localScale = Vector3.one * 0.9f;
		return temp;
	}

	/// <summary>
	/// Builds a new random 6 by 6 board after resetting the UI and destroying any old cells.
	/// </summary>
	private void InitItemsAndSpawn(){
		gameObject.GetComponent<UIManager> ().ResetUI ();
		if (items != null) {
			DestroyAll();
		}
		items = new ItemArray();
		for (int row = 0; row < Data.Rows; row++){
			for(int column = 0; column < Data.Columns; column++){
				GameObject temp = Instantiate(item) as GameObject;
				temp.GetComponent<ItemScript>().setRandom();
				temp.transform.parent = grid.transform;
				temp.GetComponent<SpriteRenderer> ().sprite = SetSprite(temp.GetComponent<ItemScript>().Type,temp.GetComponent<ItemScript>().Level);
				temp.transform.localScale = Vector3.one * 0.9f;
				// Cells sit 0.8 apart starting at -2, with row on x and column on y, so row 5,
				// column 0 lands at (2, -2).
				temp.transform.localPosition =  new Vector3(-2f + (row * 0.8f), -2 + (column * 0.8f));
				// Assign stores the coordinates that ItemArray reads for neighbour lookups.
				temp.GetComponent<ItemScript>().Assign(row,column);
				items[row, column] = temp;
			}
		}
	}

	/// <summary>
	/// The game ends only when no cell is Empty; the first Empty cell found returns false.
	/// </summary>
	public bool CheckGameOver(){
		for (int row = 0; row < Data.Rows; row++){
			for(int column = 0; column < Data.Columns; column++){
				if(items[row,column].GetComponent<ItemScript>().Type == Data.Types.Empty){
					return false;
				}
			}
		}
		return true;
	}
		
	/// <summary>
	/// Restores the counters and the board from the JSON stored under curSave. If that key is
	/// missing, only LoadScreen runs.
	/// </summary>
	public void LoadGame(){
		gameObject.GetComponent<UIManager>().LoadScreen();
		if (DataStorage.exist (curSave)) {
			string json = DataStorage.get (curSave);
			Maps m = JsonMapper.ToObject<Maps> (json);
			food = m.food;
			gold = m.gold;
			Score = m.score;
			Move = m.move;
			gameObject.GetComponent<UIManager> ().ResetUI (m.gold, m.food, m.score, m.move);
			//Start array
			int count = 0;
			if(items != null){
				DestroyAll();
			}
			items = new ItemArray();
			for (int row = 0; row < Data.Rows; row++){
				for(int column = 0; column < Data.Columns; column++){
					// Items are read in row-major order with one running index, so cell (1, 2)
					// takes entry 8. SaveGame writes in this same order, and the two loops must
					// stay aligned.
					Item temp = m.items[count++];
					GameObject go = Instantiate(item) as GameObject;
					go.GetComponent<ItemScript>().FromData(temp);
					go.transform.parent = grid.transform;
					go.GetComponent<SpriteRenderer> ().sprite = SetSprite(go.GetComponent<ItemScript>().Type,go.GetComponent<ItemScript>().Level);
					go.transform.localScale = Vector3.one * 0.9f;
					go.transform.localPosition =  new Vector3(-2f + (row * 0.8f), -2 + (column * 0.8f));
					items[row, column] = go;
				}
			}
		}
	}

	/// <summary>
	/// Serialises the counters and every cell's ToData into a Maps object and stores it as JSON
	/// under curSave. It then marks the slot's Has flag "Yes" so that Start loads the slot next
	/// time.
	/// </summary>
	public void SaveGame(){
		Maps m = new Maps ();
		m.gold = gold;
		m.food = food;
		m.score = Score;
		m.move = Move;
		List<Item> items = new List<Item>();
		for (int row = 0; row < Data.Rows; row++){
			for(int column = 0; column < Data.Columns; column++){
				items.Add(this.items[row,column].GetComponent<ItemScript>().ToData());
			}
		}
		m.items = items;
		string json = JsonMapper.ToJson (m);
		DataStorage.put (curSave, json);
		DataStorage.put ("Has" + curSave, "Yes");

	}

	/// <summary>
	/// Marks the slot's Has flag "No", so the next Start builds a fresh board for it while the old
	/// JSON stays stored.
	/// </summary>
	public void NoSaveGame(){
		DataStorage.put ("Has" + curSave, "No");
	}

	private void DestroyAll(){
		for (int row = 0; row < Data.Rows; row++){
			for(int column = 0; column < Data.Columns; column++){
				Destroy(items[row, column]);
			}
		}
	}
	/// <summary>
	/// Does nothing without a slot name; otherwise it saves a PNG named after the slot.
	/// </summary>
	public void TakeScreenShoot(){
		if (!string.IsNullOrEmpty (curSave)) {
			StartCoroutine (SaveImage(curSave));		
		}
	}

	/// <summary>
	/// Maps a type and level to a sprite, where level indexes the list for that type. Empty, Other
	/// and any unlisted type give no sprite.
	/// </summary>
	public Sprite SetSprite(Data.Types type, int level){
		switch (type) {
			case Data.Types.Empty:
				return null;
			case Data.Types.Wood:
				return itemSpriteTrees[level];
			case Data.Types.Stone:
				return itemSpriteStone[level];
			case Data.Types.Item:
				return itemSpriteItem[level];
			default:
				return null;
			}
	}

	public IEnumerator SaveImage(string filename)
	{
		// Pixels are read only after the frame finishes rendering, so the capture holds the
		// completed frame.
		yield return new WaitForEndOfFrame();
		var screenTexture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, true);		
		screenTexture.ReadPixels(new Rect(0f,0f,Screen.width,Screen.height),0,0);
		screenTexture.Apply();
		byte[] dataToSave = screenTexture.EncodeToPNG();
		Destroy(screenTexture);
		// Slot Save0 is written as Save0.png in the persistent data folder, replacing any earlier
		// capture of that slot.
		string destination = Path.Combine(Application.persistentDataPath,filename + ".png");
		File.WriteAllBytes(destination, dataToSave);
	}
}

/// <summary>
/// One cell in the save: its coordinates plus its type and level, all stored as ints.
/// </summary>
public class Item{
	public int row { get; set; }
	public int colum {get;set;}
	public int type {get;set;}
	public int level {get;set;}
}

/// <summary>
/// Root of the saved JSON: the four counters and all 36 cells in row-major order.
/// </summary>
public class Maps{
	public int gold {get;set;}
	public int food {get;set;}
	public int score {get;set;}
	public int move {get;set;}
	public List<Item> items {get;set;}
}
