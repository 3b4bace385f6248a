/*
 * A Graphic that clears its mesh, so it draws nothing yet still takes raycasts.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
[AddComponentMenu("UI/InvisibleImage")]
public class InvisibleImage : Graphic
{
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        base.OnPopulateMesh(vh);
        vh.Clear();
    }
}
}
