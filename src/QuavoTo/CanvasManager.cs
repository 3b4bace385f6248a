/*
 * Keeps a static scene of named objects built from CanvasData node descriptions and draws them
 * through per-camera layer roots under the singleton's transform, ticking their animations every
 * frame. Load builds the layers, sets each layer's parallax influence on the shared camera node
 * and configures the texture cache. AddObject creates an Object whose group tree is only built
 * when ApplyLoad runs, either in Update or on demand before position, animation or speech calls.
 * RemoveObject clears an object at once but leaves it in the list until ApplyDeletion, and lookups
 * treat queued names as absent. Z depth comes from list order: layers are spaced by the object
 * count, objects by a fixed unit, and nested groups subdivide that unit.
 */
using System;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

namespace QuavoTo
{
	/// <summary>
	/// All scene state is static and shared, so every method works on one scene at a time. The
	/// singleton instance supplies the serialized materials and is the parent transform of the
	/// layer roots.
	/// </summary>
	public class CanvasManager : SingletonMonoBehaviour<CanvasManager>
	{
		/// <summary>
		/// Entry limit given to the SharedAnimations cache when GetAnimation or Group.SetAnim first
		/// creates it.
		/// </summary>
		static readonly int AnimationsCacheCount = 16;
		/// <summary>
		/// Depth unit between neighbouring objects. Layers sit count × unit apart and a group's
		/// children share one unit between them (see UpdateZOrder).
		/// </summary>
		static readonly float m_objectZSpacing = 1.0f;
		/// <summary>
		/// Shared generator for the random phase offsets of breath animations.
		/// </summary>
		internal static System.Random m_random = new System.Random();

		/// <summary>
		/// Order is draw order: the last entry is treated as frontmost, since Reorder moves "to
		/// front" objects to the end and HitTest scans from the end.
		/// </summary>
		static List<Object> m_objects = new List<Object>();
		/// <summary>
		/// Names queued by RemoveObject. GetObject returns null for them until ApplyDeletion drops
		/// them from m_objects.
		/// </summary>
		static List<string> m_deleteObjects = new List<string>();
		/// <summary>
		/// Layers in creation order, which follows the camera enum order in Load; the editor layer,
		/// when present, comes last.
		/// </summary>
		static List<Layer> m_layers = new List<Layer>();
		/// <summary>
		/// Parent node of every Object root. It holds one GameObject per layer, so moving or
		/// scaling it shifts every object of that layer by the layer's influence.
		/// </summary>
		static CameraNode m_camera = new CameraNode();

		/// <summary>
		/// Screen size seen in the last Update; a change triggers Layer.UpdateTransform for every
		/// layer.
		/// </summary>
		int m_prevScreenW;
		int m_prevScreenH;
		/// <summary>
		/// Canvas description and its pixel size, set by Load. Width and height stay 0 after Clear,
		/// which makes layer transforms skip their update.
		/// </summary>
		static CanvasData m_canvas;
		static int m_width;
		static int m_height;
		/// <summary>
		/// Created in Load and reused across loads; Clear empties it but keeps the instance.
		/// </summary>
		static SharedTextures m_textures;
		static SharedAnimations m_animations;

		/// <summary>
		/// Materials swapped onto sprite renderers by SetEffect, ApplyBreathAnim and SetScrollAnim
		/// through the singleton instance.
		/// </summary>
		[SerializeField] Material SepiaMaterial;
		[SerializeField] Material GrayScaleMaterial;
		[SerializeField] Material SpriteDefaultMaterial;
		[SerializeField] Material ColorOnlyMaterial;
		[SerializeField] Material ScrollMaterial;
		[SerializeField] Material DisplaceMaterial;
		[SerializeField] Sprite IconMove;
		[SerializeField] Sprite IconCorner;
		[SerializeField] Sprite IconPin;

		#region Public

		public static int Width { get { return m_width; } }
		public static int Height { get { return m_height; } }
		public static CanvasData Data { get { return m_canvas; } }

		/// <summary>
		/// The camera node stores the negated position, because the scene moves opposite to the
		/// camera. Setting CameraPos to (10, 0) stores (-10, 0), and a layer with influence 0.5 is
		/// shifted by (-5, 0).
		/// </summary>
		public static Vector2 CameraPos
		{
			get { return -m_camera.Pos; }
			set { m_camera.Pos = -value; }
		}
		/// <summary>
		/// Forwarded to the camera node, which blends it per layer toward 1 by influence (see
		/// CameraNode.UpdateScale).
		/// </summary>
		public static float CameraScale
		{
			get { return m_camera.Scale; }
			set { m_camera.Scale = value; }
		}
		/// <summary>
		/// Set by Object.SetVar and Object.Init, and reset by ApplyLoad after it reloads the
		/// objects. It lets Update skip the object loop when nothing changed.
		/// </summary>
		internal static bool m_applyLoad = false;

		/// <summary>
		/// Effect names handled by Object.SetEffect; any other value selects the default sprite
		/// material.
		/// </summary>
		public class EffectName
		{
			public const string NORMAL = "normal";
			public const string GREYSCALE = "greyscale";
			public const string SEPIA = "sepia";
		}

		/// <summary>
		/// Result of GetObjectPosScale. Influence is the camera influence of the layer the target
		/// sits on, 1 when that is unknown.
		/// </summary>
		public class PosScale
		{
			public Vector2 Pos;
			public float Scale = 1.0f;
			public float Influence = 1.0f;
		}

		/// <summary>
		/// Objects are cleared first because their GameObjects live under the layer roots destroyed
		/// next. Resetting CameraPos and CameraScale after m_camera.Clear only resets the stored
		/// values, since the camera node no longer has per-layer children. m_canvas is not reset
		/// here, and the animation cache is kept.
		/// </summary>
		public static void Clear()
		{
			ClearObjects();
			m_width = m_height = 0;

			foreach (Layer l in m_layers)
				l.Destroy();
			m_layers.Clear();
			m_camera.Clear();
			CameraPos = new Vector2();
			CameraScale = 1.0f;

			// Removes whatever GameObjects remain under the manager's transform.
			SingletonMonoBehaviour<CanvasManager>.Instance.transform.DestroyChildren();

			if (m_textures != null)
				m_textures.Clear();
		}

		/// <summary>
		/// The scene is cleared before the file is read, so a failed read leaves it empty.
		/// Load(canvas) then clears it once more before building.
		/// </summary>
		public static bool Load(string fileName)
		{
			Clear();
			CanvasData canvas = new CanvasData();
			if (!canvas.Load(fileName))
				return false;
			return Load(canvas);
		}

		/// <summary>
		/// Returns false for a non-positive size after clearing, without replacing m_canvas.
		/// </summary>
		public static bool Load(CanvasData data)
		{
			Clear();
			if (data.Width <= 0 || data.Height <= 0)
			{
				return false;
			}

			m_canvas = data;
			m_width = m_canvas.Width;
			m_height = m_canvas.Height;

			m_camera.Name = "camera";
			// Layers are built in the order of the camera enum. Within one camera type they keep
			// the file's order. A layer is skipped when its camera string does not equal a
			// lowercased enum name, when it has no name, or when an earlier layer already has that
			// name. The comparison is case-sensitive, so the camera string must be lowercase.
			foreach (var n in Enum.GetNames(typeof(CameraManager.CAMERA_TYPE)))
			{
				var camName = n.ToLower();
				foreach (var l in m_canvas.Layers)
				{
					if (string.Compare(camName, l.camera) != 0)
						continue;
					if (string.IsNullOrEmpty(l.name))
						continue;
					if (GetLayer(l.name) != null)
						continue;
					m_layers.Add(new Layer(l.name, l.camera));
					// This must follow m_layers.Add. The camera node has no parent, so
					// SetInfluence, through GetOrAdd, finds the layer by name to attach its
					// GameObject to that layer's root.
					m_camera.SetInfluence(l.name, l.influence);
				}
			}
			// Added last, so Group.Load falls back to it when neither the caller nor the node
			// names a layer.
			if (EditorInteractManager.IsInEditorMode())
				m_layers.Add(new Layer("Editor", "editor"));

			if (m_textures == null)
				m_textures = new SharedTextures();
			// Presence of either attribute turns on limits. The count limit is read first and may
			// be replaced below by a memory limit.
			if (m_canvas.HasAttribute("tex_cache_count") || m_canvas.HasAttribute("tex_cache_memory"))
			{
				m_textures.LimitCount = m_canvas.AttributeInt("tex_cache_count");
				string limitTextureMemory = m_canvas.Attribute("tex_cache_memory");
				if (!string.IsNullOrEmpty(limitTextureMemory))
				{
					limitTextureMemory = limitTextureMemory.ToLower();
					// The value must end in 'b'. The character before it is the unit: when it is a
					// digit, the number is taken as bytes. For example "64MB" becomes "64mb", unit
					// 'm', "64" × 2^20 = 67108864. "4096b" parses all of "4096". "4gb" would be 4
					// × 2^30, which is clamped to int.MaxValue. Any other unit letter parses the
					// number without scaling, and a failed parse leaves only the count limit set.
					if (limitTextureMemory.Length > 1 && limitTextureMemory[limitTextureMemory.Length - 1] == 'b')
					{
						var unit = limitTextureMemory[limitTextureMemory.Length - 2];
						int limitTextureMemoryInt;
						if (int.TryParse(limitTextureMemory.Substring(0, limitTextureMemory.Length - (char.IsDigit(unit) ? 1 : 2)), out limitTextureMemoryInt))
						{
							if (unit == 'm')
								limitTextureMemoryInt = (int)Math.Min((long)limitTextureMemoryInt << 20, int.MaxValue);
							else if (unit == 'k')
								limitTextureMemoryInt = (int)Math.Min((long)limitTextureMemoryInt << 10, int.MaxValue);
							else if (unit == 'g')
								limitTextureMemoryInt = (int)Math.Min((long)limitTextureMemoryInt << 30, int.MaxValue);
							// A parsed memory limit replaces the count limit read above with -1.
							m_textures.MemLimitCount = limitTextureMemoryInt;
							m_textures.LimitCount = -1;
						}
					}
				}
			}
			else
			{
				// Neither attribute is present, so both limits are set to 0.
				m_textures.LimitCount = 0;
				m_textures.MemLimitCount = 0;
			}

			return true;
		}

