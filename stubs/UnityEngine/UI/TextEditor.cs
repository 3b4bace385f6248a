// Stand-in for Unity's IMGUI TextEditor and the system clipboard (GUIUtility.systemCopyBuffer) (Unity is not on this machine).
namespace UnityEngine
{
    public static class GUIUtility
    {
        // The device clipboard, kept in memory.
        public static string systemCopyBuffer { get; set; } = "";
    }

    public class TextEditor
    {
        private int m_SelectStart;
        private int m_SelectEnd;

        public string text { get; set; } = "";

        public void SelectAll()
        {
            m_SelectStart = 0;
            m_SelectEnd = (text ?? "").Length;
        }

        public void Copy()
        {
            string t = text ?? "";
            int start = System.Math.Min(m_SelectStart, t.Length), end = System.Math.Min(m_SelectEnd, t.Length);
            if (end > start)
            {
                GUIUtility.systemCopyBuffer = t.Substring(start, end - start);
            }
        }
    }
}
