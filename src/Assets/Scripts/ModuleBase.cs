/*
 * Base for the scene modules: each derived singleton registers itself as a command responder and
 * as a scene-state module in Start, and unregisters in OnDestroy. Commands reach a module through
 * ApplyCommandToState, which only writes into a SceneStateManager.State; derived modules such as
 * the sound and UI ones then compare that state with an applied copy in ApplyState and push
 * differences to the scene. Update calls OnResize when the screen size changes, then OnUpdate
 * every frame. The nested list, location and parsing helpers are shared by derived modules to keep
 * ordered named objects, positions and command arguments.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using System.Globalization;
using QuavoTo.V1;

namespace QuavoTo{
	public abstract class ModuleBase<T> : SingletonMonoBehaviour<T>, CommandResponder, SceneStateManager.Module where T:MonoBehaviour{

		/// <summary>
		/// Ordered name/value pairs; Set keeps names unique, and position matters to Reorder and
		/// CompareListStates. Lookups are linear scans.
		/// </summary>
		public class ObjectList<TObj> {
			public List<KeyValuePair<string,TObj>> list = new List<KeyValuePair<string, TObj>>();

			public void Clear(){ list.Clear(); }

			/// <summary>
			/// An existing name is replaced in place and keeps its position; a new name is
			/// appended, so Set("b") on [a,b,c] leaves the order unchanged.
			/// </summary>
			public void Set(string name, TObj value) {
				var kvp = new KeyValuePair<string, TObj>(name, value);
				for (var i = 0; i < list.Count; i++) {
					if (list[i].Key == name) {
						list[i] = kvp;
						return;
					}
				}
				list.Add(kvp);
			}

			/// <summary>
			/// A missing name and a null or empty name both return default(TObj), so a stored
			/// default value cannot be told apart from absence.
			/// </summary>
			public TObj Get(string name) {
				if (string.IsNullOrEmpty(name))
					return default(TObj);
				foreach (var pair in list) {
					if (pair.Key == name) return pair.Value;
				}
				return default(TObj);
			}

			public void Remove(string name) {
				for (var i = 0; i < list.Count; i++) {
					if (list[i].Key == name) {
						list.RemoveAt(i);
						return;
					}
				}
			}

			public int GetIdx(string name) {
				for (var i = 0; i < list.Count; i++) {
					if (list[i].Key == name) {
						return i;
					}
				}
				return -1;
			}

			/// <summary>
			/// Moves entries so that front ends up directly after back and returns whether the list
			/// changed. Trace [A,B,C] with back C and front A: A is removed, giving [B,C], then
			/// inserted at C's old index 2, giving [B,C,A]. If back is absent, front moves to the
			/// end; if front is absent, back moves to the start; if both are absent, or front
			/// already lies after back, nothing changes.
			/// </summary>
			public bool Reorder(string back, string front){
				var bi = GetIdx(back);
				var fi = GetIdx(front);
				if (bi < 0) {
					if (fi < 0 || fi == list.Count - 1)
						return false;
					var kvp = this.list[fi];
					this.list.RemoveAt(fi);
					this.list.Add(kvp);
				} else if (fi < 0) {
					if (bi <= 0)
						return false;
					var kvp = this.list[bi];
					this.list.RemoveAt(bi);
					this.list.Insert(0, kvp);
				} else {
					if (fi >= bi)
						return false;
					var kvp = this.list[fi];
					this.list.RemoveAt(fi);
					this.list.Insert(bi, kvp);
				}
				return true;
			}

		}

		/// <summary>
		/// Holds either an object id, resolved through CanvasManager, or literal x, y and scale.
		/// </summary>
		public class Location {
			public string id;
			public float x, y;
			public float scale = 1;

			/// <summary>
			/// Any non-null id, even an empty one, yields (0,0) here; callers with an id need
			/// LocationFromId.
			/// </summary>
			public Vector2 GetPos(){
				if (id != null)
					return default(Vector2);
				return new Vector2(x, y);
			}

			/// <summary>
			/// An id-based copy carries only the id, because coordinates are resolved from the id
			/// when needed.
			/// </summary>
			public Location Clone(){
				if (id == null)
					return new Location {
						x = x,
						y = y,
						scale = scale
					};
				return new Location {
					id = id
				};
			}

			/// <summary>
			/// Converts an object's canvas position into centre-origin coordinates with its
			/// influence divided out. Trace: Influence 0.5 gives factor 2; Scale 1.5 gives scale
			/// (0.5*2)+1 = 2; Pos.x 600 on a 1000-wide canvas gives x = 2*(600*1.5-500)/2 = 400.
			/// The two 0.0001 checks avoid dividing by zero.
			/// </summary>
			public static Location LocationFromId(string id) {
				var posScale = CanvasManager.GetObjectPosScale(id);
				var influence = posScale.Influence > 0.0001f ? 1 / posScale.Influence : 1;
				var scale = (posScale.Scale - 1) * influence + 1;
				if (scale < 0.0001f)
					scale = 1;
				return new Location {
					x = influence * (posScale.Pos.x * posScale.Scale - CanvasManager.Width*0.5f) / scale,
					y = influence * (posScale.Pos.y * posScale.Scale - CanvasManager.Height*0.5f) / scale,
					scale = scale
				};
			}

			/// <summary>
			/// k at or beyond 0 or 1 returns the endpoint instance itself, without resolving its
			/// id. A null or unknown ease leaves k linear.
			/// </summary>
			public static Location Lerp(Location from, Location to, float k, string ease = null){
				if (k <= 0)return from;
				if (k >= 1)return to;

				// Overshoot amount for the back eases; inoutback scales it by 1.525.
				float OVERSHOOT = 1.70158f;

				switch (ease) {
				case "inquad": k = k * k; break;
				case "outquad": k = k * (2 - k); break;
				case "inoutquad": k = k < .5f ? 2 * k * k : (4 - 2 * k) * k - 1; break;
				case "incube": k = k * k * k; break;
				case "outcube": --k; k = 1 + k * k * k; break;
				case "inoutcube": k = k < .5f ? 4 * k * k * k : (k - 1) * (k - 1) * (k - 1) * 4 + 1; break;
				case "inexpo": k = Mathf.Pow(2, 10 * (k - 1)); break;
				case "outexpo": k = -Mathf.Pow(2, -10 * k) + 1; break;
				case "inoutexpo": k = .5f * (k < .5f ? Mathf.Pow(2, 10 * (k * 2 - 1)) : -Mathf.Pow(2, -10 * (k * 2 - 1)) + 2); break;
				case "inback": k = k * k * ((OVERSHOOT + 1) * k - OVERSHOOT); break;
				case "outback": --k; k = k * k * ((OVERSHOOT + 1) * k + OVERSHOOT) + 1; break;
				case "inoutback": k = k * 2; OVERSHOOT *= 1.525f; if (k > 1) { k -= 2; k = .5f * (k * k * ((OVERSHOOT + 1) * k + OVERSHOOT) + 2); } else k *= .5f * (k * ((OVERSHOOT + 1) * k - OVERSHOOT)); break;
				}

				// Ids are resolved on every call, so an interpolation follows an object that moves
				// while it runs.
				if (!string.IsNullOrEmpty(from.id)) {
					from = Location.LocationFromId(from.id);
				}
				if (!string.IsNullOrEmpty(to.id)) {
					to = Location.LocationFromId(to.id);
				}

				// Scale is interpolated geometrically, so going from 1 to 4 gives 2 at k=0.5, not
				// 2.5.
				return new Location{
					x = from.x + (to.x - from.x) * k,
					y = from.y + (to.y - from.y) * k,
					scale = from.scale * Mathf.Pow(2, Mathf.Log(to.scale / from.scale, 2) * k)
				};
			}

			/// <summary>
			/// If either side has an id, only the ids are compared, so an id location never matches
			/// a coordinate one. Otherwise all three values must differ by less than eps.
			/// </summary>
			public bool Compare(Location other, float eps = 0.001f){ 
				if (id != null || other.id != null)
					return String.Compare(id, other.id) == 0;
				return Mathf.Abs(x - other.x) < eps &&
					Mathf.Abs(y - other.y) < eps &&
					Mathf.Abs(scale - other.scale) < eps;
			}

			/// <summary>
			/// Returns false for unknown keys so the caller can try other parsers. Unparsable x or
			/// y become 0 and scale becomes 1; an empty posID clears the id.
			/// </summary>
			public bool ParseKey(string key, string value) {
				switch (key) {
				case "x": x = ParseFloat(value, 0); break;
				case "y": y = ParseFloat(value, 0); break;
				case "scale": scale = ParseFloat(value, 1); break;
				case "posID": id = string.IsNullOrEmpty(value) ? null : value; break;
				default: return false;
				}
				return true;
			}

			public void Apply(string objectName) {
				if (!string.IsNullOrEmpty(id)) {
					CanvasManager.SetPos(objectName, id);
				} else {
					CanvasManager.SetPos(objectName, GetPos(), scale);
				}
			}

		}

		/// <summary>
		/// Deep copy by a JSON round trip, so only what JsonHelper serializes survives.
		/// </summary>
		protected static TObj Clone<TObj>(TObj source){
			if (source == null)
				return default(TObj);
			return JsonHelper.FromJson<TObj>(JsonHelper.ToJson(source));
		}

		/// <summary>
		/// Walks current in order and makes applied match it in membership and order, firing
		/// callbacks along the way. Trace current [A,C], applied [A,B,C]: A matches and gets
		/// onModify; C is found at index 2 and moved to 1, then gets onModify; B is left over and
		/// gets onRemove; then onReorder(A,C) runs. New entries are stored as clones; matched
		/// entries are only handed to onModify, so any update of the applied value has to happen
		/// there.
		/// </summary>
		protected static void CompareListStates<TObj>(
			ObjectList<TObj> _current, ObjectList<TObj> _applied,
			System.Action<string, TObj> onAdd,
			System.Action<string, TObj, TObj> onModify,
			System.Action<string, string> onReorder,
			System.Action<string> onRemove
		){
			bool reordered = false;
			var current = _current.list;
			var applied = _applied.list;
			for (var i = 0; i < current.Count; i++) {
				// Appending past the end of applied does not count as a reorder.
				if (i >= applied.Count) {
					onAdd(current[i].Key, current[i].Value);
					applied.Add(new KeyValuePair<string, TObj>(current[i].Key, Clone(current[i].Value)));
				} else if (current[i].Key == applied[i].Key) {
					onModify(current[i].Key, current[i].Value, applied[i].Value);
				} else {
					int ki = -1;
					for (var j = i+1; j < applied.Count; j++) {
						if (applied[j].Key == current[i].Key) {
							ki = j;
							break;
						}
					}
					if (ki < 0) {
						onAdd(current[i].Key, current[i].Value);
						applied.Insert(i, new KeyValuePair<string, TObj>(current[i].Key, Clone(current[i].Value)));
					} else {
						var kvp = applied[ki];
						applied.RemoveAt(ki);
						applied.Insert(i, kvp);
						onModify(current[i].Key, current[i].Value, applied[i].Value);
					}					
					reordered = true;
				}
			}
			// No increment: RemoveAt shifts the next leftover entry into index i.
			for (var i = current.Count; i < applied.Count;){
				onRemove(applied[i].Key);
				applied.RemoveAt(i);
			}
			if (reordered) {
				// A reorder re-declares the whole order as a chain of adjacent pairs, first to
				// last.
				for (var i = 1; i < current.Count; i++) {
					onReorder(current[i-1].Key, current[i].Key);
				}
			}
		}

		// Parser

		protected static float ParseFloat(string s, float def){
			// Invariant culture, so "1.5" parses the same under any system locale.
			float value;
			if (float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				return value;
			return def;
		}
		protected static int ParseInt(string s, int def){
			int value;
			if (int.TryParse(s, out value))
				return value;
			return def;
		}
		protected static bool ParseBool(string s, bool def){
			bool value;
			// Accepts "true" or "false" in any letter case; anything else gives def.
			if (bool.TryParse(s, out value))
				return value;
			return def;
		}

		/// <summary>
		/// Arguments from offset on whose colon is past the first character become key/value pairs,
		/// with whitespace and quotes trimmed on the inner side of the colon; all others take the
		/// next default name in order, and those beyond the names are dropped. Trace ["Hi",
		/// "content: \"Body"] with names title, content: title=Hi, content=Body. A later duplicate
		/// key overwrites an earlier one.
		/// </summary>
		protected Dictionary<string, string> NamedArgs(List<string> args, int offset, params string[] defaultNames){
			var ret = new Dictionary<string, string>();
			int ai = 0;
			for (var i = offset; i < args.Count; i++) {
				var colon = args[i].IndexOf(':');
				if (colon > 0){
					ret[args[i].Substring(0, colon).TrimEnd().TrimEnd('"')] = args[i].Substring(colon+1).TrimStart().TrimStart('"');
				} else {
					if (ai < defaultNames.Length)
						ret[defaultNames[ai++]] = args[i];
				}
			}
			return ret;
		}

		// ModuleBase Implementations

		int m_prevWidth, m_prevHeight;

		/// <summary>
		/// Returns true when the command name belongs to this module; derived modules return false
		/// for any other name.
		/// </summary>
		public abstract bool ApplyCommandToState(string name, List<string> args, SceneStateManager.State state, CommandEngine engine);

		public virtual void OnResize(int width, int height){}

		public virtual void OnUpdate(){}

		public virtual int GetOrder() { return 0; }

		/// <summary>
		/// Overrides must call this base to keep the module registered.
		/// </summary>
		public virtual void Start(){
			OnResize(ScreenUtil.width, ScreenUtil.height);
			CommandThreadV1.RegisterResponder(this);
			SceneStateManager.RegisterModule(this);
		}

		public virtual void OnDestroy() {
			CommandThreadV1.UnregisterResponder(this);
			SceneStateManager.UnregisterModule(this);
		}

		/// <summary>
		/// Unity calls this private Update, so derived modules hook in through OnResize and
		/// OnUpdate.
		/// </summary>
		private void Update(){
			var w = ScreenUtil.width;
			var h = ScreenUtil.height;
			if (m_prevWidth != w || m_prevHeight != h) {
				OnResize(w, h);
				m_prevWidth = w;
				m_prevHeight = h;
			}
			OnUpdate();
		}

		public virtual void Force(bool playing){ }
		public virtual void Init(){}
		/// <summary>
		/// Derived modules return false here while an operation such as a modal popup is still
		/// pending.
		/// </summary>
		public virtual bool IsReady() { return true; }
		public virtual void ApplyState(CommandEngine engine, SceneStateManager.State state_, SceneStateManager.State applied_){ }
		public virtual void StateFromJSON(string json, SceneStateManager.State state){ }

	}
}