		/// <summary>
		/// Unlike RemoveObject, this drops objects from the list at once, so the pending deletion
		/// queue is emptied too.
		/// </summary>
		public static void ClearObjects()
		{
			foreach (var o in m_objects)
				o.Clear();
			m_objects.Clear();
			m_deleteObjects.Clear();
		}

		/// <summary>
		/// An existing object of the same type is kept as it is and true is returned. One of
		/// another type is destroyed and replaced. When no canvas is loaded, the old object is
		/// still removed before false is returned.
		/// </summary>
		public static bool AddObject(string name, string type) 
		{
			if (string.IsNullOrEmpty(name))
				return false;
			// Pending deletions must be applied first. ApplyDeletion removes by name, so a new
			// object sharing a queued name would otherwise be deleted along with the old one.
			ApplyDeletion();

			Object o = GetObject(name);
			if (o != null)
			{
				if (o.Type == type)
					return true;
				o.Clear();
				m_objects.Remove(o);
			}

			if (m_canvas == null)
				return false;
			return AddObject(name, m_canvas.GetNode(type));
		}

		/// <summary>
		/// No duplicate-name check is done here. The new object is appended, so it becomes
		/// frontmost. Init only marks it for loading, and its groups are built on the next
		/// ApplyLoad.
		/// </summary>
		public static bool AddObject(string name, CanvasData.Node desc)
		{
			if (desc == null)
				return false;
			ApplyDeletion();

			m_objects.Add(new Object());
			m_objects[m_objects.Count - 1].Init(name, desc);

			UpdateDrawOrder();
			return true;
		}

		/// <summary>
		/// With back unknown, front is moved to the end (frontmost). With front unknown, back is
		/// moved to index 0. With both known, front is placed just after back, and only when front
		/// is currently behind it. For example, [A, B, C, D] with back = D and front = B: B is
		/// removed, giving [A, C, D], and inserting at 3 gives [A, C, D, B]. GetIdx does not skip
		/// names queued for deletion.
		/// </summary>
		public static void Reorder(string back, string front)
		{
			int backIdx = GetIdx(back);
			int frontIdx = GetIdx(front);
			// back is null, bring a object to front
			if (backIdx < 0)
			{
				if (frontIdx < 0 || frontIdx == m_objects.Count - 1)
					return;
				Object dest = m_objects[frontIdx];
				m_objects.RemoveAt(frontIdx);
				m_objects.Add(dest);
			}
			// front is null, bring a object to back
			else if (frontIdx < 0)
			{
				if (backIdx <= 0)
					return;
				Object dest = m_objects[backIdx];
				m_objects.RemoveAt(backIdx);
				m_objects.Insert(0, dest);
			}
			// swap
			else
			{
				if (frontIdx >= backIdx)
					return;
				Object dest = m_objects[frontIdx];
				m_objects.RemoveAt(frontIdx);
				m_objects.Insert(backIdx, dest);
			}
			UpdateDrawOrder();
		}

		/// <summary>
		/// Depth values for 3 objects and a unit of 1: layer z values are 0, -3, -6 and object z
		/// values are 0, -1, -2. Each layer's span therefore holds every object depth without
		/// overlapping the next layer.
		/// </summary>
		private static void UpdateDrawOrder()
		{
			for (int i = 0; i < m_layers.Count; i++)
				m_layers[i].ZOrder = -i * m_objects.Count * m_objectZSpacing;
			for (int i = 0; i < m_objects.Count; i++)
				m_objects[i].ZOrder = -i * m_objectZSpacing;
		}

		/// <summary>
		/// "hero.face" splits at the first dot into object "hero" and child id "face"; a leading
		/// dot is not treated as a separator. A live object answers from its loaded tree. Otherwise
		/// a canvas node of that name answers from its description. Failing both, the result is the
		/// origin with scale and influence 1.
		/// </summary>
		public static PosScale GetObjectPosScale(string objectName)
		{
			int dot = objectName.IndexOf('.');
			string childId = null;
			if (dot > 0)
			{
				childId = objectName.Substring(dot + 1);
				objectName = objectName.Substring(0, dot);
			}

			Object o = GetObject(objectName);
			if (o != null)
				return o.GetPosScale(childId);
			if (m_canvas != null)
			{
				var node = m_canvas.GetNode(objectName);
				if (node != null)
				{
					var posScale = new PosScale();
					posScale.Pos = node.GetPos();
					posScale.Scale = node.scale;
					posScale.Influence = m_camera.GetInfluence(node.layer);
					return posScale;
				}
			}
			return new PosScale();
		}

		public static bool SetObjectVar(string objectName, string name, string value)
		{
			Object o = GetObject(objectName);
			if (o == null)
				return false;
			o.SetVar(name, value);
			return true;
		}

		public static bool ShowObject(string name, bool show, string part = null)
		{
			Object o = GetObject(name);
			if (o == null)
				return false;
			o.Show(show, part);
			return true;
		}

		public static bool SetAnim(string name, string anim, string part = null)
		{
			Object o = GetObject(name);
			if (o == null)
				return false;
			o.SetAnim(anim, part);
			return true;
		}

		/// <summary>
		/// When the object is missing, OnFinish is still called so callers waiting on it continue.
		/// The exception is count 0, a looping request that would never finish anyway.
		/// </summary>
		public static bool SetAnim(string name, string anim, int count, int layer = 0, System.Action OnFinish = null)
		{
			Object o = GetObject(name);
			if (o == null)
			{
				if (OnFinish != null && count != 0)
					OnFinish();
				return false;
			}
			o.SetAnim(anim, count, layer, OnFinish);
			return true;
		}

		public static bool SetSpeak(string name, string voice, float scale)
		{
			Object o = GetObject(name);
			if (o == null)
				return false;
			o.SetSpeak(voice, scale);
			return true;
		}

		/// <summary>
		/// Plain positioning with scale 1; a two-argument call binds to this overload, not the one
		/// below.
		/// </summary>
		public static bool SetPos(string name, Vector2 pos)
		{
			Object o = GetObject(name);
			if (o == null)
				return false;
			o.SetPos(pos, 1.0f);
			return true;
		}

		public static bool SetPos(string name, Vector2 pos, float scale = 1.0f)
		{
			Object o = GetObject(name);
			if (o == null)
				return false;
			o.SetPos(pos, scale);
			return true;
		}

		public static bool SetColor(string name, Color color)
		{
			Object o = GetObject(name);
			if (o == null)
				return false;
			o.SetColor(color);
			return true;
		}

		/// <summary>
		/// Moves the object onto another object, child or canvas node named in pos, taking its
		/// scale too. The target's influence is not used.
		/// </summary>
		public static bool SetPos(string name, string pos)
		{
			Object o = GetObject(name);
			if (o == null)
				return false;
			var posScale = GetObjectPosScale(pos);
			o.SetPos(posScale.Pos, posScale.Scale);
			return true;
		}

		/// <summary>
		/// OnFinish fires at once when the object is missing.
		/// </summary>
		public static bool SetPos(string name, Vector2 pos, float scale, float time, Action OnFinish)
		{
			Object o = GetObject(name);
			if (o == null)
			{
				if (OnFinish != null)
					OnFinish();
				return false;
			}
			o.SetPos(pos, scale, time, OnFinish);
			return true;
		}

		public static bool SetFlip(string name, bool flip)
		{
			Object o = GetObject(name);
			if (o == null)
				return false;
			o.SetFlip(flip);
			return true;
		}

		public static bool SetEffect(string name, string effect)
		{
			Object o = GetObject(name);
			if (o == null)
				return false;
			o.SetEffect(effect);
			return true;
		}

		/// <summary>
		/// The object's GameObjects are destroyed now, while list removal waits for ApplyDeletion.
		/// A second call before then returns false because GetObject hides queued names.
		/// </summary>
		public static bool RemoveObject(string name)
		{
			Object o = GetObject(name);
			if (o == null)
				return false;
			o.Clear();
			m_deleteObjects.Add(name);
			return true;
		}

		/// <summary>
		/// The cache is created lazily with AnimationsCacheCount entries; Group.SetAnim shares the
		/// same cache.
		/// </summary>
		public static Animation GetAnimation(string name)
		{
			if (m_animations == null)
			{
				m_animations = new SharedAnimations();
				m_animations.LimitCount = AnimationsCacheCount;
			}
			return m_animations.Load(name);
		}
		
		public static void FinishAnimations()
		{
			foreach (Object o in m_objects)
				o.FinishAnim(true);
		}
		#endregion

		/// <summary>
		/// Reloads only objects that flagged themselves, and does nothing unless m_applyLoad was
		/// raised since the last run.
		/// </summary>
		public static void ApplyLoad()
		{
			if (!m_applyLoad)
				return;
			m_applyLoad = false;
			foreach (Object o in m_objects)
				o.ApplyLoad();
		}

