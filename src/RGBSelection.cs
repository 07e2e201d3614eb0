namespace DraroNia
{
    /// <summary>
    /// The channel the custom sliders edit. The values 0 to 3 are the CheckedButton Tags and the
    /// indexes of the slider value sets; NONE means no channel is chosen.
    /// </summary>
    internal enum RGBSelection
    {
        ALL = 0,
        RED = 1,
        GREEN = 2,
        BLUE = 3,
        NONE = -1
    }
}
