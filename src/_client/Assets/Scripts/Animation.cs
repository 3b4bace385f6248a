/*
 * Parses an XML animation description into named keyframe curves and samples them by time in
 * milliseconds. LoadXML reads the root loop flag and builds a Curve<Vector2> or Curve<float> for
 * each named curve element, each with its own interpolation delegate. It keeps the largest
 * last-key time as the animation Length. GetCurve finds a curve by name and exact generic type and
 * copies the animation-wide Length onto it before returning it. Get then uses that Length to wrap
 * looped time and interpolate between keyframes.
 */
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

		/// <summary>
		/// Pairs of curve name and boxed Curve&lt;T&gt;. This stays null until LoadXML gets past
		/// the root check, and GetCurve returns null while it is null.
		/// </summary>
		private List<KeyValuePair<string,object>> m_curves;

		public class Curve<T> where T: new()
		{
			public int Length {get; internal set;}
			public bool Looped {get; internal set;}

			internal Func<float,T,T,T> m_interpolate;
			internal List<KeyValuePair<int,T>> m_frames = new List<KeyValuePair<int,T>>();

			public T Get(int time)
			{
				// Time is in milliseconds. A looped time past Length wraps by modulo: with Length
				// 1000, time 2500 becomes 500. A time exactly equal to Length is kept as is.
				if(Looped && time > Length)
					time = Length > 0 ? time % Length : 0;
				// Frames are scanned in stored order, and the first key at or after time closes
				// the segment. Before the first key, the first value is returned. Past the last
				// key, the last value is returned.
				for(int i=0;i<m_frames.Count;i++)
				{
					if(time <= m_frames[i].Key)
					{
						if(i == 0)
							return m_frames[i].Value;
						// This is the fraction through the segment: with keys 200 and 600, a time
						// of 300 gives 100/400 = 0.25.
						float fs = (float)(time - m_frames[i-1].Key)/(m_frames[i].Key -m_frames[i-1].Key);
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
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(text);
			XmlElement root = doc.DocumentElement;
			if(root == null || root.Name != "animation")
				return false;
			// Convert.ToBoolean accepts "true" or "false" in any case. Any other text throws
			// FormatException.
			Looped = root.HasAttribute("loop") && Convert.ToBoolean(root.GetAttribute("loop"));
			m_curves = new List<KeyValuePair<string, object>>();
			foreach(XmlElement t in root.ChildNodes.OfType<XmlElement>())
			{
				if(t.Name == "curve")
				{
					string name = t.GetAttribute("name");
					if(string.IsNullOrEmpty(name))
						continue;
					string type = t.GetAttribute("type");
					if(type == "vec2")
					{
						Curve<Vector2> vecCurve = new Curve<Vector2>();
						vecCurve.m_interpolate = (fs, a, b) => {return Vector2.Lerp(a, b, fs);};
						foreach(XmlElement f in t.ChildNodes.OfType<XmlElement>())
						{
							// Seconds in t become whole milliseconds, truncated, so t=1.5 gives
							// 1500. A missing attribute reads as 0.
							int time = (int)(XmlAttributeFloat(f, "t") * 1000);
							Vector2 v = new Vector2(XmlAttributeFloat(f, "x"), XmlAttributeFloat(f, "y"));
							vecCurve.m_frames.Add(new KeyValuePair<int, Vector2>(time, v));
						}
						vecCurve.Looped = Looped;
						// A curve's Length is its last stored key. The animation Length is the
						// maximum over all curves.
						if(vecCurve.m_frames.Count > 0)
							vecCurve.Length = vecCurve.m_frames[vecCurve.m_frames.Count -1].Key;
						if(vecCurve.Length > Length)
							Length = vecCurve.Length;
						m_curves.Add(new KeyValuePair<string, object>(name, vecCurve));
					}
					else if(type == "float")
					{
						Curve<float> floatCurve = new Curve<float>();
						floatCurve.m_interpolate = (fs, a, b) => {return a + (b - a) * fs;};
						foreach(XmlElement f in t.ChildNodes.OfType<XmlElement>())
						{
							int time = (int)(XmlAttributeFloat(f, "t") * 1000);
							float v = XmlAttributeFloat(f, "v");
							floatCurve.m_frames.Add(new KeyValuePair<int, float>(time, v));
						}
						floatCurve.Looped = Looped;
						if(floatCurve.m_frames.Count > 0)
							floatCurve.Length = floatCurve.m_frames[floatCurve.m_frames.Count -1].Key;
						if(floatCurve.Length > Length)
							Length = floatCurve.Length;
						m_curves.Add(new KeyValuePair<string, object>(name, floatCurve));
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
			// Invariant culture makes "0.5" parse the same under every locale. An empty or missing
			// attribute yields 0.
			return !string.IsNullOrEmpty(s) ? float.Parse(s, CultureInfo.InvariantCulture) : 0;
		}

		public Curve<T> GetCurve<T>(string name) where T: new()
		{
			if(m_curves == null)
				return null;
			foreach(KeyValuePair<string, object> c in m_curves)
			{
				// The type match is exact, so asking for a Curve<double> by the name of a float
				// curve returns null.
				if(c.Key == name && c.Value.GetType() == typeof(Curve<T>))
				{
					Curve<T> curve = (Curve<T>)c.Value;
					curve.Length = Length;
					return curve;
				}
			}
			return null;
		}

	}
}