		/// <summary>
		/// Each frame: layer transforms are refreshed on a screen size change, queued deletions are
		/// applied, pending loads run, and every object is ticked. dt is whole milliseconds with
		/// the fraction dropped, so a deltaTime of 0.0167 s gives 16.
		/// </summary>
		void Update()
		{
			int w = ScreenUtil.width;
			int h = ScreenUtil.height;
			if (m_prevScreenW != w || m_prevScreenH != h)
			{
				foreach (CanvasManager.Layer l in m_layers)
					l.UpdateTransform();
				m_prevScreenW = w;
				m_prevScreenH = h;
			}

			ApplyDeletion();
			ApplyLoad();
			int dt = (int)(Time.deltaTime * 1000);
			foreach (Object o in m_objects)
				o.Update(dt);
		}

		static void ApplyDeletion()
		{
			if (m_deleteObjects.Count == 0)
				return;
			// Deleting by name also drops any other entry with a queued name.
			m_objects.RemoveAll(o => m_deleteObjects.Contains(o.Name));
			UpdateDrawOrder();
			m_deleteObjects.Clear();
		}

		static void OnResize()
		{
			if (m_height == 0)
				return;
			foreach (Layer l in m_layers)
			{
				if (l.camera == null)
					continue;
				float ratio = l.camera.orthographicSize * 2 / m_height;
				l.root.localScale = new Vector3(ratio, ratio, 1.0f);
				l.root.localPosition = new Vector2(m_width, m_height) * -0.5f * ratio;
			}
		}

		/// <summary>
		/// Linear search that returns the first match and hides names queued for deletion.
		/// </summary>
		static Object GetObject(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			if (m_deleteObjects.Contains(name))
				return null;
			foreach (Object o in m_objects)
				if (o.Name == name)
					return o;
			return null;
		}

		/// <summary>
		/// Unlike GetObject, this does not skip names queued for deletion.
		/// </summary>
		static int GetIdx(string name)
		{
			if (string.IsNullOrEmpty(name))
				return -1;
			for (int i = 0; i < m_objects.Count; i++)
				if (m_objects[i].Name == name)
					return i;
			return -1;
		}

		/// <summary>
		/// Uses the first layer that has a camera and inverts Layer.UpdateTransform. With
		/// orthographicSize 5 and height 1000 the ratio is 0.01, so world (0, 0) maps to (Width /
		/// 2, 500), the canvas centre. It works in layer-root space, so the camera node's offset
		/// and scale are not applied. Without any camera, pos is returned unchanged.
		/// </summary>
		public static Vector2 ScreenToCanvas(Vector2 pos)
		{
			foreach (Layer l in m_layers)
			{
				if (l.camera == null)
					continue;
				var p = l.camera.ScreenToWorldPoint(pos);
				float ratio = l.camera.orthographicSize * 2 / Height;
				return ((Vector2)p - (new Vector2(Width, Height) * -0.5f * ratio)) / ratio;
			}
			return pos;
		}

		/// <summary>
		/// Layers are scanned from last to first and objects from frontmost to backmost within each
		/// layer. The first object with an opaque pixel under the mouse wins. Positions outside the
		/// screen rectangle return null.
		/// </summary>
		public static string HitTest()
		{
			Rect rect = new Rect(0, 0, Screen.width, Screen.height);
			if (!rect.Contains(Input.mousePosition))
				return null;
			for (int i = m_layers.Count - 1; i >= 0; i--)
			{
				if (m_layers[i].camera == null)
					continue;
				var pos = m_layers[i].camera.ScreenToWorldPoint(Input.mousePosition);
				for (int n = m_objects.Count - 1; n >= 0; n--)
				{
					if (m_objects[n].HitTest(m_layers[i].Name, pos))
						return m_objects[n].Name;
				}
			}
			return null;
		}

		private static Layer GetLayer(string name)
		{
			if (name == null)
				return null;
			foreach (Layer l in m_layers)
				if (l.Name == name)
					return l;
			return null;
		}

		#region Nodes

		/// <summary>
		/// One logical transform mirrored onto one GameObject per layer. Position, rotation, scale,
		/// flip and visibility are kept here, pushed to every copy on change, and copied onto new
		/// copies in GetOrAdd.
		/// </summary>
		class Node
		{
			// Local Parameters
			public Dictionary<string, GameObject> layers = new Dictionary<string, GameObject>();
			protected Vector3 m_pos = new Vector3();
			protected Vector3 m_rot = new Vector3();
			protected Vector3 m_scale = new Vector3(1.0f, 1.0f, 1.0f);
			bool m_flip = false;
			bool m_visible = true;
			Node m_parent = null;

			// Environment
			string name = "node";

			#region Public

			public Node(Node parent = null)
			{
				m_parent = parent;
			}

			public string Name
			{
				get { return name; }
				set
				{
					name = value;
					foreach (GameObject go in layers.Values)
						go.name = name;
				}
			}

			/// <summary>
			/// Only x and y are replaced; z holds the depth set through ZOrder.
			/// </summary>
			public Vector2 Pos
			{
				get { return m_pos; }
				set
				{
					m_pos.x = value.x;
					m_pos.y = value.y;
					UpdatePos();
				}
			}

			public float x { get { return m_pos.x; } set { m_pos.x = value; UpdatePos(); } }
			public float y { get { return m_pos.y; } set { m_pos.y = value; UpdatePos(); } }

			public float Rot
			{
				get { return m_rot.z; }
				set
				{
					m_rot.z = value;
					foreach (GameObject go in layers.Values)
						go.transform.localEulerAngles = m_rot;
				}
			}

			/// <summary>
			/// The scale is kept in y. UpdateScale derives x from it, negated when flipped.
			/// </summary>
			public float Scale
			{
				get { return m_scale.y; }
				set { m_scale.y = value; UpdateScale(); }
			}

			public float ZOrder
			{
				get { return m_pos.z; }
				set { m_pos.z = value; UpdatePos(); }
			}

			public bool Flip
			{
				get { return m_flip; }
				set { m_flip = value; UpdateScale(); }
			}

			/// <summary>
			/// Returns early on an unchanged value, so GetOrAdd relies on m_visible to give new
			/// copies the current state.
			/// </summary>
			public bool Visible
			{
				get { return m_visible; }
				set
				{
					if (m_visible == value)
						return;
					m_visible = value;
					foreach (GameObject go in layers.Values)
						go.gameObject.SetActive(value);
				}
			}

			protected virtual void UpdatePos()
			{
				foreach (GameObject go in layers.Values)
					go.transform.localPosition = m_pos;
			}

			protected virtual void UpdateScale()
			{
				m_scale.x = m_flip ? -m_scale.y : m_scale.y;
				m_scale.z = 1.0f;
				foreach (GameObject go in layers.Values)
					go.transform.localScale = m_scale;
			}

			/// <summary>
			/// Returns the existing copy for a layer or builds one. A root node attaches it to the
			/// layer's root. A child node first gets or builds its parent's copy in that layer and
			/// attaches under it, so copies are created top-down. If the layer or parent copy is
			/// missing, the new GameObject is destroyed and null is returned.
			/// </summary>
			public GameObject GetOrAdd(string layerName)
			{
				if (layerName == null)
					return null;

				GameObject go;
				if (layers.TryGetValue(layerName, out go))
					return go;
				go = new GameObject(name);
				if (m_parent == null)
				{
					var l = GetLayer(layerName);
					if (l == null)
					{
						UnityEngine.Object.Destroy(go);
						return null;
					}
					l.root.AddChild(go);
				}
				else
				{
					var p = m_parent.GetOrAdd(layerName);
					if (p == null) { UnityEngine.Object.Destroy(go); return null; }
					p.transform.AddChild(go);
				}
				go.SetActive(m_visible);
				go.transform.localPosition = m_pos;
				go.transform.localEulerAngles = m_rot;
				go.transform.localScale = m_scale;
				layers[layerName] = go;
				return go;
			}

			public GameObject Get(string name)
			{
				GameObject go;
				if (string.IsNullOrEmpty(name) || !layers.TryGetValue(name, out go))
					return null;
				return go;
			}

			/// <summary>
			/// Destroying a copy also destroys everything parented under it, including child nodes'
			/// copies, but those nodes keep their own dictionaries.
			/// </summary>
			public virtual void Clear() 
			{
				foreach (GameObject go in layers.Values)
					UnityEngine.GameObject.Destroy(go.transform.gameObject);
				layers.Clear();
			}
			#endregion
		}

		/// <summary>
		/// Parallax camera: each per-layer GameObject is offset and scaled by the camera values
		/// weighted by that layer's influence k.
		/// </summary>
		class CameraNode : Node
		{
			static readonly Vector3 Scale1 = new Vector3(1.0f, 1.0f, 1.0f);

			#region Public
			class Child
			{
				public UnityEngine.Transform t;
				public float k;
			}

			List<Child> m_children = new List<Child>();
			Dictionary<string, float> m_influences = new Dictionary<string, float>();

			/// <summary>
			/// Stores the influence and rebuilds the child list over all layer copies. Layers
			/// without a stored influence get k = 1. The call returns without storing anything when
			/// the layer does not exist.
			/// </summary>
			public void SetInfluence(string layer, float f)
			{
				if (GetOrAdd(layer) == null)
					return;
				m_influences[layer] = f;
				m_children.Clear();
				foreach (var l in layers)
				{
					float k;
					if (!m_influences.TryGetValue(l.Key, out k))
						k = 1.0f;
					m_children.Add(new Child { t = l.Value.transform, k = k });
				}
			}

			public float GetInfluence(string layer)
			{
				float f;
				if (!string.IsNullOrEmpty(layer) && m_influences.TryGetValue(layer, out f))
					return f;
				return 1;
			}

			/// <summary>
			/// Only x and y are weighted. With k = 0.5 and a stored position of (-10, 4), the layer
			/// copy moves to (-5, 2), while z stays unscaled.
			/// </summary>
			protected override void UpdatePos()
			{
				foreach (Child c in m_children)
				{
					Vector3 p = m_pos * c.k;
					p.z = m_pos.z;
					c.t.localPosition = p;
				}
			}

