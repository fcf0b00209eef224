// Stand-in for the Unity engine's player loop, which the example and the tests run: frames with
// Start and Update, coroutines on the stand-in's clock, delayed Destroy, the mouse and unloading.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public static class Loop {
		private class Routine {
			public MonoBehaviour owner;
			public IEnumerator steps;
			public float wake;
			public bool endOfFrame;
		}

		private const float deltaTime = 0.02f;
		private static float time;
		private static List<Routine> routines = new List<Routine>();
		private static Dictionary<Object, float> doomed = new Dictionary<Object, float>();
		private static GameObject pressed;

		// Calls a message such as Awake or OnMouseDown by name, private or not, as the engine does.
		internal static void Send(MonoBehaviour behaviour, string message){
			behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
		}

		internal static void StartCoroutine(MonoBehaviour owner, IEnumerator steps){
			var routine = new Routine { owner = owner, steps = steps };
			routines.Add(routine);
			Step(routine);
		}

		private static void Step(Routine routine){
			if (!routine.steps.MoveNext()) {
				routines.Remove(routine);
				return;
			}
			routine.endOfFrame = routine.steps.Current is WaitForEndOfFrame;
			routine.wake = time + (routine.steps.Current is WaitForSeconds wait ? wait.seconds : 0);
		}

		private static void Resume(bool endOfFrame){
			foreach (var routine in routines.ToList()) {
				if (routine.owner.destroyed || !routine.owner.gameObject.activeInHierarchy)
					routines.Remove(routine);
				else if (routine.endOfFrame == endOfFrame && routine.wake <= time)
					Step(routine);
			}
		}

		internal static void DestroyLater(Object obj, float t){
			doomed[obj] = time + t;
		}

		private static void Frame(){
			var behaviours = GameObject.all.Where(go => go.activeInHierarchy)
				.SelectMany(go => go.components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToList();
			foreach (var behaviour in behaviours.Where(b => !b.started)) {
				behaviour.started = true;
				Send(behaviour, "Start");
			}
			foreach (var behaviour in behaviours)
				Send(behaviour, "Update");
			Resume(false);
			Resume(true);
			foreach (var obj in doomed.Where(d => d.Value <= time).Select(d => d.Key).ToList()) {
				doomed.Remove(obj);
				Object.Destroy(obj);
			}
			time += deltaTime;
		}

		// Plays frames until no coroutine and no delayed Destroy is left.
		public static void Run(){
			do {
				Frame();
			} while (routines.Count > 0 || doomed.Count > 0);
		}

		public static void MouseDown(Vector3 screenPoint){
			Input.mousePosition = screenPoint;
			pressed = Physics2D.OverlapPointAll(Camera.main.ScreenToWorldPoint(screenPoint)).Select(c => c.gameObject).FirstOrDefault();
			SendMouse("OnMouseDown");
		}

		public static void MouseDrag(Vector3 screenPoint){
			Input.mousePosition = screenPoint;
			SendMouse("OnMouseDrag");
		}

		public static void MouseUp(){
			SendMouse("OnMouseUp");
			pressed = null;
		}

		private static void SendMouse(string message){
			if (pressed != null) {
				foreach (var behaviour in pressed.components.OfType<MonoBehaviour>().ToList())
					Send(behaviour, message);
			}
		}

		// Destroys every object but those kept with DontDestroyOnLoad, as loading another scene does.
		public static void Unload(){
			foreach (var go in GameObject.all.Where(go => go.transform.parent == null && !go.kept).ToList())
				Object.Destroy(go);
			routines.Clear();
			doomed.Clear();
		}
	}
}
