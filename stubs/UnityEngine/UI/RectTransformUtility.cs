// Stand-in for Unity's RectTransformUtility (screen points to a rectangle's local space) (Unity is not on this machine).
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        // The screen point on the rectangle's plane, in its local space: straight through for an overlay canvas
        // (no camera), else through the camera at the rectangle's depth.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 world = cam == null
                ? new Vector3(screenPoint.x, screenPoint.y, rect.position.z)
                : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z - cam.transform.position.z));
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }
    }
}