			/// <summary>
			/// Scale blends from 1 toward the camera scale by k. For scale 2 and k 0.5 this gives
			/// 1.5. Vector3.Lerp clamps k to [0, 1], so an influence above 1 scales like 1 but
			/// still moves positions fully. Flip is ignored here.
			/// </summary>
			protected override void UpdateScale()
			{
				m_scale.x = m_scale.y;
				foreach (Child c in m_children)
				{
					Vector3 s = Vector3.Lerp(Scale1, m_scale, c.k);
					s.z = 1.0f;
					c.t.localScale = s;
				}
			}

			public override void Clear()
			{
				base.Clear();
				m_children.Clear();
			}
			#endregion
		}

		/// <summary>
		/// Runtime counterpart of one CanvasData node and its subtree. Load builds renderers by the
		/// node's kind, and m_animation holds the per-frame callback that Update invokes with
		/// elapsed milliseconds.
		/// </summary>
		class Group
		{
			protected Node m_root;
			protected CanvasData.Node m_desc;
			public List<Group> children;
			public DragonBones.UnityArmatureComponent m_dragonBones;
			System.Action<int> m_animation;
			System.Action m_animationFinishDelegate;
			bool m_loaded = false;

			string m_value; // current text or variant value

			public string Name { get { return m_desc.name; } }
			public string ID { get { return m_desc.id; } }
			public string Layer { get { return m_desc.layer; } }

			public float ZOrder { get { return m_root.ZOrder; } set { m_root.ZOrder = value; } }

			public Group(CanvasData.Node desc, Node parent = null)
			{
				m_desc = desc;
				m_root = new Node(parent);
			}

			#region Load/Clear

			/// <summary>
			/// Layer choice: the caller's layer, else a layer named like the node's type, else the
			/// last layer. A layer set on the node overrides all of these, and the choice passes
			/// down to the children. A reload is skipped when already loaded and the owner variable
			/// for this node's name is unchanged, except for "breath", which always rebuilds.
			/// </summary>
			public bool Load(Object owner, bool visible, string layerName)
			{

				if (m_desc == null)
					return false;

				if (string.IsNullOrEmpty(layerName))
				{
					if (m_desc.type != null)
					{
						foreach (var l in m_layers)
						{
							if (m_desc.type == l.Name)
							{
								layerName = m_desc.type;
								break;
							}
						}
					}
					if (string.IsNullOrEmpty(layerName) && m_layers.Count >= 1)
						layerName = m_layers[m_layers.Count - 1].Name;
				}
				var descLayer = m_desc.layer;
				if (!string.IsNullOrEmpty(descLayer))
					layerName = descLayer;
				// Variables are looked up by the node name; a null result means no override.
				string objValue = owner.GetVar(Name);
				if (m_loaded && string.Equals(objValue, m_value) && m_desc.kind != "breath")
				{ // already loaded
					if (children != null)
					{
						foreach (var c in children)
							c.Load(owner, visible && m_root.Visible, layerName);
					}
					return true;
				}
				m_value = objValue;
				m_loaded = true;
				// A hidden parent keeps the subtree hidden, while a visible parent defers to the
				// node's own flag.
				if (visible)
					visible = m_desc.visible;

				// The per-layer GameObjects are named after the kind.
				m_root.Name = m_desc.kind;
				m_root.Pos = m_desc.GetPos();
				m_root.Scale = m_desc.scale;
				m_root.Visible = visible;

				switch (m_desc.kind)
				{
					case "scroll":
						{
							LoadChildren(owner, visible, layerName);
							if (children != null)
							{
								var scrollDesc = (CanvasData.Scroll)m_desc;
								foreach (var c in children)
									c.SetScrollAnim(scrollDesc.speedx, scrollDesc.speedy, scrollDesc.perspx, scrollDesc.perspy, scrollDesc.scalex, scrollDesc.scaley);
							}
							return true;
						}
					// Children must exist before ApplyBreathAnim walks their renderers.
					case "breath":
						{
							LoadChildren(owner, visible, layerName);
							ApplyBreathAnim();
							return true;
						}
					case "animation":
						{
							LoadChildren(owner, visible, layerName);
							if (children != null)
							{
								var anim = ((CanvasData.Animation)m_desc).path;
								foreach (var c in children)
									c.SetAnim(anim, (System.Action)null);
							}
							return true;
						}
					// No path gives a white texture. The sprite is made at 1 pixel per unit, and
					// its transform divides the described w and h by the renderer's reported size.
					// A missing layer or texture stops here, before children load.
					case "image":
						{
							var go = m_root.GetOrAdd(layerName);
							if (go == null)
								break;
							var imageDesc = (CanvasData.Image)m_desc;
							Texture2D tex = string.IsNullOrEmpty(imageDesc.path) ? Texture2D.whiteTexture : m_textures.Load(imageDesc.path);
							if (tex == null)
								break;
							GameObject child = new GameObject(imageDesc.path);
							SpriteRenderer renderer = child.AddComponent<SpriteRenderer>();
							renderer.enabled = visible;
							renderer.name = m_desc.id;
							tex.wrapMode = TextureWrapMode.Clamp;
							renderer.sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), imageDesc.GetPivot(), 1f, 1u, SpriteMeshType.FullRect);
							renderer.color = imageDesc.GetColor();
							go.transform.AddChild(child);
							child.transform.localScale = new Vector3(imageDesc.w / renderer.size.x, imageDesc.h / renderer.size.y, 1f);
							break;
						}
					// Existing TextMesh children in every layer copy get the new text, so a reload
					// updates text instead of adding meshes. A new mesh is made only when none
					// exists and the text is not empty. Its scale divides by the layer root's
					// scale so the font size ignores the canvas-to-world ratio.
					case "text":
						{
							var textDesc = (CanvasData.Text)m_desc;
							string text = (m_value == null) ? textDesc.text : m_value;
							if (textDesc.size <= 0)
								break;
							bool found = false;
							foreach (GameObject go in m_root.layers.Values)
							{
								foreach (UnityEngine.Transform c in go.transform)
								{
									var mesh = c.gameObject.GetComponent<TextMesh>();
									if (mesh != null)
									{
										mesh.text = text;
										found = true;
									}
								}
							}
							if (found || string.IsNullOrEmpty(text))
								break;
							var layerObject = m_root.GetOrAdd(layerName);
							if (layerObject == null)
								break;
							var child = new GameObject("Text");
							var textMesh = child.AddComponent<TextMesh>();
							child.SetActive(visible);
							textMesh.text = text;
							textMesh.fontSize = textDesc.size;
							textMesh.color = textDesc.GetColor();
							layerObject.transform.AddChild(child);
							var ls = GetLayer(layerName).root.localScale;
							child.transform.localScale = new Vector3(0.5f / ls.x, 0.5f / ls.y, 1f);
							child.transform.localPosition = new Vector2(0f, child.GetComponent<UnityEngine.Renderer>().bounds.size.y / (ls.y * CanvasManager.CameraScale));
							textMesh.name = m_desc.id;
							break;
						}
					// Path must contain "_ske.json". For "chars/hero_ske.json" the atlas
					// description is read from "chars/hero_tex.json" and its image from the
					// texture cache with ".png" appended. Atlas width and height below 2 are
					// replaced by the texture's size. The factory's cached data is cleared after
					// the armature is built.
					case "dragonbones":
						{
							var bonesDesc = (CanvasData.DragonBones)m_desc;
							if (string.IsNullOrEmpty(bonesDesc.path))
								break;
							var go = m_root.GetOrAdd(layerName);
							if (go == null)
								break;

							int idx = bonesDesc.path.LastIndexOf("_ske.json");
							if (idx < 0)
								break;

							var skePath = bonesDesc.path;
							string ske = ResourcesProvider.LoadText(bonesDesc.path);
							if (ske == null)
								break;
							var ske_dict = (Dictionary<string, object>)Json.Deserialize(ske);
							var texPath = bonesDesc.path.Substring(0, idx) + "_tex";
							string tex = ResourcesProvider.LoadText(texPath + ".json");
							if (tex == null)
								break;
							var tex_dict = (Dictionary<string, object>)Json.Deserialize(tex);
							DragonBones.DragonBonesData dd = DragonBones.UnityFactory.factory.ParseDragonBonesData(ske_dict, skePath, 1.0f);
							if (dd == null)
								break;
							DragonBones.UnityFactory.factory.AddDragonBonesData(dd, skePath);
							var atlas = (DragonBones.UnityFactory.factory.ParseTextureAtlasData(tex_dict, null, skePath, 1.0f) as DragonBones.UnityTextureAtlasData);

							atlas.imagePath = DragonBones.UnityFactoryHelper.GetTextureAtlasImagePath(texPath, atlas.imagePath);

							var objTexture2D = CanvasManager.m_textures.Load(atlas.imagePath + ".png");
							var textureAtlasMaterial = DragonBones.UnityFactoryHelper.GenerateMaterial("UI/Default", objTexture2D.name + "_UI_Mat", objTexture2D);
							if (atlas.width < 2)
								atlas.width = (uint)objTexture2D.width;
							if (atlas.height < 2)
								atlas.height = (uint)objTexture2D.height;
							atlas._disposeEnabled = false;
							atlas.texture = textureAtlasMaterial;

							m_dragonBones = DragonBones.UnityFactory.factory.BuildArmatureComponent(bonesDesc.armature, skePath, "", "", null, false);
							if (m_dragonBones == null)
								break;
							ApplyDragonbonesTags(bonesDesc.slotTags);

							// Only completions on animation layer 0 report a finish, so the speech
							// layers never fire OnAnimFinish.
							DragonBones.ListenerDelegate<DragonBones.EventObject> onComplete = (string type, DragonBones.EventObject eventObject) =>
							{
								if (eventObject == null || eventObject.animationState == null)
									return;
								if (eventObject.animationState.layer == 0)
									OnAnimFinish();
							};
							m_dragonBones.AddEventListener("complete", onComplete);
							if (!string.IsNullOrEmpty(bonesDesc.animation))
								m_dragonBones.animation.Play(bonesDesc.animation, 0);
							m_dragonBones.name = m_desc.name;
							go.transform.AddChild(m_dragonBones.transform.gameObject);

							DragonBones.UnityFactory.factory.Clear(false);

							break;
						}
					// Applies tags to the matching armature groups reachable from the owner's
					// tree. On first load these are the groups loaded before this node.
					case "dragonbonestags":
						{
							var tagsDesc = (CanvasData.DragonBonesTags)m_desc;
							if (!string.IsNullOrEmpty(tagsDesc.target))
							{
								owner.ForEach(n =>
								{
									if (n.Name == tagsDesc.target)
										n.ApplyDragonbonesTags(tagsDesc.tags);
								});
							}
							else
							{
								owner.ForEach(n => n.ApplyDragonbonesTags(tagsDesc.tags));
							}
							break;
						}
					// Takes the canvas node returned for this node's id and loads it in place.
					// m_loaded is reset so the unchanged-value shortcut cannot skip it, and a
					// missing node makes Load return false.
					case "include":
						{
							m_desc = CanvasManager.m_canvas.GetNode(m_desc.id);
							m_loaded = false;
							return Load(owner, visible, layerName);
						}
					// Rebuilt on every load that reaches here. The owner variable picks the child
					// by name, falling back to the default. An empty choice shows nothing, and
					// every child with the chosen name is loaded.
					case "variants":
						{
							Clear();
							m_loaded = true;
							if (m_value == null)
								m_value = ((CanvasData.Variants)m_desc).@default;
							if (string.IsNullOrEmpty(m_value))
								return true;
							if (m_desc.children != null)
							{
								foreach (var n in m_desc.children)
								{
									if (string.Compare(n.name, m_value) != 0)
										continue;
									var x = new Group(n, m_root);
									if (x.Load(owner, visible, layerName))
									{
										if (children == null)
											children = new List<Group>();
										children.Add(x);
									}
								}
							}
							return true;
						}
					// Fades sprite alpha with camera scale. With scale from 1 to 2 and alpha from
					// 0 to 1, a camera scale of 1.5 gives f = 0.5 and alpha 0.5. Mathf.Lerp clamps
					// outside that range. When scaleTo is not above scaleFrom, no animation is
					// set.
					case "cameraalpha":
						{
							var alphaDesc = (CanvasData.CameraAlpha)m_desc;
							if (alphaDesc.scaleTo > alphaDesc.scaleFrom)
							{
								m_animation = dt =>
								{
									float f = (CanvasManager.CameraScale - alphaDesc.scaleFrom) / (alphaDesc.scaleTo - alphaDesc.scaleFrom);
									float alpha = Mathf.Lerp(alphaDesc.scaleAlphaFrom, alphaDesc.scaleAlphaTo, f);
									ForEach(c =>
									{
										foreach (GameObject go in c.m_root.layers.Values)
										{
											foreach (UnityEngine.Transform child in go.transform)
											{
												var chr = child.gameObject.GetComponent<SpriteRenderer>();
												if (chr == null)
													continue;
												Color col = chr.color;
												col.a = alpha;
												chr.color = col;
											}
										}
									});
								};
							}
							break;
						}
					// "0.5;1;0.25" becomes frame times of 500, 1000 and 250 ms. Zero or
					// unparseable entries become 1 ms so a frame can never take zero time. Frame i
					// shows child i and hides the rest.
					case "sequence":
						{
							var sequenceDesc = (CanvasData.Sequence)m_desc;
							if (string.IsNullOrEmpty(sequenceDesc.times))
								return true;
							string[] times = sequenceDesc.times.Split(';');
							if (times.Length == 0)
								return true;
							int time = 0;
							int[] frameTimes = new int[times.Length];
							for (int i = 0; i < frameTimes.Length; i++)
							{
								if (!float.TryParse(times[i], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
									seconds = 0;
								frameTimes[i] = (int)(seconds * 1000f);
								if (frameTimes[i] == 0)
									frameTimes[i] = 1;
							}
							LoadChildren(owner, visible, layerName);
							if (children == null || children.Count == 0 || frameTimes.Length <= 1)
								return true;
							for (int i = 0; i < children.Count; i++)
								children[i].Show(i == 0, null);
							int frame = 0;
							bool loop = sequenceDesc.loop;
							// A large dt advances at most one frame, and the leftover is folded
							// modulo the new frame time. From frame 0 (500 ms) with dt 600, time
							// becomes 100, frame 1 is shown and time stays 100. Without looping,
							// the callback removes itself after the last frame, leaving that frame
							// shown.
							m_animation = dt =>
							{
								time += dt;
								if (time < frameTimes[frame])
									return;
								time -= frameTimes[frame];
								frame++;
								if (frame >= frameTimes.Length)
								{
									if (loop)
										frame %= frameTimes.Length;
									else
									{
										m_animation = null;
										return;
									}
								}
								for (int i = 0; i < children.Count; i++)
									children[i].Show(i == frame, null);
								time %= frameTimes[frame];
							};
							return true;
						}
				}
				LoadChildren(owner, visible, layerName);
				return true;
			}
			
