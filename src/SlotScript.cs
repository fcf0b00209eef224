using UnityEngine;

/// <summary>
/// The piece in a slot: dragged with the mouse and dropped on a board cell.
/// </summary>
public class SlotScript : MonoBehaviour {
	public Data.Types type;
	public int level;

	private Vector3 begin;

	void OnMouseDown(){
		begin = transform.position;
	}

	void OnMouseDrag(){
		Vector3 point = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		transform.position = new Vector3(point.x, point.y, begin.z);
	}

	/// <summary>
	/// Released over a board cell the piece goes to BroadGame, anywhere else back to its slot.
	/// </summary>
	void OnMouseUp(){
		foreach (var hit in Physics2D.OverlapPointAll(Camera.main.ScreenToWorldPoint(Input.mousePosition))) {
			if (hit.gameObject.GetComponent<ItemScript>() != null) {
				BroadGame.instance.UpCell(hit.gameObject, gameObject);
				return;
			}
		}
		BackToBegin();
	}

	public void BackToBegin(){
		transform.position = begin;
	}
}
