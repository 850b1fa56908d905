// Stand-in for the iTween tweening plug-in: each tween is an iTween component on its target that
// eases one value (position, scale, rotation or material colour) over `time` seconds after `delay`
// seconds, lands exactly on the end value, then sends `oncomplete` and removes itself.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour {
	public enum EaseType { linear, easeInQuad, easeOutQuad, easeInOutQuad }

	// Tweens launched and not yet finished or stopped, in launch order.
	static readonly List<iTween> running = new List<iTween>();
	// Own generator so that shaking does not use up the game's Random sequence.
	static readonly System.Random shake = new System.Random(1);

	string kind;
	float time = 1, delay, elapsed, alpha;
	EaseType ease = EaseType.easeOutQuad;
	bool started, done, fixedFrom, alphaOnly;
	Vector3 fromV, toV, lookPoint;
	Quaternion fromQ, toQ;
	Color fromC, toC;
	string onstart, oncomplete;
	GameObject onstarttarget, oncompletetarget;

	public static Hashtable Hash(params object[] args) {
		Hashtable h = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) {
			h[args[i]] = args[i + 1];
		}
		return h;
	}

	public static void MoveTo(GameObject go, Hashtable args) {
		Launch(go, "moveto", args).toV = (Vector3)args["position"];
	}

	public static void MoveTo(GameObject go, Vector3 position, float time) {
		MoveTo(go, Hash("position", position, "time", time));
	}

	// Moves like MoveTo under a kind name that Count("mov") does not match.
	public static void UnimportantMoveTo(GameObject go, Hashtable args) {
		Launch(go, "unimportantmoveto", args).toV = (Vector3)args["position"];
	}

	public static void MoveFrom(GameObject go, Hashtable args) {
		iTween t = Launch(go, "movefrom", args);
		t.fixedFrom = true;
		t.fromV = (Vector3)args["position"];
		t.toV = go.transform.position;
		go.transform.position = t.fromV;
	}

	public static void ScaleTo(GameObject go, Hashtable args) {
		Launch(go, "scaleto", args).toV = (Vector3)args["scale"];
	}

	public static void ScaleTo(GameObject go, Vector3 scale, float time) {
		ScaleTo(go, Hash("scale", scale, "time", time));
	}

	public static void ScaleFrom(GameObject go, Vector3 scale, float time) {
		iTween t = Launch(go, "scalefrom", Hash("time", time));
		t.fixedFrom = true;
		t.fromV = scale;
		t.toV = go.transform.localScale;
		go.transform.localScale = scale;
	}

	// "rotation" holds world euler angles.
	public static void RotateFrom(GameObject go, Hashtable args) {
		iTween t = Launch(go, "rotatefrom", args);
		t.fixedFrom = true;
		Vector3 e = (Vector3)args["rotation"];
		t.fromQ = Quaternion.Euler(e.x, e.y, e.z);
		t.toQ = go.transform.rotation;
		go.transform.rotation = t.fromQ;
	}

	// Turns to face the world point "looktarget" (y up), aimed when the tween starts.
	public static void LookTo(GameObject go, Hashtable args) {
		Launch(go, "lookto", args).lookPoint = (Vector3)args["looktarget"];
	}

	public static void LookTo(GameObject go, Vector3 looktarget, float time) {
		LookTo(go, Hash("looktarget", looktarget, "time", time));
	}

	// ColorTo, FadeTo and FadeFrom act on the renderer's material colour; without a renderer the
	// tween still runs its time and sends its messages. Key "a" changes alpha only.
	public static void ColorTo(GameObject go, Hashtable args) {
		iTween t = Launch(go, "colorto", args);
		t.alphaOnly = true;
		t.alpha = Convert.ToSingle(args["a"]);
	}

	public static void ColorTo(GameObject go, Color color, float time) {
		Launch(go, "colorto", Hash("time", time)).toC = color;
	}

	public static void FadeTo(GameObject go, float alpha, float time) {
		iTween t = Launch(go, "fadeto", Hash("time", time));
		t.alphaOnly = true;
		t.alpha = alpha;
	}

	public static void FadeFrom(GameObject go, float alpha, float time) {
		iTween t = Launch(go, "fadefrom", Hash("time", time));
		t.fixedFrom = true;
		t.toC = t.GetColor();
		t.fromC = new Color(t.toC.r, t.toC.g, t.toC.b, alpha);
		t.SetColor(t.fromC);
	}

	// Shakes around the position it has when the shake starts, by up to `amount` on each axis
	// (shrinking as it goes), and ends exactly there.
	public static void ShakePosition(GameObject go, Vector3 amount, float time) {
		Launch(go, "shakeposition", Hash("time", time)).toV = amount;
	}

	// Stops every tween without completing it.
	public static void Stop() {
		Prune();
		foreach (iTween t in running.ToArray()) {
			t.Kill();
		}
	}

	// Stops the tweens on go only (not on its children) without completing them.
	public static void Stop(GameObject go) {
		Prune();
		foreach (iTween t in running.ToArray()) {
			if (t.gameObject == go) {
				t.Kill();
			}
		}
	}

	// Counts unfinished tweens (delayed ones included) on active objects whose kind name starts
	// with type, case-insensitively.
	public static int Count(string type) {
		Prune();
		int n = 0;
		foreach (iTween t in running) {
			if (t.Live && t.kind.StartsWith(type, StringComparison.OrdinalIgnoreCase)) {
				n++;
			}
		}
		return n;
	}

	// Tweens whose component or object was destroyed just go.
	static void Prune() {
		running.RemoveAll(t => t == null || t.gameObject == null);
	}

	static iTween Launch(GameObject go, string kind, Hashtable args) {
		iTween t = go.AddComponent<iTween>();
		t.kind = kind;
		if (args.ContainsKey("time")) {
			t.time = Convert.ToSingle(args["time"]);
		}
		if (args.ContainsKey("delay")) {
			t.delay = Convert.ToSingle(args["delay"]);
		}
		if (args.ContainsKey("easetype")) {
			t.ease = (EaseType)args["easetype"];
		}
		t.onstart = args["onstart"] as string;
		t.oncomplete = args["oncomplete"] as string;
		t.onstarttarget = args.ContainsKey("onstarttarget") ? (GameObject)args["onstarttarget"] : go;
		t.oncompletetarget = args.ContainsKey("oncompletetarget") ? (GameObject)args["oncompletetarget"] : go;
		running.Add(t);
		return t;
	}

	void Kill() {
		done = true;
		running.Remove(this);
		Destroy(this);
	}

	void Update() {
		if (done) {
			return;
		}
		elapsed += Time.deltaTime;
		if (elapsed < delay) {
			return;
		}
		if (!started) {
			started = true;
			Begin();
			Send(onstarttarget, onstart);
			if (done) {
				return;
			}
		}
		// The end test uses delay + time, the same float sum the chained callers use for the next
		// delay, so a chained tween starts only once the one before it has landed.
		if (elapsed >= delay + time) {
			Apply(1, true);
			Kill();
			Send(oncompletetarget, oncomplete);
		} else {
			Apply(Ease((elapsed - delay) / time), false);
		}
	}

	// Takes the start values of a To tween (From tweens fixed theirs at launch).
	void Begin() {
		if (fixedFrom) {
			return;
		}
		Transform tr = transform;
		switch (kind) {
		case "moveto": case "unimportantmoveto": case "shakeposition":
			fromV = tr.position;
			break;
		case "scaleto":
			fromV = tr.localScale;
			break;
		case "lookto":
			fromQ = tr.rotation;
			Vector3 dir = lookPoint - tr.position;
			toQ = dir == Vector3.zero ? fromQ : Quaternion.LookRotation(dir, Vector3.up);
			break;
		default:
			fromC = GetColor();
			if (alphaOnly) {
				toC = new Color(fromC.r, fromC.g, fromC.b, alpha);
			}
			break;
		}
	}

	void Apply(float e, bool end) {
		Transform tr = transform;
		switch (kind) {
		case "moveto": case "movefrom": case "unimportantmoveto":
			tr.position = end ? toV : Vector3.Lerp(fromV, toV, e);
			break;
		case "scaleto": case "scalefrom":
			tr.localScale = end ? toV : Vector3.Lerp(fromV, toV, e);
			break;
		case "rotatefrom": case "lookto":
			tr.rotation = end ? toQ : Quaternion.Slerp(fromQ, toQ, e);
			break;
		case "shakeposition":
			float s = 1 - e;
			tr.position = end ? fromV : fromV + new Vector3(toV.x * Jitter() * s, toV.y * Jitter() * s, toV.z * Jitter() * s);
			break;
		default:
			SetColor(end ? toC : Color.Lerp(fromC, toC, e));
			break;
		}
	}

	static float Jitter() {
		return (float)(shake.NextDouble() * 2 - 1);
	}

	float Ease(float p) {
		switch (ease) {
		case EaseType.easeInQuad: return p * p;
		case EaseType.easeOutQuad: return 1 - (1 - p) * (1 - p);
		case EaseType.easeInOutQuad: return p < 0.5f ? 2 * p * p : 1 - 2 * (1 - p) * (1 - p);
		default: return p;
		}
	}

	Color GetColor() {
		Renderer r = gameObject.renderer;
		return r != null ? r.material.color : Color.white;
	}

	void SetColor(Color c) {
		Renderer r = gameObject.renderer;
		if (r != null) {
			r.material.color = c;
		}
	}

	static void Send(GameObject target, string message) {
		if (!string.IsNullOrEmpty(message) && target != null) {
			target.SendMessage(message);
		}
	}
}