			/// <summary>
			/// The first call builds groups from the description and drops any that fail to load.
			/// Later calls only reload the groups already built.
			/// </summary>
			void LoadChildren(Object owner, bool visible, string layerName)
			{
				if (m_desc.children == null || m_desc.children.Count == 0)
					return;
				if (children == null)
				{
					children = new List<Group>();
					foreach (var c in m_desc.children)
					{
						var d = new Group(c, m_root);
						if (d.Load(owner, visible, layerName))
							children.Add(d);
					}
				}
				else
				{
					foreach (var c in children)
						c.Load(owner, visible, layerName);
				}
			}

			/// <summary>
			/// Displaces every sprite in the subtree with a shared heightmap. The largest image in
			/// the node's description is the base rectangle. A size replaces the base when it is at
			/// least as large on both axes and larger on one, with a 0.01 tolerance. Each channel
			/// gets a random phase of 0 to 9999 ms, so separate instances do not pulse together.
			/// </summary>
			void ApplyBreathAnim()
			{
				var d = (CanvasData.Breath)m_desc;
				int animTime = 0;
				int animOffsetR = m_random.Next() % 10000;
				int animOffsetG = m_random.Next() % 10000;
				int animOffsetB = m_random.Next() % 10000;
				int animOffsetA = m_random.Next() % 10000;
				var apply = new List<System.Tuple<Material, System.Tuple<Vector4, Vector4>>>();
				var heightmap = m_textures.Load(d.heightmap);

				Vector2 basePos = new Vector2(), baseSize = new Vector2();
				var transforms = new Dictionary<CanvasData.Node, System.Tuple<Vector2, Vector2>>();
				d.ForEach((n, p, s) =>
				{
					if (n.kind != "image")
						return;
					var im = (CanvasData.Image)n;
					var size = new Vector2(im.w, im.h) * s;
					float szdelta = 0.01f;
					var pivot = im.GetPivot();
					pivot.x *= size.x;
					pivot.y *= size.y;
					var pos = p + im.GetPos() * s - pivot;
					transforms[n] = new System.Tuple<Vector2, Vector2>(pos, size);
					if (size.x > baseSize.x - szdelta && size.y > baseSize.y - szdelta &&
						(size.x > baseSize.x + szdelta || size.y > baseSize.y + szdelta))
					{
						baseSize = size;
						basePos = pos;
					}
				});

				ForEach(ch =>
				{
					foreach (GameObject go in ch.m_root.layers.Values)
					{
						foreach (UnityEngine.Transform child in go.transform)
						{
							var r = child.gameObject.GetComponent<SpriteRenderer>();
							if (r == null || r.sprite == null || r.material == null || r.sprite.texture == null)
								continue;
							// Reading Renderer.material after this assignment returns a
							// per-renderer instance, so each entry in apply drives its own
							// material.
							r.material = SingletonMonoBehaviour<CanvasManager>.Instance.DisplaceMaterial;
							var tex = r.sprite.texture;
							// Weights are divided by texture size so offsets are in UV units. A
							// weight of 4 on a 256-pixel-wide texture gives 0.015625.
							var rg = new Vector4(
								d.weightRX / tex.width,
								d.weightRY / tex.height,
								d.weightGX / tex.width,
								d.weightGY / tex.height);
							var ba = new Vector4(
								d.weightBX / tex.width,
								d.weightBY / tex.height,
								d.weightAX / tex.width,
								d.weightAY / tex.height);
							apply.Add(System.Tuple.Create(r.material, System.Tuple.Create(rg, ba)));
							r.material.SetTexture("_HeightTex", heightmap);
							System.Tuple<Vector2, Vector2> htc;
							// Maps this image's rectangle into the base rectangle's unit space so
							// all sprites sample one heightmap consistently.
							if (transforms.TryGetValue(ch.m_desc, out htc))
							{
								Vector2 pos = htc.Item1 - basePos;
								pos.x /= baseSize.x;
								pos.y /= baseSize.y;
								r.material.SetVector("_HTCTransform", new Vector4(pos.x, pos.y, htc.Item2.x / baseSize.x, htc.Item2.y / baseSize.y));
							}
						}
					}
				});

				if (apply.Count == 0)
					return;
				// Each channel follows sin(t × 0.002 × speed). With speed 1 a full cycle takes
				// about 3142 ms.
				m_animation = dt =>
				{
					animTime += dt;
					float r = Mathf.Sin((animTime + animOffsetR) * 0.002f * d.speedR);
					float g = Mathf.Sin((animTime + animOffsetG) * 0.002f * d.speedG);
					float b = Mathf.Sin((animTime + animOffsetB) * 0.002f * d.speedB);
					float a = Mathf.Sin((animTime + animOffsetA) * 0.002f * d.speedA);
					foreach (var am in apply)
					{
						am.Item1.SetVector("_OffsetRG", new Vector4(
							am.Item2.Item1.x * r,
							am.Item2.Item1.y * r,
							am.Item2.Item1.z * g,
							am.Item2.Item1.w * g));
						am.Item1.SetVector("_OffsetBA", new Vector4(
							am.Item2.Item2.x * b,
							am.Item2.Item2.y * b,
							am.Item2.Item2.z * a,
							am.Item2.Item2.w * a));
					}
				};
			}

