using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System;
using UnityEngine;

namespace QuavoTo
{
	public class Animation
	{
		public int Length {get; private set;}
		public bool Looped {get; private set;}

		private List<KeyValuePair<string,object>> m_curves;

		public class Curve<T> where T: new()
		{
			public int Length {get; internal set;}
			public bool Looped {get; internal set;}

			internal Func<float,T,T,T> m_interpolate;
			internal List<KeyValuePair<int,T>> m_frames = new List<KeyValuePair<int,T>>();

			public T Get(int time)
			{
				if(Looped && time > Length)
					time = Length > 0 ? time % Length : 0;
				for(int i=0;i<m_frames.Count;i++)
				{
					if(time <= m_frames[i].Key)
					{
						if(i == 0)
							return m_frames[i].Value;
						float fs = (float)(time - m_frames[i-1].Key)/(float)(m_frames[i].Key -m_frames[i-1].Key);
						return m_interpolate(fs, m_frames[i-1].Value, m_frames[i].Value);
					}
				}
				return m_frames[m_frames.Count-1].Value;
			}
		}

		public bool LoadXML(string text)
		{
			Length = 0;
			Looped = false;
			XmlDocument x = new XmlDocument();
			x.XmlResolver = null;
			x.LoadXml(text);
			XmlElement e = x.DocumentElement;
			if(e == null || e.Name != "animation")
				return false;
			Looped = e.HasAttribute("loop") && Convert.ToBoolean(e.GetAttribute("loop"));
			m_curves = new List<KeyValuePair<string, object>>();
			foreach(XmlElement t in e.ChildNodes.OfType<XmlElement>())
			{
				if(t.Name == "curve")
				{
					string name = t.GetAttribute("name");
					if(string.IsNullOrEmpty(name))
						continue;
					string type = t.GetAttribute("type");
					if(type == "vec2")
					{
						Curve<Vector2> c2 = new Curve<Vector2>();
						c2.m_interpolate = (fs, a, b) => {return Vector2.Lerp(a, b, fs);};
						foreach(XmlElement f in t.ChildNodes.OfType<XmlElement>())
						{
							int time = (int)(XmlAttributeFloat(f, "t") * 1000);
							Vector2 v = new Vector2(XmlAttributeFloat(f, "x"), XmlAttributeFloat(f, "y"));
							c2.m_frames.Add(new KeyValuePair<int, Vector2>(time, v));
						}
						c2.Looped = Looped;
						if(c2.m_frames.Count > 0)
							c2.Length = c2.m_frames[c2.m_frames.Count -1].Key;
						if(c2.Length > Length)
							Length = c2.Length;
						m_curves.Add(new KeyValuePair<string, object>(name, c2));
					}
					else if(type == "float")
					{
						Curve<float> cf = new Curve<float>();
						cf.m_interpolate = (fs, a, b) => {return a + (b - a) * fs;};
						foreach(XmlElement f in t.ChildNodes.OfType<XmlElement>())
						{
							int time = (int)(XmlAttributeFloat(f, "t") * 1000);
							float v = XmlAttributeFloat(f, "v");
							cf.m_frames.Add(new KeyValuePair<int, float>(time, v));
						}
						cf.Looped = Looped;
						if(cf.m_frames.Count > 0)
							cf.Length = cf.m_frames[cf.m_frames.Count -1].Key;
						if(cf.Length > Length)
							Length = cf.Length;
						m_curves.Add(new KeyValuePair<string, object>(name, cf));
					}
				}
			}
			return true;
		}

		private int XmlAttributeInt(XmlElement e, string a)
		{
			string s = e.GetAttribute(a);
			return !string.IsNullOrEmpty(s) ? int.Parse(s) : 0;
		}
		private float XmlAttributeFloat(XmlElement e, string a)
		{
			string s = e.GetAttribute(a);
			return !string.IsNullOrEmpty(s) ? float.Parse(s, CultureInfo.InvariantCulture) : 0;
		}

		public Curve<T> GetCurve<T>(string name) where T: new()
		{
			if(m_curves == null)
				return null;
			foreach(KeyValuePair<string, object> c in m_curves)
			{
				if(c.Key == name && c.Value.GetType() == typeof(Curve<T>))
				{
					Curve<T> cx = (Curve<T>)c.Value;
					cx.Length = Length;
					return cx;
				}
			}
			return null;
		}

	}
}
