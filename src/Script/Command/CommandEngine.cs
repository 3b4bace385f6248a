using UnityEngine;

namespace QuavoTo
{
    /// <summary>
    /// The story engine's object ("engine" under the game's wrap); it holds the loaded drama's manifest
    /// and, as children, the running command threads.
    /// </summary>
    public class CommandEngine : MonoBehaviour
    {
        public QuavoToManifest Manifest { get; set; }
    }
}