			/// <summary>
			/// Speeds are per second and are divided down to per millisecond. The offset keeps only
			/// its fractional part, so it stays within (-1, 1). Perspective shrinks one edge:
			/// perspx 0.2 gives w = 0.8, and perspx -0.2 gives y = 0.8, with the other components
			/// at 1.
			/// </summary>
			void SetScrollAnim(float speedx, float speedy, float perspx, float perspy, float scalex, float scaley)
			{
				Material mat = null;
				foreach (GameObject go in m_root.layers.Values)
				{
					foreach (UnityEngine.Transform child in go.transform)
					{
						var r = child.gameObject.GetComponent<SpriteRenderer>();
						if (r != null)
						{
							r.material = SingletonMonoBehaviour<CanvasManager>.Instance.ScrollMaterial;
							mat = r.material;
						}
					}
				}
				if (mat == null)
					return;
				speedx /= 1000f;
				speedy /= 1000f;
				int animTime = 0;
				Vector2 offset = new Vector2();
				var persp = new Vector4(
					perspy < 0 ? (1 + perspy) : 1,
					perspx < 0 ? (1 + perspx) : 1,
					perspy > 0 ? (1 - perspy) : 1,
					perspx > 0 ? (1 - perspx) : 1);
				mat.SetVector("_Perspective", persp);
				mat.SetVector("_Scale", new Vector2(1.0f / scalex, 1.0f / scaley));
				m_animation = dt =>
				{
					animTime += dt;
					offset.x += dt * speedx;
					offset.y += dt * speedy;
					offset.x -= (int)(offset.x);
					offset.y -= (int)(offset.y);
					mat.SetVector("_Offset", offset);
				};
			}

			/// <summary>
			/// An armature path runs on every group whose armature has the animation. count &lt; 0
			/// jumps to the last pose and calls OnFinish at once. count 0 plays without end and
			/// stores no finish delegate. With no armature match, layer 0 falls back to a curve
			/// animation, and other layers do nothing and never call OnFinish.
			/// </summary>
			public void SetAnim(string animName, int count, int layer, System.Action OnFinish = null)
			{
				if (!string.IsNullOrEmpty(animName))
				{
					bool applied = false;
					ForEach(a =>
					{
						if (a.m_dragonBones == null)
							return;
						if (a.m_dragonBones.animation.HasAnimation(animName))
							applied = true;
						else return;
						if (layer == 0)
							a.m_animationFinishDelegate = count <= 0 ? null : OnFinish;
						if (count < 0)
							a.m_dragonBones.animation.GotoAndStopByProgress(animName, 1);
						else a.PlayDragonBonesAnim(animName, count, layer);
					});
					if (applied)
					{
						if (count < 0 && OnFinish != null)
							OnFinish();
						return;
					}
				}
				if (layer == 0)
				{
					m_animationFinishDelegate = null;
					SetAnim(animName, OnFinish);
				}
			}

			/// <summary>
			/// Ends the speech and runs the curve animation once with a 9000 ms step; child groups'
			/// curve animations are not stepped. Armatures advance by the longest remaining time
			/// among finite-play states so they land on their final pose.
			/// </summary>
			public void FinishAnim(bool root = true)
			{
				if (root)
				{
					SetSpeak(null, 1.0f);
					if (m_animation != null)
						m_animation(9000);
				}
				if (children != null)
				{
					foreach (var c in children)
						c.FinishAnim(false);
				}
				if (m_dragonBones == null)
					return;
				float maxTime = 0.0f;
				foreach (var state in m_dragonBones.animation.GetStates())
				{
					if (state.playTimes < 1)
						continue;
					float time = state.totalTime - state.currentTime;
					if (time > maxTime)
						maxTime = time;
				}
				if (maxTime > 0.0f)
					m_dragonBones.armature.AdvanceTime(maxTime);
			}

			class SpeechData
			{
				public int fps;
				public int time;
				public float[] volumes;
				public DragonBones.AnimationState speakMin;
				public DragonBones.AnimationState speakMax;
			};
			SpeechData m_speechData;

			/// <summary>
			/// The sample index is time × fps / 1000, and the volume blends with the next sample.
			/// At fps 30 and time 110, the product is 3300, giving index 3 and blend 0.3. Past the
			/// last sample speech stops. speak_min takes 1 - vol and speak_max takes vol.
			/// </summary>
			public void UpdateSpeak(int dt)
			{
				if (m_speechData == null)
					return;
				m_speechData.time += dt;
				var idx = m_speechData.time * m_speechData.fps / 1000;
				if (idx >= m_speechData.volumes.Length)
				{
					SetSpeak(null, 1.0f);
					return;
				}
				float vol = m_speechData.volumes[idx];
				if (idx + 1 < m_speechData.volumes.Length)
				{
					float r = (m_speechData.time * m_speechData.fps % 1000) * 0.001f;
					vol = Mathf.Lerp(vol, m_speechData.volumes[idx + 1], r);
				}
				m_speechData.speakMin.weight = 1 - vol;
				m_speechData.speakMax.weight = vol;
			}

			/// <summary>
			/// Tokens are comma separated, and "prefix:tag" switches the current prefix, which
			/// starts as "tag". "hat:red,blue,shoe:" gives hat → [red, blue] and shoe → []. Each
			/// slot whose name starts with a prefix is hidden, then shows its first display whose
			/// name contains any of that prefix's tags. Only the first skin is searched, and tokens
			/// starting with ':' are ignored.
			/// </summary>
			public void ApplyDragonbonesTags(string tags)
			{
				if (m_dragonBones == null || string.IsNullOrEmpty(tags))
					return;
				string currTag = "tag";
				var parentToTags = new Dictionary<string, List<string>>();
				var sp = tags.Split(',');
				foreach (var t in sp)
				{
					if (t.Length < 1)
						continue;
					var c = t.IndexOf(':');
					if (c < 0)
					{
						if (!parentToTags.ContainsKey(currTag))
							parentToTags.Add(currTag, new List<string>());
						parentToTags[currTag].Add(t);
					}
					else if (c != 0)
					{
						currTag = t.Substring(0, c);
						var tag = t.Substring(c + 1);
						if (!parentToTags.ContainsKey(currTag))
							parentToTags.Add(currTag, new List<string>());
						if (!string.IsNullOrEmpty(tag))
							parentToTags[currTag].Add(tag);
					}
				}
				DragonBones.SkinData skin = null;
				foreach (DragonBones.SkinData s in m_dragonBones.armature.armatureData.skins.Values)
				{
					skin = s;
					break;
				}
				if (skin == null)
					return;
				foreach (var slot in m_dragonBones.armature.GetSlots())
				{
					foreach (var pair in parentToTags)
					{
						if (!slot.name.StartsWith(pair.Key))
							continue;
						slot.displayIndex = -1;
						if (pair.Value == null || pair.Value.Count == 0)
							continue;
						var displays = skin.GetDisplays(slot.name);
						for (int i = 0; i < displays.Count; i++)
						{
							var name = displays[i].name;
							foreach (var t in pair.Value)
							{
								if (name.IndexOf(t) >= 0)
								{
									slot.displayIndex = i;
									break;
								}
							}
							if (slot.displayIndex >= 0)
								break;
						}
					}
				}
			}

			/// <summary>
			/// Layer 0 plays reset the pose. While speaking, speak_min and speak_max are replayed
			/// on layer 1 and their new states replace the ones UpdateSpeak weights.
			/// </summary>
			DragonBones.AnimationState PlayDragonBonesAnim(string name, int count, int layer = 0, string group = null)
			{
				var ac = new DragonBones.AnimationConfig();
				ac.Clear();
				ac.fadeOutMode = DragonBones.AnimationFadeOutMode.SameLayerAndGroup;
				ac.playTimes = count;
				ac.name = ac.animation = name;
				ac.layer = layer;
				ac.resetToPose = (layer == 0);
				ac.group = group == null ? "" : group;
				var state = m_dragonBones.animation.PlayConfig(ac);
				if (layer == 0 && m_speechData != null)
				{
					m_speechData.speakMin = PlayDragonBonesAnim("speak_min", 0, 1, "speak_min");
					m_speechData.speakMax = PlayDragonBonesAnim("speak_max", 0, 1, "speak_max");
				}
				return state;
			}

