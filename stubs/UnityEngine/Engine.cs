// Stand-in for the Unity engine, which can't be had here: only the members that the game calls,
// with no renderer and no audio device. Loop.cs plays the engine's frames.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine {
	public class Object {
		public string name;
		internal bool destroyed;

		/// <summary>
		/// Only the object's own components are copied, each shallowly by MemberwiseClone, and its
		/// children are not. Unity copies the whole hierarchy and also accepts a component, where
		/// this cast throws.
		/// </summary>
		public static Object Instantiate(Object original){
			var source = (GameObject)original;
			var copy = new GameObject(source.name + "(Clone)");
			copy.activeSelf = false;
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localScale = source.transform.localScale;
			foreach (var component in source.components) {
				var clone = (Component)component.MemberwiseClone();
				clone.gameObject = copy;
				if (clone is MonoBehaviour behaviour)
					behaviour.awoken = behaviour.started = false;
				copy.Add(clone);
			}
			copy.SetActive(source.activeSelf);
			return copy;
		}

		/// <summary>
		/// The rotation is ignored here; Unity applies it to the copy.
		/// </summary>
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation){
			var copy = (GameObject)Instantiate(original);
			copy.transform.position = position;
			return copy;
		}

		/// <summary>
		/// Here the object is gone at once: it compares equal to null and leaves childCount
		/// immediately, while Unity destroys it only after the current frame's Update.
		/// </summary>
		public static void Destroy(Object obj){
			obj.destroyed = true;
			if (obj is GameObject go) {
				GameObject.all.Remove(go);
				go.transform.parent = null;
				foreach (var child in go.transform.children.ToList())
					Destroy(child.gameObject);
				foreach (var component in go.components)
					component.destroyed = true;
			}
		}

		public static void Destroy(Object obj, float t){
			Loop.DestroyLater(obj, t);
		}

		public static void DontDestroyOnLoad(Object target){
			((GameObject)target).kept = true;
		}

		// As in the engine, a destroyed object compares equal to null.
		public static bool operator ==(Object a, Object b){
			bool aNull = (object)a == null || a.destroyed;
			bool bNull = (object)b == null || b.destroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b){
			return !(a == b);
		}

		public override bool Equals(object other){
			return base.Equals(other);
		}

		public override int GetHashCode(){
			return base.GetHashCode();
		}
	}

	public class GameObject : Object {
		internal static List<GameObject> all = new List<GameObject>();
		internal List<Component> components = new List<Component>();
		internal bool kept;
		public bool activeSelf = true;
		public Transform transform;

		public GameObject(string name){
			this.name = name;
			transform = new Transform { gameObject = this };
			all.Add(this);
		}

		public bool activeInHierarchy {
			get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public static GameObject Find(string name){
			return all.FirstOrDefault(go => go.name == name && go.activeInHierarchy);
		}

		// Awake runs when the object is first active, so a scene's fields are set before it.
		public void SetActive(bool value){
			activeSelf = value;
			// Only this object's own behaviours get Awake. Unlike Unity, activating a parent does
			// not wake its children's behaviours.
			if (activeInHierarchy) {
				foreach (var behaviour in components.OfType<MonoBehaviour>().Where(b => !b.awoken).ToList()) {
					behaviour.awoken = true;
					Loop.Send(behaviour, "Awake");
				}
			}
		}

		public T GetComponent<T>() where T : Component {
			return components.OfType<T>().FirstOrDefault();
		}

		public T AddComponent<T>() where T : Component, new() {
			var component = new T { gameObject = this };
			Add(component);
			return component;
		}

		internal void Add(Component component){
			components.Add(component);
			SetActive(activeSelf);
		}
	}

	public class Component : Object {
		public GameObject gameObject;

		public Transform transform {
			get { return gameObject.transform; }
		}
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		internal bool awoken;
		internal bool started;

		public void StartCoroutine(System.Collections.IEnumerator routine){
			Loop.StartCoroutine(this, routine);
		}
	}

	public class Transform {
		public GameObject gameObject;
		internal List<Transform> children = new List<Transform>();
		private Transform parentTransform;
		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;

		// Setting the parent keeps the world position, as the engine does.
		public Transform parent {
			get { return parentTransform; }
			set {
				Vector3 world = position;
				parentTransform?.children.Remove(this);
				parentTransform = value;
				value?.children.Add(this);
				position = world;
			}
		}

		public Vector3 position {
			// A parent's scale and rotation are ignored here, while Unity applies both.
			get { return parent == null ? localPosition : parent.position + localPosition; }
			set { localPosition = parent == null ? value : value - parent.position; }
		}

		public int childCount {
			get { return children.Count; }
		}

		public Transform GetChild(int index){
			return children[index];
		}
	}

	public struct Vector2 {
		public float x, y;

		public Vector2(float x, float y){
			this.x = x;
			this.y = y;
		}

		public static implicit operator Vector2(Vector3 v){
			return new Vector2(v.x, v.y);
		}
	}

	public struct Vector3 {
		public float x, y, z;
		public static readonly Vector3 zero = new Vector3(0, 0, 0);
		public static readonly Vector3 one = new Vector3(1, 1, 1);

		public Vector3(float x, float y, float z = 0){
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b){
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b){
			return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static Vector3 operator *(Vector3 a, float d){
			return new Vector3(a.x * d, a.y * d, a.z * d);
		}
	}

	public struct Quaternion {
		/// <summary>
		/// All four components are zero here, whereas Unity's identity has w = 1.
		/// </summary>
		public static readonly Quaternion identity = new Quaternion();
	}

	public struct Rect {
		public Rect(float x, float y, float width, float height){
		}
	}

	public static class Mathf {
		public static int RoundToInt(float f){
			return (int)System.Math.Round(f);
		}
	}

	public static class Random {
		private static readonly System.Random random = new System.Random();

		public static float value {
			get { return (float)random.NextDouble(); }
		}
	}

	public class Sprite : Object {
	}

	public class AudioClip : Object {
	}

	public class AudioSource : Behaviour {
		public AudioClip clip;
		public bool isPlaying;

		public void Play(){
			isPlaying = clip != null;
		}
	}

	public class SpriteRenderer : Behaviour {
		public Sprite sprite;
	}

	public class Collider2D : Behaviour {
	}

	// A box as large as its object's scale, around its position.
	public class BoxCollider2D : Collider2D {
	}

	public static class Physics2D {
		public static Collider2D[] OverlapPointAll(Vector2 point){
			return GameObject.all.Where(go => go.activeInHierarchy)
				.SelectMany(go => go.components.OfType<Collider2D>())
				.Where(c => c.enabled && System.Math.Abs(c.transform.position.x - point.x) <= c.transform.localScale.x / 2
					&& System.Math.Abs(c.transform.position.y - point.y) <= c.transform.localScale.y / 2)
				.ToArray();
		}
	}

	// An orthographic camera of size 5: ten world units from the bottom of the screen to its top.
	public class Camera : Behaviour {
		/// <summary>
		/// This is fixed at 600 / 800 = 0.6, whereas in Unity it follows the real display.
		/// </summary>
		public float aspect = (float)Screen.width / Screen.height;

		public static Camera main {
			get { return GameObject.all.Where(go => go.activeInHierarchy).Select(go => go.GetComponent<Camera>()).FirstOrDefault(c => c != null); }
		}

		public Vector3 ScreenToWorldPoint(Vector3 p){
			return transform.position + new Vector3((p.x / Screen.width - 0.5f) * 10 * aspect, (p.y / Screen.height - 0.5f) * 10, p.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 p){
			Vector3 d = p - transform.position;
			return new Vector3((d.x / (10 * aspect) + 0.5f) * Screen.width, (d.y / 10 + 0.5f) * Screen.height, d.z);
		}
	}

	public static class Input {
		public static Vector3 mousePosition;
	}

	public static class Screen {
		public const int width = 600;
		public const int height = 800;
	}

	public enum TextureFormat {
		RGB24
	}

	// No renderer: the pixels stay blank.
	public class Texture2D : Object {
		private int width, height;

		public Texture2D(int width, int height, TextureFormat format, bool mipChain){
			this.width = width;
			this.height = height;
		}

		public void ReadPixels(Rect source, int destX, int destY){
		}

		public void Apply(){
		}

		public byte[] EncodeToPNG(){
			var png = new MemoryStream();
			new StbImageWriteSharp.ImageWriter().WritePng(new byte[width * height * 3], width, height, StbImageWriteSharp.ColorComponents.RedGreenBlue, png);
			return png.ToArray();
		}
	}

	public static class Application {
		public static string persistentDataPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "BroadGame");
		public static string loadedLevelName;

		// Records the level asked for; the menu is not part of this project.
		public static void LoadLevel(string name){
			loadedLevelName = name;
		}
	}

	// Kept in one file in persistentDataPath: read at first use, written on Save.
	public static class PlayerPrefs {
		private static Dictionary<string, string> prefs;

		private static string FilePath {
			get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
		}

		private static Dictionary<string, string> Prefs {
			get {
				if (prefs == null)
					prefs = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
				return prefs;
			}
		}

		public static void SetString(string key, string value){
			Prefs[key] = value;
		}

		public static string GetString(string key){
			return Prefs.TryGetValue(key, out string value) ? value : "";
		}

		public static bool HasKey(string key){
			return Prefs.ContainsKey(key);
		}

		public static void Save(){
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs));
		}
	}

	public class WaitForSeconds {
		public readonly float seconds;

		public WaitForSeconds(float seconds){
			this.seconds = seconds;
		}
	}

	public class WaitForEndOfFrame {
	}
}

namespace UnityEngine.UI {
	public class Text : Behaviour {
		public string text;
	}
}
