// Stand-in for Unity's uGUI graphics: Graphic, MaskableGraphic, VertexHelper, CanvasRenderer, Text, Image, RawImage (Unity is not on this machine).
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    // Added beside every Graphic (its RequireComponent).
    public sealed class CanvasRenderer : Component
    {
    }
}

namespace UnityEngine.UI
{
    // The mesh a Graphic builds; kept as data, nothing is drawn.
    public class VertexHelper
    {
        private readonly List<Vector3> m_Positions = new List<Vector3>();
        private readonly List<Color32> m_Colors = new List<Color32>();
        private readonly List<Vector2> m_Uv0 = new List<Vector2>();
        private readonly List<int> m_Indices = new List<int>();

        public int currentVertCount { get { return m_Positions.Count; } }

        public void Clear()
        {
            m_Positions.Clear();
            m_Colors.Clear();
            m_Uv0.Clear();
            m_Indices.Clear();
        }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
        {
            m_Positions.Add(position);
            m_Colors.Add(color);
            m_Uv0.Add(uv0);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            m_Indices.Add(idx0);
            m_Indices.Add(idx1);
            m_Indices.Add(idx2);
        }
    }

    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private Material m_Material;
        private VertexHelper m_Mesh;

        public virtual Color color
        {
            get { return m_Color; }
            // Unity's setter rebuilds the mesh when the colour changes; this one only stores it,
            // so the quad keeps its old colour until the mesh is next rebuilt.
            set { m_Color = value; }
        }

        public virtual Material material
        {
            get { return m_Material; }
            set { m_Material = value; }
        }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetVerticesDirty();
        }

        // Unity rebuilds the mesh before the next render; here at once.
        public virtual void SetVerticesDirty()
        {
            if (!IsActive())
            {
                return;
            }
            m_Mesh = m_Mesh ?? new VertexHelper();
            m_Mesh.Clear();
            OnPopulateMesh(m_Mesh);
        }

        // A quad over the rectangle, in this graphic's colour.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect r = rectTransform != null ? rectTransform.rect : new Rect(0f, 0f, 0f, 0f);
            Color32 c = color;
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = "";
        [SerializeField] private int m_FontSize = 14;

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? "";
                if (m_Text != value)
                {
                    m_Text = value;
                    SetVerticesDirty();
                }
            }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            // Unity marks vertices and layout dirty on a new size; this setter only stores it.
            set { m_FontSize = value; }
        }

        // No font is rasterised: a character is taken as half the font size wide (a full-width one as the
        // whole size) and a line as 1.15 times the size high, Arial's proportions.
        private float LineWidth(string line)
        {
            float w = 0f;
            foreach (char ch in line)
            {
                w += (ch >= '\u1100' ? 1f : 0.5f) * m_FontSize;
            }
            return w;
        }

        public virtual float preferredWidth
        {
            get
            {
                float w = 0f;
                foreach (string line in m_Text.Split('\n'))
                {
                    w = Math.Max(w, LineWidth(line));
                }
                return w;
            }
        }

        public virtual float preferredHeight
        {
            get
            {
                float width = rectTransform != null ? rectTransform.rect.width : 0f;
                int lines = 0;
                foreach (string line in m_Text.Split('\n'))
                {
                    float w = LineWidth(line);
                    lines += width > 0f && w > width ? (int)Math.Ceiling(w / width) : 1;
                }
                return lines * m_FontSize * 1.15f;
            }
        }
    }

    /// <summary>
    /// Unity's Image meshes its sprite as simple, sliced, tiled or filled; this one keeps the base
    /// quad and ignores the sprite.
    /// </summary>
    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        private Sprite m_OverrideSprite;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public Sprite overrideSprite
        {
            get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; }
            set { m_OverrideSprite = value; }
        }
    }

    /// <summary>
    /// Unity's RawImage maps its texture through a uvRect; here the base quad is kept and the
    /// texture is only stored.
    /// </summary>
    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;

        public Texture texture
        {
            get { return m_Texture; }
            set { m_Texture = value; }
        }
    }
}