			/// <summary>
			/// Recurses first, then stops any current speech by playing speak_stop once on both
			/// speech groups. Voice data layout: a skipped uint32, a uint32 that must equal 1, then
			/// int16 fps, int16 count and count floats. Each volume is multiplied by weight and
			/// capped at 1. Bad data resets through SetSpeak(null).
			/// </summary>
			public void SetSpeak(string voice, float weight = 1.0f)
			{
				if (children != null)
				{
					foreach (var c in children)
						c.SetSpeak(voice, weight);
				}
				if (m_dragonBones == null)
					return;
				if (m_speechData != null)
				{
					// stop animation
					m_speechData.speakMin.Stop();
					m_speechData.speakMax.Stop();
					m_speechData = null;
					PlayDragonBonesAnim("speak_stop", 1, 1, "speak_min");
					PlayDragonBonesAnim("speak_stop", 1, 1, "speak_max");
				}
				if (!m_dragonBones.animation.HasAnimation("speak_min") || !m_dragonBones.animation.HasAnimation("speak_max"))
					return;
				var v = string.IsNullOrEmpty(voice) ? null : ResourcesProvider.LoadData(voice);
				if (v == null)
					return;
				m_speechData = new SpeechData();
				m_speechData.speakMin = PlayDragonBonesAnim("speak_min", 0, 1, "speak_min");
				m_speechData.speakMax = PlayDragonBonesAnim("speak_max", 0, 1, "speak_max");
				if (m_speechData.speakMin == null || m_speechData.speakMax == null)
				{
					m_speechData = null;
					return;
				}
				m_speechData.time = 0;
				var r = new BinaryReader(new MemoryStream(v));
				r.ReadUInt32();
				if (r.ReadUInt32() != 1u)
				{
					SetSpeak(null);
					return;
				}
				m_speechData.fps = r.ReadInt16();
				int count = r.ReadInt16();
				if (count <= 0 || m_speechData.fps <= 0)
				{
					SetSpeak(null);
					return;
				}
				m_speechData.volumes = new float[count];
				for (int i = 0; i < count; i++)
					m_speechData.volumes[i] = Mathf.Min(r.ReadSingle() * weight, 1.0f);
				UpdateSpeak(0);
			}

			void OnAnimFinish()
			{
				if (m_animationFinishDelegate != null)
					m_animationFinishDelegate();
			}

			/// <summary>
			/// Curves are read relative to the pose at start: pos is added to it and scale
			/// multiplies it, while rotation and alpha are absolute. An unknown or empty name calls
			/// OnFinish at once.
			/// </summary>
			void SetAnim(string animName, System.Action OnFinish = null)
			{
				if (string.IsNullOrEmpty(animName))
				{
					m_animation = null;
					if (OnFinish != null)
						OnFinish();
					return;
				}
				if (m_animations == null)
				{
					m_animations = new SharedAnimations();
					m_animations.LimitCount = AnimationsCacheCount;
				}

				Animation anim = m_animations.Load(animName);
				if (anim == null)
				{
					if (OnFinish != null)
						OnFinish();
					return;
				}
				var posC = anim.GetCurve<Vector2>("pos");
				var rotC = anim.GetCurve<float>("rot");
				var scaleC = anim.GetCurve<float>("scale");
				var alphaC = anim.GetCurve<float>("alpha");
				int animTime = 0;
				var currPos = m_root.Pos;
				var currScale = m_root.Scale;

				// The end check runs at the start of the tick after the length is passed. That
				// tick still applies its curves after clearing m_animation.
				m_animation = dt =>
				{
					if (!anim.Looped && animTime > anim.Length)
					{
						m_animation = null;
						if (OnFinish != null)
							OnFinish();
					}
					animTime += dt;
					if (posC != null)
						m_root.Pos = currPos + posC.Get(animTime);
					if (rotC != null)
						m_root.Rot = rotC.Get(animTime);
					if (scaleC != null)
						m_root.Scale = currScale * scaleC.Get(animTime);
					if (alphaC != null)
					{
						ForEach(c =>
						{
							foreach (GameObject go in c.m_root.layers.Values)
							{
								foreach (UnityEngine.Transform child in go.transform)
								{
									UnityEngine.Renderer rnd = child.gameObject.GetComponent<UnityEngine.Renderer>();
									if (rnd == null || rnd.material == null) continue;
									Color color = rnd.material.color;
									color.a = alphaC.Get(animTime);
									rnd.material.color = color;
								}
							}
						});
					}
				};
				// Applies frame 0 at once so the first pose shows before the next Update.
				if (m_animation != null)
					m_animation(0);
			}

			/// <summary>
			/// No part, or a part matching this node's name, animates this node and stops
			/// descending. Otherwise every matching group in the subtree is animated.
			/// </summary>
			public void SetAnim(string anim, string part)
			{
				if (string.IsNullOrEmpty(part) || string.Compare(Name, part) == 0)
				{
					SetAnim(anim, (System.Action)null);
					return;
				}
				if (children != null)
				{
					foreach (var c in children)
						c.SetAnim(anim, part);
				}
			}

			public void SetMaterial(Material material)
			{
				if (material == null)
					return;
				foreach (GameObject go in m_root.layers.Values)
				{
					foreach (UnityEngine.Transform child in go.transform)
					{
						var r = child.gameObject.GetComponent<SpriteRenderer>();
						if (r != null)
							r.material = material;
					}
				}
				if (children != null)
				{
					foreach (var c in children)
						c.SetMaterial(material);
				}
			}

			public void SetPos(Vector2 pos, float scale = 1.0f)
			{
				m_root.Pos = pos;
				m_root.Scale = scale;
			}

			/// <summary>
			/// Before loading, the description's values stand in because m_root has not been set
			/// from them yet.
			/// </summary>
			public Vector2 GetPos()
			{
				if (!m_loaded)
					return m_desc.GetPos();
				return m_root.Pos;
			}

			public float GetScale()
			{
				if (!m_loaded)
					return m_desc.scale;
				return m_root.Scale;
			}

			/// <summary>
			/// Durations under 1 ms apply immediately. Scale moves geometrically: from 1 to 4 at
			/// halfway it is 2^(log2 4 × 0.5) = 2. The start scale is floored at 0.001 so the
			/// logarithm stays finite. This replaces any running curve animation.
			/// </summary>
			public void SetPos(Vector2 pos, float scale, float time, System.Action OnFinish = null)
			{
				if (time < 0.001f)
				{
					SetPos(pos, scale);
					if (OnFinish != null)
						OnFinish();
					return;
				}
				int animCurr = 0;
				int animAll = (int)(time * 1000);
				var posFrom = m_root.Pos;
				var posTo = pos;
				var scaleFrom = Mathf.Max(m_root.Scale, 0.001f);
				var scaleTo = scale;
				m_animation = dt =>
				{
					animCurr += dt;
					var p = Mathf.Min((float)animCurr / animAll, 1.0f);
					m_root.Pos = Vector2.Lerp(posFrom, posTo, p);
					m_root.Scale = scaleFrom * Mathf.Pow(2.0f, Mathf.Log(scaleTo / scaleFrom, 2.0f) * p);
					if (animCurr <= animAll)
						return;
					m_root.Pos = posTo;
					m_animation = null;
					if (OnFinish != null)
						OnFinish();
				};
			}

			/// <summary>
			/// Tests sprite bounds in the child's local space, then reads one texel under the point
			/// through a 1×1 render target. Any alpha above 0 counts as a hit. The UV assumes one
			/// unit per texel, as image sprites are created, and the previous active render target
			/// is restored.
			/// </summary>
			public bool HitTest(string layer, Vector3 worldPos)
			{
				var go = m_root.Get(layer);
				if (go != null)
				{
					foreach (UnityEngine.Transform child in go.transform)
					{
						var r = child.gameObject.GetComponent<SpriteRenderer>();
						if (r == null || r.sprite == null)
							continue;
						Vector2 p = child.gameObject.transform.InverseTransformPoint(worldPos);
						if (!r.sprite.bounds.Contains(p))
							continue;
						if (r.sprite.texture == null)
							continue;
						var tex = r.sprite.texture;
						var tmp = RenderTexture.GetTemporary(1, 1, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Linear);
						var uv = new Vector2(
							(p.x - r.sprite.bounds.min.x) / tex.width,
							(p.y - r.sprite.bounds.min.y) / tex.height);
						Graphics.Blit(tex, tmp, new Vector2(1.0f / tex.width, 1.0f / tex.height), uv);
						var rt = RenderTexture.active;
						RenderTexture.active = tmp;
						var pt = new Texture2D(1, 1);
						pt.ReadPixels(new Rect(0, 0, 1, 1), 0, 0);
						pt.Apply();
						var color = pt.GetPixel(0, 0);
						UnityEngine.Object.Destroy(pt);
						RenderTexture.active = rt;
						RenderTexture.ReleaseTemporary(tmp);
						if (color.a > 0.0f)
							return true;
					}
				}
				if (children != null)
				{
					foreach (var c in children)
					{
						if (c.HitTest(layer, worldPos))
							return true;
					}
				}
				return false;
			}

			/// <summary>
			/// Children are cleared and dropped, so the next Load rebuilds them from the
			/// description.
			/// </summary>
			public void Clear()
			{
				if (children != null)
				{
					foreach (var c in children)
						c.Clear();
					children = null;
				}
				m_root.Clear();
				m_animation = null;
				m_loaded = false;
			}
			#endregion

			/// <summary>
			/// Own animation runs first, then children in order, then speech volume.
			/// </summary>
			public void Update(int dt)
			{
				if (m_animation != null)
					m_animation(dt);
				if (children != null)
				{
					foreach (var c in children)
						c.Update(dt);
				}
				UpdateSpeak(dt);
			}

			/// <summary>
			/// A null part sets only this node. A named part sets every group with that name in the
			/// subtree.
			/// </summary>
			public void Show(bool show, string part)
			{
				if (part == null || string.Compare(Name, part) == 0)
					m_root.Visible = show;
				if (part != null && children != null)
				{
					foreach (var c in children)
						c.Show(show, part);
				}
			}

