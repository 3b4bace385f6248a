/*
 * Fades the top and bottom edges of a vertical scroll view by giving the graphics under the
 * content a shared shader material and feeding it the viewport's screen-space limits.
 * Create(ScrollRect) swaps the viewport's Mask for a RectMask2D, attaches this component to the
 * content and subscribes it to scrolling once. The other Create attaches or reuses the component
 * and calls init. Scrolling resizes the top fade, and resizing or setting the edge sizes pushes
 * new values to the material.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    public class VerticalSoftMaskScrollRect : MonoBehaviour
    {
        #region ScrollRect connection
        private ScrollRect subscribedScrollRect;
        protected void onScrollChange(Vector2 scroll)
        {
            // The top fade follows how far the content has scrolled, clamped between 0 and
            // defaultTopEdgeSize. Example with a default of 20: y 5 gives 5, y -10 gives 0, and y
            // 50 gives 20.
            _topPixels = Mathf.Min(defaultTopEdgeSize, Mathf.Max(0, subscribedScrollRect.content.anchoredPosition.y));
            setShaderValues();
        }
        #endregion

        #region Public API

        public static VerticalSoftMaskScrollRect Create(ScrollRect scrollRect, float edgeSize = 20)
        {
            if (scrollRect.viewport.GetComponent<Mask>() != null)
            {
                //remove the Mask (RectMask2D will be much faster)
                GameObject.Destroy(scrollRect.viewport.GetComponent<Mask>());
                //remove the image
                Image image = scrollRect.viewport.GetComponent<Image>();
                image.color = Color.clear;
                image.sprite = null;
            }

            //add the RectMask2D
            if (scrollRect.viewport.GetComponent<RectMask2D>() == null)
                scrollRect.viewport.gameObject.AddComponent<RectMask2D>();

            //init the SoftMask
            VerticalSoftMaskScrollRect SoftMask = VerticalSoftMaskScrollRect.Create(scrollRect.content.gameObject, scrollRect.viewport, edgeSize);

            //special case init to connect to the given ScrollRect
            if (SoftMask.subscribedScrollRect == null)
            {
                SoftMask.subscribedScrollRect = scrollRect;
                scrollRect.onValueChanged.AddListener(SoftMask.onScrollChange);
            }

            //need to set shader values manualy the first time
            SoftMask.onScrollChange(Vector2.zero);
            return (SoftMask);
        }
        public static VerticalSoftMaskScrollRect Create(GameObject contentParent, RectTransform viewportRT, float edgeSize = 20)
        {
            VerticalSoftMaskScrollRect SoftMask = contentParent.gameObject.GetComponent<VerticalSoftMaskScrollRect>();

            if (SoftMask == null)
                SoftMask = contentParent.gameObject.AddComponent<VerticalSoftMaskScrollRect>();

            SoftMask.init(viewportRT, edgeSize);
            return (SoftMask);
        }

        public float TopEdgePixels
        {
            get { return (_topPixels); }
            // Also changes the default, so later scrolling clamps the top fade to the new size.
            set { _topPixels = defaultTopEdgeSize = value; setShaderValues(); }
        }
        public float BottomEdgePixels
        {
            get { return (_bottomPixels); }
            set { _bottomPixels = value; setShaderValues(); }
        }
        #endregion

        #region Private data

        private float defaultTopEdgeSize;
        private float _topPixels = 20;
        private float _bottomPixels = 20;

        private Material mat;
        private RectTransform ClipRT;
        #endregion

        #region Computation Utils
        private static Rect RectTransformToScreenSpace(RectTransform transform)
        {
            if (!transform) return new Rect();

            Rect rect = transform.rect;

            Vector2 size = Vector2.Scale(rect.size, transform.lossyScale);
            // Screen y is flipped to count down from the top, then the pivot offset moves the
            // origin to the top-left corner. Example: a screen height of 1000, a position of
            // (500,600), a pivot of (0.5,0.5) and a scaled size of 400x800 give x 300 and y 0.
            Rect answer = new Rect(transform.position.x, Screen.height - transform.position.y, size.x, size.y);
            answer.x -= transform.pivot.x * size.x;
            answer.y -= (1.0f - transform.pivot.y) * size.y;
            return answer;
        }
        private void init(RectTransform clipRT, float edgeSize)
        {
            this.ClipRT = clipRT;
            if (!this.mat)
                this.mat = new Material(Shader.Find("UI/VerticalSoftMaskScrollRectShader"));
            this._topPixels = _bottomPixels = defaultTopEdgeSize = edgeSize;

            // Only graphics that exist under the content at this moment receive the material.
            setMaterialOnChildren(gameObject.transform);
            setShaderValues();
        }
        private void setMaterialOnChildren(Transform T)
        {
            Graphic img = T.GetComponent<Graphic>();
            if (img != null)
                img.material = mat;

            Text text = T.GetComponent<Text>();
            if (text != null)
                text.material = mat;

            foreach (Transform t in T)
                setMaterialOnChildren(t);
        }
        public void setShaderValues()
        {
            Rect scr = RectTransformToScreenSpace(ClipRT);

            float yTop = _topPixels / Screen.height;
            float yBottom = _bottomPixels / Screen.height;

            // Limits are fractions of screen height measured from the top. Example: a screen
            // height of 1000, a clip rect from y 0 to y 800 and both edges at 20 give yTop 0.02,
            // _yMin 0.02 and _yMax 0.78.
            float yMax = scr.yMin / Screen.height + yTop;
            float yMin = scr.yMax / Screen.height - yBottom;

            mat.SetFloat("_yMax", yMin);
            mat.SetFloat("_yMin", yMax);

            mat.SetFloat("_yRangeTop", yTop);
            mat.SetFloat("_yRangeBottom", yBottom);
        }
        private void OnRectTransformDimensionsChange()
        {
            setShaderValues();
        }
        private void OnDestroy()
        {
            Destroy(mat);
        }
        #endregion
    }
}
