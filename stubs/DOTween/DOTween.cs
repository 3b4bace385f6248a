// Stand-in for the DOTween plug-in (DG.Tweening). The game's code only imports the namespace and calls none of its
// members, so this holds the one class that makes the namespace exist.
namespace DG.Tweening
{
    /// <summary>
    /// This class is empty, unlike DOTween's, which has static members such as Init and KillAll.
    /// </summary>
    public static class DOTween
    {
    }
}
