namespace DraroNia
{
    /// <summary>
    /// The screen scenes. The settings file stores a scene as its int.
    /// </summary>
    internal enum SceneSelection
    {
        STANDARD,
        CINEMA,
        EYECARE,
        GAMING,
        CUSTOM
    }
}
