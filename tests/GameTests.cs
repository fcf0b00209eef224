using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty scene; the engine stand-in is static, so tests run one at a time.
/// </summary>
public class SceneTest {
	static SceneTest(){
		Application.persistentDataPath = Directory.CreateTempSubdirectory("BroadGameTests").FullName;
	}

	public SceneTest(){
		Loop.Unload();
		if (GameObject.Find("Sound") != null)
			Object.Destroy(GameObject.Find("Sound"));
	}

	protected static BroadGame Start(int slot){
		Program.Menu(slot);
		var game = Program.Scene();
		Loop.Run();
		return game;
	}

	protected static SlotScript Piece(GameObject slot){
		return slot.transform.GetChild(0).gameObject.GetComponent<SlotScript>();
	}
}

public class JobTests : SceneTest {
	[Fact]
	public void NewGameInSlotMakesBoardAndPiecesWithMusic(){
		DataStorage.put("HasSave0", "No");
		var game = Start(0);
		Assert.Equal(36, game.grid.transform.childCount);
		Assert.NotNull(Program.Cell(game, 5, 5));
		Assert.NotEqual(Data.Types.Empty, Piece(game.itemSlotLeft).type);
		Assert.NotEqual(Data.Types.Empty, Piece(game.itemSlotRight).type);
		Assert.Same(game.music, SoundManager.instance.musicSource.clip);
		Assert.True(SoundManager.instance.musicSource.isPlaying);
	}
}
