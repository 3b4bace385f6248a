/*
 * Loads a canvas layout from XML into layers, document attributes and a tree of typed nodes, and
 * writes that data back out as XML or JSON. Load reads each file through ResourcesProvider and
 * recursively loads every include before the including file. It takes attributes only from the
 * top-level file but gathers layers and nodes from every file. ParseNode turns each element into
 * an attribute dictionary, mapping the XML name to id and uiname to name. CreateNode then picks a
 * Node subclass by kind and fills its public fields by reflection. ToXml reverses that mapping,
 * and the nodes can list their asset paths and variant names.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Reflection;
using LitJson;
using UnityEngine;

namespace QuavoTo
{
public class CanvasData
{
	public class Layer
	{
		public string name;
		public string camera;
		public float influence = 1;
	}

	// javascriptのオブジェクトみたいなクラス、xmlの属性を使ってる
	public class GenericAttributes
	{
		/// <summary>
		/// Raw attribute strings. The field is internal so CanvasData can clear, fill and write
		/// this dictionary directly.
		/// </summary>
		internal Dictionary<string,string> m_attributes = new Dictionary<string,string>();

		public bool Has(string a)
		{
			return m_attributes.ContainsKey(a);
		}
		public string Get(string a)
		{
			string s;

			// A null key returns null here instead of being passed to TryGetValue.
			if(a==null || !m_attributes.TryGetValue(a,out s))
				return null;
			return s;
		}
		public int GetInt(string a, int def=0)
		{
			string s;
			int i;

			// A missing key, a null value or text that is not an integer gives def; for example
			// "12" gives 12 and "1.5" gives def.
			if(!m_attributes.TryGetValue(a,out s) || s==null || !int.TryParse(s,out i))
				return def;
			return i;
		}
		public float GetFloat(string a, float def=0)
		{
			string s;
			float f;

			// Parsed with the invariant culture, so "0.5" means one half whatever the device
			// locale.
			if(!m_attributes.TryGetValue(a,out s) || s==null || !float.TryParse(s,NumberStyles.Float,CultureInfo.InvariantCulture,out f))
				return def;
			return f;
		}
	}

	// モディフィケーションは、ノードフィードバックになる値をためておく（「ここ変えて下さい」情報）
	public class Modifications
	{
		/// <summary>
		/// Each value is either true, set by Changed, or a running float total, set by
		/// ChangedFloat.
		/// </summary>
		Dictionary<string,object> data = new Dictionary<string,object>();

		public IEnumerable<KeyValuePair<string,object>> Changes()
		{
			foreach (var i in data){
				yield return i;
			}
		}
		public void Changed(string name)
		{
			data[name] = true;
		}
		public void ChangedFloat(string name, float delta)
		{
			// Deltas smaller than 0.00001 in magnitude are ignored, so a zero change never creates
			// an entry. Two calls of 0.5 and -0.2 on one name leave 0.3.
			if(Mathf.Abs(delta)<0.00001f){
				return;
			}
			object o;

			if(data.TryGetValue(name,out o))
				data[name] = (float)o + delta;
			else
				data[name] = delta;
		}
		public void Clear()
		{
			data.Clear();
		}
	}

	public class Node
	{
		/// <summary>
		/// Lower-cased runtime class name: a DragonBones node gives "dragonbones" and a plain Node
		/// gives "node", which are the keys CreateNode switches on.
		/// </summary>
		public string kind => this.GetType().Name.ToLower(); // familyのタイプ情報
		public string id; // デザインで利用される識別子
		public string name; // エディタで編集される識別子
		/// <summary>
		/// The XML element name the node came from. It differs from kind when the element used an
		/// as attribute.
		/// </summary>
		public string type;
		public bool visible = true;
		public string layer;
		public float x = 0;
		public float y = 0;
		public float scale = 1;
		public List<Node> children;

		public Vector2 GetPos()
		{
			return new Vector2(x,y);
		}
		public void SetPos(Vector2 p)
		{
			x = p.x;
			y = p.y;
		}

		/// <summary>
		/// The base version yields only the children's assets, depth first; subclasses yield their
		/// own paths before these.
		/// </summary>
		public virtual IEnumerable<string> GetAssetsList()
		{
			if(children!=null){
				foreach (var child in children){
					foreach (var path in child.GetAssetsList()){
						yield return path;
					}
				}
			}
		}
		public void ForEach(Action<Node> action)
		{
			action(this);
			if(children!=null){
				foreach (var child in children){
					child.ForEach(action);
				}
			}
		}
		/// <summary>
		/// Each node receives the position and scale accumulated from its ancestors, and its own
		/// offset is multiplied by the incoming scale. For a root at (10,0) with scale 2, the child
		/// gets (10,0) and scale 2. A child at (5,0) then passes (20,0) on to its own children.
		/// </summary>
		public void ForEach(Action<Node,Vector2,float> action, Vector2 pos=new Vector2(), float scale=1)
		{
			action(this, pos, scale);
			pos += GetPos() * scale;
			scale *= this.scale;
			if(children!=null){
				foreach (var child in children){
					child.ForEach(action, pos, scale);
				}
			}
		}
		public List<KeyValuePair<string,List<string>>> GetVars()
		{
			var result = new List<KeyValuePair<string,List<string>>>();

			// For every named Variants node in the subtree (exact type only), this collects the
			// distinct names of its direct children. Variants nodes that share a name are merged
			// into one entry, kept in first-seen order.
			ForEach(n => {
				if(n.GetType()!=typeof(CanvasData.Variants) || string.IsNullOrEmpty(n.name))
					return;
				// 被り
				var v = result.Find(e=>e.Key==n.name).Value;
				if(v==null){
					v = new List<string>();
					result.Add(new KeyValuePair<string,List<string>>(n.name, v));
				}
				if(n.children!=null){
					foreach (var child in n.children){
						if(!string.IsNullOrEmpty(child.name) && !v.Contains(child.name)){
							v.Add(child.name);
						}
					}
				}
			});
			return result;
		}

		/// <summary>
		/// Looks for a public field with exactly this case-sensitive name and converts the string
		/// with the invariant culture. A failed conversion is logged and returns false, and an
		/// unknown name also returns false.
		/// </summary>
		public bool SetAttribute(string name, string value)
		{

			if(string.IsNullOrEmpty(name))
				return false;
			if(string.Compare(name, "children")==0)
				return false;
			if(string.Compare(name, "kind")==0)
				return false;
			var fields = this.GetType().GetFields();
			foreach (var field in fields){
				if(string.Compare(name, field.Name)==0){
					try{
						var converted = Convert.ChangeType(value, field.FieldType, CultureInfo.InvariantCulture);
						field.SetValue(this, converted);
					}catch(Exception ex){
						Debug.Log(ex);
						return false;
					}
					return true;
				}
			}
			return false;
		}

		public void CopyBaseFrom(Node other)
		{
			if(other==null)
				return;
			// Only Node's own public fields are copied, so the subclass fields of this object keep
			// their values. A null other leaves everything unchanged.
			var fields = typeof(Node).GetFields();

			foreach (var field in fields){
				field.SetValue(this, Convert.ChangeType(field.GetValue(other), field.FieldType));
			}
		}
	}
	public class Image : Node
	{
		public string path; // パス
		public float w;
		public float h;
		public float px = 0.5f; // ピボット
		public float py = 0.5f; // ピボット
		public float r = 1;
		public float g = 1;
		public float b = 1;
		public float a = 1;

		public Color GetColor()
		{
			return new Color(r,g,b,a);
		}
		public Vector2 GetPivot()
		{
			return new Vector2(px,py);
		}
		public Vector2 GetSize()
		{
			return new Vector2(w,h);
		}
		public void SetSize(Vector2 s)
		{
			w = s.x;
			h = s.y;
		}

		public override IEnumerable<string> GetAssetsList()
		{
			// The node's own path is yielded first, even when it is null, followed by the paths
			// from its children.
			yield return path;
			foreach (var path in base.GetAssetsList()){
				yield return path;
			}
		}
	}
	public class Animation : Node
	{
		public string path;

		public override IEnumerable<string> GetAssetsList()
		{
			yield return path;
			foreach (var path in base.GetAssetsList()){
				yield return path;
			}
		}
	}
	public class Scroll : Node
	{
		public float speedx;
		public float speedy;
		public float perspx;
		public float perspy;
		public float scalex = 1;
		public float scaley = 1;
	}
	public class Variants : Node
	{
		public string @default;
	}
	public class Sequence : Node
	{
		public bool loop;
		public string times;
	}
	public class Breath : Node
	{
		public string heightmap;
		public float weightRX;
		public float weightRY;
		public float weightGX;
		public float weightGY;
		public float weightBX;
		public float weightBY;
		public float weightAX;
		public float weightAY;
		public float speedR = 1;
		public float speedG = 1;
		public float speedB = 1;
		public float speedA = 1;

		public override IEnumerable<string> GetAssetsList()
		{
			yield return heightmap;
			foreach (var path in base.GetAssetsList()){
				yield return path;
			}
		}
	}
	public class DragonBones : Node
	{
		public string path;
		public string armature;
		public string animation;
		public string slotTags;

		public override IEnumerable<string> GetAssetsList()
		{
			yield return path;

			// A path such as chars/hero_ske.json gives the atlas chars/hero_tex.json, and the
			// atlas JSON's imagePath is then resolved inside the atlas directory. The index>0
			// check also skips a path that begins with the suffix.
			int index = path==null ? -1 : path.LastIndexOf("_ske.json");
			if(index>0){
				string atlasPath = path.Substring(0,index) + "_tex.json";
				yield return atlasPath;

				// The atlas file is read while the sequence is enumerated, so each iteration of
				// the list loads it again.
				string json = ResourcesProvider.LoadText(atlasPath);
				if(json!=null){
					JsonData atlas = JsonHelper.FromJson(json);
					if(atlas!=null){
						JsonData imagePath = atlas["imagePath"];
						if(imagePath!=null){
							yield return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(atlasPath), imagePath.ToString());
						}
					}
				}
			}
		}
	}
	public class DragonBonesTags : Node
	{
		public string target;
		public string tags;
	}
	public class CameraAlpha : Node
	{
		public float scaleFrom;
		public float scaleAlphaFrom;
		public float scaleTo;
		public float scaleAlphaTo;
	}
	public class Text : Node
	{
		public string text;
		public int size = 24;
		public float r = 1;
		public float g = 1;
		public float b = 1;
		public float a = 1;

		public Color GetColor()
		{
			return new Color(r,g,b,a);
		}
	}
	public class Anchor : Node
	{
	}
	public class Include : Node
	{
	}

	// ドキュメントに格納されるグローバルアトリビュートは特別扱い
	public int Width
	{
		get {
			// Comes from the top-level canvas element's w attribute and is 0 when that attribute
			// is missing or not an integer.
			return m_attributes.GetInt("w");
		}
	}
	public int Height
	{
		get {
			return m_attributes.GetInt("h");
		}
	}
	public bool HasAttribute(string a)
	{
		return m_attributes.Has(a);
	}
	public string Attribute(string a)
	{
		return m_attributes.Get(a);
	}
	public int AttributeInt(string a)
	{
		return m_attributes.GetInt(a);
	}
	public void SetAttribute(string a, string value)
	{
		// Adds or replaces an entry in the same dictionary that ToXml and ToJson write out.
		m_attributes.m_attributes[a] = value;
	}

	// レイヤー情報もXMLのドキュメントから読み込まれる
	public List<Layer> Layers = new List<Layer>();
	public List<string> Includes = new List<string>();

	// javascriptのオブジェクトみたいなクラス、xmlの属性を使ってる
	private GenericAttributes m_attributes = new GenericAttributes();
	/// <summary>
	/// Holds only top-level nodes; nested nodes are reached through each node's children.
	/// </summary>
	private List<Node> m_nodes = new List<Node>();

	public List<Node> Nodes {
		get {
			return m_nodes;
		}
	}

	public Node GetNode(string id)
	{
		// Searches top-level nodes only and returns the first one whose id matches.
		foreach (var n in m_nodes){
			if(n.id==id)
				return n;
		}
		return null;
	}
	public IEnumerable<Node> GetNodes(string type)
	{
		foreach (var n in m_nodes){
			// A null type returns every top-level node.
			if(type==null || n.type==type)
				yield return n;
		}
	}

	public bool Load(string fileName)
	{
		// Earlier contents are cleared so that reloading does not append to them.
		m_attributes.m_attributes.Clear();
		m_nodes.Clear();
		Layers.Clear();
		Includes.Clear();
		var dataChain = new List<XmlElement>();
		Func<string,bool> load = null;
		// The lambda is declared before it is assigned so it can call itself for nested includes.
		// A file is added to the chain only after all of its includes, and any failing include
		// fails the whole load.
		load = (name) => {
			string text = ResourcesProvider.LoadText(name);
			if(text==null)
				return false;
			var x = new XmlDocument();
			// With no resolver, external DTDs and entities are not fetched while parsing.
			x.XmlResolver = null;
			try{
				x.LoadXml(text);
			}catch(XmlException){
				return false;
			}
			var el = x.DocumentElement;
			if(el==null || el.Name != "canvas")
				return false;
			var includes = el.SelectNodes("include");
			foreach(XmlElement included in includes){
				// Include paths are relative to the including file's directory; for example,
				// path="parts.xml" inside ui/main.xml loads ui/parts.xml.
				string path = System.IO.Path.GetDirectoryName(name) + "/" + included.GetAttribute("path");
				if(!load(path))
					return false;
				Includes.Add(path);
			}
			dataChain.Add(el);
			return true;
		};
		if(!load(fileName) || dataChain.Count<1)
			return false;
		// Reversing puts the top-level file first. If main includes a and then b, the chain a, b,
		// main becomes main, b, a. Attributes then come only from main, and main's nodes come
		// before those of b and a.
		dataChain.Reverse();
		foreach (XmlAttribute attr in dataChain[0].Attributes){
			m_attributes.m_attributes.Add(attr.Name, attr.Value);
		}
		foreach (var data in dataChain){
			foreach (XmlNode n in data.ChildNodes){
				// Text and comment nodes have no attribute collection and are skipped.
				if(n.Attributes==null)
					continue;
				if(n.Name=="layer"){
					string name = ReadXmlAttribute(n,"name");
					if(!string.IsNullOrEmpty(name)){
						var layer = new Layer(){
							name = name,
							camera = ReadXmlAttribute(n,"camera"),
						};
						// A missing or unparsable influence is reset to 1, because a failed
						// TryParse leaves 0 in the out field.
						if(!float.TryParse(ReadXmlAttribute(n,"influence"), NumberStyles.Float, CultureInfo.InvariantCulture, out layer.influence)){
							layer.influence = 1;
						}
						Layers.Add(layer);
					}
				}else if(n.Name!="include"){
					try{
						// A FormatException from converting a field value makes the whole load
						// fail.
						m_nodes.Add(ParseNode(n));
					}catch(FormatException){
						return false;
					}
				}
			}
		}
		return true;
	}
	private static string ReadXmlAttribute(XmlNode x, string name)
	{
		if(x.Attributes==null)
			return null;
		XmlAttribute a = x.Attributes[name];
		return (a!=null) ? a.Value: null;
	}
	private static Node ParseNode(XmlNode x)
	{
		// The as attribute overrides the element name as the class selector: <hero as="image">
		// becomes an Image whose type stays "hero".
		string kind = ReadXmlAttribute(x,"as");

		if(string.IsNullOrEmpty(kind)){
			kind = x.Name;
		}
		// Text and comment children return null here and the caller drops them. An element that
		// holds only text still gets an empty children list.
		if(x.Attributes==null)
			return null;
		var attr = new Dictionary<string,string>();
		foreach(XmlAttribute a in x.Attributes){
			attr.Add(a.Name, a.Value);
		}
		attr.Remove("as");
		attr["type"] = x.Name;
		// 名前はデザインで利用されるもので、idパラメータに格納し、UIで使われるname属性は専用の属性で
		// デザインで使われる名前がない時は、便宜的にUIの名前を設定をしておく
		string id;
		// Elements without a name get generated ids _ID#0, _ID#1 and so on. The counter is static
		// and shared by every load, so it is not reset between documents.
		if(!attr.TryGetValue("name", out id)){
			id = "_ID#" + (m_invalidIDCount++);
		}
		attr["id"] = id;
		string name;

		// The uiname attribute becomes the node's name; without it the name equals the id.
		if(attr.TryGetValue("uiname", out name)){
			attr.Remove("uiname");
		}else{
			name = id;
		}
		attr["name"] = name;
		var result = CreateNode(kind, attr);
		if(x.ChildNodes.Count>0){
			result.children = new List<Node>();
		}
		foreach (XmlNode a in x.ChildNodes){
			var n = ParseNode(a);
			if(n!=null){
				result.children.Add(n);
			}
		}
		return result;
	}
	static int m_invalidIDCount = 0;

	/// <summary>
	/// Empty values are skipped so that field defaults such as scale 1 survive. A non-numeric value
	/// for a numeric field throws FormatException, which Load turns into a failed load.
	/// </summary>
	private static Node ParseNodeAttributes<T>(Dictionary<string,string> attr) where T : CanvasData.Node, new()
	{
		var result = new T();
		var fields = result.GetType().GetFields();
		foreach (var field in fields){
			string v;
			if(attr.TryGetValue(field.Name, out v) && !string.IsNullOrEmpty(v)){
				field.SetValue(result, Convert.ChangeType(v,field.FieldType,CultureInfo.InvariantCulture));
			}
		}
		return result;
	}
	public string ToJson()
	{
		var json = "{ ";

		json += "\"attributes\": " + JsonHelper.ToJson(m_attributes.m_attributes);

		json += ", \"layers\": " + JsonHelper.ToJson(Layers);
		json += ", \"nodes\": " + JsonHelper.ToJson(m_nodes);
		json += "}";
		return json;
	}
	private static void XmlWriteNode(Node n, XmlWriter w, string layer)
	{
		w.WriteStartElement(n.type);
		// The as attribute is written only when the class differs from the element name and is not
		// plain node. For example, type hero with kind image writes as="image".
		if(string.Compare(n.type,n.kind)!=0 && string.Compare(n.kind,"node")!=0){
			w.WriteAttributeString("as", n.kind);
		}

		var fields = n.GetType().GetFields();

		foreach (var field in fields){
			// Structural fields are skipped here; children are written as nested elements further
			// down.
			if(field.Name=="type" || field.Name=="kind" || field.Name=="children" || field.Name=="editorID" || field.Name=="attributes")
				continue;
			var value = field.GetValue(n);

			if(value!=null){
				// The default visible=true and zero x and y are left out, but other defaults such
				// as scale 1 are still written.
				if(field.Name=="visible" && (bool)value==true){
					continue;
				}else if((field.Name=="x" || field.Name=="y") && (float)value==0){
					continue;
				}else{
					string valueString = Convert.ToString(value, CultureInfo.InvariantCulture);
					if(!string.IsNullOrEmpty(valueString)){
						// The layer attribute is written only when it differs from the layer
						// passed down from the nearest ancestor that set one.
						if(field.Name=="layer" && string.Compare(layer,valueString)==0){
							continue;
						}else if(field.Name=="modifications"){
							continue;
						}else if(field.Name=="name"){
							// This mapping is the reverse of ParseNode: name goes out as uiname,
							// and id goes out as name.
							w.WriteAttributeString("uiname", valueString);
							continue;
						}else if(field.Name=="id"){
							w.WriteAttributeString("name", valueString);
							continue;
						}
						w.WriteAttributeString(field.Name, valueString);
					}
				}
			}
		}
		if(n.layer!=null)
			layer = n.layer;
		if(n.children!=null){
			foreach (var ch in n.children){
				XmlWriteNode(ch,w,layer);
			}
		}
		w.WriteEndElement();
	}
	public string ToXml()
	{
		using (System.IO.StringWriter sw = new System.IO.StringWriter()) {
			var settings = new XmlWriterSettings();
			settings.Indent = true;
			using (XmlWriter writer = XmlWriter.Create(sw, settings)) {
				writer.WriteStartDocument();
				writer.WriteStartElement("canvas");
				// Included files are not referenced in the output, so nodes loaded from them are
				// written inline into this one document.
				foreach (var attr in m_attributes.m_attributes){
					writer.WriteAttributeString(attr.Key, attr.Value);
				}
				foreach (var layer in Layers){
					writer.WriteStartElement("layer");
					var fields = layer.GetType().GetFields();
					foreach (var field in fields){
						var value = field.GetValue(layer);
						if(value!=null)
							writer.WriteAttributeString(field.Name, Convert.ToString(value, CultureInfo.InvariantCulture) );
					}
					writer.WriteEndElement();
				}
				foreach (var n in m_nodes){
					XmlWriteNode(n, writer, null);
				}
				writer.WriteEndDocument();
				// The writer is closed before sw is read so that buffered output reaches the
				// string.
				writer.Close();
			}
			return sw.ToString();
		}
	}
	public static Node CreateNode(string kind, Dictionary<string,string> attributes=null)
	{
		if(string.IsNullOrEmpty(kind))
			kind = "node";
		if(attributes==null)
			attributes = new Dictionary<string,string>();
		{
			string type;
			// When type is absent, it is set to kind in the caller's dictionary.
			if(!attributes.TryGetValue("type", out type) || string.IsNullOrEmpty(type)){
				attributes.Add("type", kind);
			}
		}
		// An unknown kind produces a base Node, which keeps only the common fields.
		switch(kind){
		case "image":
			return ParseNodeAttributes<Image>(attributes);
		case "text":
			return ParseNodeAttributes<Text>(attributes);
		case "dragonbones":
			return ParseNodeAttributes<DragonBones>(attributes);
		case "dragonbonestags":
			return ParseNodeAttributes<DragonBonesTags>(attributes);
		case "animation":
			return ParseNodeAttributes<Animation>(attributes);
		case "breath":
			return ParseNodeAttributes<Breath>(attributes);
		case "scroll":
			return ParseNodeAttributes<Scroll>(attributes);
		case "sequence":
			return ParseNodeAttributes<Sequence>(attributes);
		case "anchor":
			return ParseNodeAttributes<Anchor>(attributes);
		case "cameraalpha":
			return ParseNodeAttributes<CameraAlpha>(attributes);
		case "variants":
			return ParseNodeAttributes<Variants>(attributes);
		case "parts":
			// parts elements are built as Variants, so their kind reads "variants" while their
			// type stays "parts".
			attributes["kind"] = "variants";
			return ParseNodeAttributes<Variants>(attributes);
		default:
			return ParseNodeAttributes<Node>(attributes);
		}
	}
}
}
