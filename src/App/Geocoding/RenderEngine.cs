namespace App.Geocoding
{
    /// <summary>
    /// Which of the engine's renderers draws a map or its labels.
    /// </summary>
    internal enum RenderEngine
    {
        Default
    }
}
