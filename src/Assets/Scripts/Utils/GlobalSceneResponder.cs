namespace QuavoTo
{
    // Told by GlobalSceneManager when a scene has finished loading (register with GlobalSceneManager.RegisterResponder).
    public interface GlobalSceneResponder
    {
        void OnSceneLoaded(string sceneName);
    }
}