			/// <summary>
			/// Sets material colour on every renderer in the subtree.
			/// </summary>
			public void SetColor(UnityEngine.Color color)
			{
				foreach (GameObject go in m_root.layers.Values)
				{
					foreach (UnityEngine.Transform child in go.transform)
					{
						var r = child.gameObject.GetComponent<UnityEngine.Renderer>();
						if (r != null)
							r.material.color = color;
					}
				}
				if (children != null)
				{
					foreach (var c in children)
						c.SetColor(color);
				}
			}

			public void SetFlip(bool flip)
			{
				m_root.Flip = flip;
			}

			/// <summary>
			/// Pre-order walk over this group and all descendants.
			/// </summary>
			protected void ForEach(System.Action<Group> action)
			{
				action(this);
				if (children != null)
				{
					foreach (var c in children)
						c.ForEach(action);
				}
			}
		}

		/// <summary>
		/// Named scene instance. Its root group has a blank description and the camera node as
		/// parent. Init adds one child group for the node named by the type. Variables set on it
		/// drive text and variant choices, and changes reload the tree through ApplyLoad.
		/// </summary>
		class Object : Group
		{
			Dictionary<string, string> m_vars = null;
			bool m_needLoad = false;
			Material m_material;
			UnityEngine.Color m_color = UnityEngine.Color.white;
			/// <summary>
			/// Animation requested while a reload was pending. ApplyLoad replays it afterwards.
			/// </summary>
			string m_animation;
			string m_animationPart;

			/// <summary>
			/// This is the instance name stored on the root node, while the base Group.Name used
			/// for variable lookups is the description name.
			/// </summary>
			public string Name { get { return m_root.Name; } }
			public string Type { get; private set; }

			#region Public

			/// <summary>
			/// The blank load sets the root node's state, including naming it after the empty kind.
			/// Init must run afterwards to give it the instance name.
			/// </summary>
			public Object() : base(new CanvasData.Node(), m_camera)
			{
				Load(this, true, null);
			}

			/// <summary>
			/// An unchanged value is a no-op. A change only marks this object and the manager for
			/// reload, so its effect appears at the next ApplyLoad.
			/// </summary>
			public new void SetVar(string name, string value)
			{
				if (string.IsNullOrEmpty(name))
					return;
				if (m_vars == null)
					m_vars = new Dictionary<string, string>();
				string current;
				if (m_vars.TryGetValue(name, out current) && current == value)
					return;
				m_vars[name] = value;
				m_needLoad = true;
				CanvasManager.m_applyLoad = true;
			}

			public new string GetVar(string name)
			{
				string value;
				if (string.IsNullOrEmpty(name) || m_vars == null || !m_vars.TryGetValue(name, out value))
					return null;
				return value;
			}

			/// <summary>
			/// Walks from the object down, composing each child as pos × parent scale + parent pos
			/// and scale × parent scale. A parent at (100, 50), scale 2, with a child at (10, 0),
			/// scale 0.5, gives (120, 50), scale 1. The influence comes from the nearest layer
			/// named along the path. An unknown id returns the object's own position and scale.
			/// </summary>
			public PosScale GetPosScale(string childId)
			{
				PosScale ps = new PosScale();
				ps.Pos = GetPos();
				ps.Scale = GetScale();
				if (string.IsNullOrEmpty(childId))
					return ps;
				// Pending reloads run first so the tree searched matches current variables.
				if (m_needLoad)
					ApplyLoad();
				Action<Group, PosScale, string> walk = null;
				walk = (g, p, layer) =>
				{
					if (!string.IsNullOrEmpty(g.Layer))
						layer = g.Layer;
					if (g.ID == childId)
					{
						ps = p;
						ps.Influence = m_camera.GetInfluence(layer);
						return;
					}
					if (g.children != null)
					{
						foreach (var c in g.children)
						{
							var childPosScale = new PosScale();
							childPosScale.Pos = c.GetPos() * p.Scale + p.Pos;
							childPosScale.Scale = c.GetScale() * p.Scale;
							walk(c, childPosScale, layer);
						}
					}
				};
				walk(this, ps, Layer);
				return ps;
			}

			/// <summary>
			/// The material is kept so ApplyLoad can reapply it to renderers rebuilt by a reload.
			/// </summary>
			public void SetEffect(string effectName)
			{
				switch (effectName)
				{
					case EffectName.GREYSCALE:
						m_material = SingletonMonoBehaviour<CanvasManager>.Instance.GrayScaleMaterial;
						break;
					case EffectName.SEPIA:
						m_material = SingletonMonoBehaviour<CanvasManager>.Instance.SepiaMaterial;
						break;
					default:
						m_material = SingletonMonoBehaviour<CanvasManager>.Instance.SpriteDefaultMaterial;
						break;
				}
				SetMaterial(m_material);
			}

			public new void SetColor(Color color)
			{
				m_color = color;
				base.SetColor(color);
			}

			public new void SetAnim(string anim, string part)
			{
				m_animation = anim;
				m_animationPart = part;
				if (!m_needLoad)
					base.SetAnim(anim, part);
			}

			/// <summary>
			/// Loading first ensures armatures exist before searching them for the animation.
			/// </summary>
			public new void SetAnim(string anim, int count, int layer, System.Action OnFinish = null)
			{
				ApplyLoad();
				base.SetAnim(anim, count, layer, OnFinish);
			}

			public new void SetSpeak(string voice, float weight)
			{
				ApplyLoad();
				base.SetSpeak(voice, weight);
			}

			/// <summary>
			/// Reloads children under the default layer choice, then restores effect material,
			/// non-white colour and any deferred part animation. Depths are recomputed because
			/// groups may have been rebuilt.
			/// </summary>
			public void ApplyLoad()
			{
				if (!m_needLoad)
					return;
				if (children != null)
				{
					foreach (var c in children)
						c.Load(this, true, null);
				}
				if (m_material != null)
					SetMaterial(m_material);
				if (m_color != UnityEngine.Color.white)
					base.SetColor(m_color);
				if (m_animation != null)
				{
					base.SetAnim(m_animation, m_animationPart);
					m_animation = null;
				}

				UpdateZOrder(this, m_objectZSpacing);
				m_needLoad = false;
			}

			/// <summary>
			/// Splits the parent's depth span among its children. With unit 1 and three children,
			/// the step is 0.25, giving -0.25, -0.5 and -0.75. A child with one child then splits
			/// 0.25 into steps of 0.125. Nested groups therefore stay inside their object's unit.
			/// </summary>
			void UpdateZOrder(Group g, float scale)
			{
				if (g.children == null || g.children.Count == 0)
					return;
				var step = scale / (g.children.Count + 1);
				for (int i = 0; i < g.children.Count; i++)
				{
					g.children[i].ZOrder = -(i + 1) * step;
					UpdateZOrder(g.children[i], step);
				}
			}

			/// <summary>
			/// The type is the description's id, which AddObject compares to decide whether an
			/// existing object can be kept.
			/// </summary>
			public void Init(string name, CanvasData.Node desc)
			{
				m_root.Name = name;
				Type = desc.id;
				children = new List<Group>();
				children.Add(new Group(desc, m_root));
				m_needLoad = true;
				CanvasManager.m_applyLoad = true;
			}

			#endregion
		}
		#endregion

		#region Layer

		/// <summary>
		/// Root transform for one canvas layer. It is scaled and offset so canvas pixel
		/// coordinates, origin at bottom left, land in its camera's view. It takes its camera's
		/// Unity layer so that camera renders it.
		/// </summary>
		internal class Layer
		{
			public string Name { get; private set; }
			public UnityEngine.Transform root { get; private set; }
			public Camera camera { get; private set; }

			public float ZOrder
			{
				get { return root.localPosition.z; }
				set
				{
					Vector3 v = root.localPosition;
					v.z = value;
					root.localPosition = v;
				}
			}

			public Layer(string name, string cameraName)
			{
				Name = name;
				GameObject new_object = new GameObject("layer<" + name + ">");

				// Any unrecognised name, including "editor", falls through to the foreground
				// camera.
				switch (cameraName)
				{
					case "background":
						camera = SingletonMonoBehaviour<CameraManager>.Instance.GetCamera(CameraManager.CAMERA_TYPE.BACKGROUND);
						break;
					case "character":
						camera = SingletonMonoBehaviour<CameraManager>.Instance.GetCamera(CameraManager.CAMERA_TYPE.CHARACTER);
						break;
					default:
					case "foreground":
						camera = SingletonMonoBehaviour<CameraManager>.Instance.GetCamera(CameraManager.CAMERA_TYPE.FOREGROUND);
						break;
				}

				CanvasManager.Instance.transform.AddChild(new_object);
				new_object.layer = (camera == null) ? 1 : camera.gameObject.layer;
				root = new_object.transform;

				UpdateTransform();
			}

			/// <summary>
			/// For orthographicSize 5 and a 1920 × 1080 canvas, the ratio is 10 / 1080 ≈ 0.00926.
			/// The root moves to about (-8.89, -5), so the canvas centre sits on the camera axis.
			/// Before a canvas is loaded, height 0 leaves the transform untouched.
			/// </summary>
			public void UpdateTransform()
			{
				if (camera == null || m_height == 0) return;

				float ratio = camera.orthographicSize * 2 / m_height;
				root.localScale = new Vector3(ratio, ratio, 1.0f);
				Vector3 v = root.localPosition;
				v.x = m_width * -0.5f * ratio;
				v.y = m_height * -0.5f * ratio;
				root.localPosition = v;
			}

			/// <summary>
			/// Nulls root so a repeated call does nothing.
			/// </summary>
			public void Destroy()
			{
				if (root != null)
				{
					UnityEngine.GameObject.Destroy(root.gameObject);
					root = null;
				}
			}
		}
		#endregion
	}
}
