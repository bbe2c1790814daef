namespace Zennetia.GeoBase.Mapping.VectorStyles
{
    /// <summary>
    /// A version of a style kept as a file.
    /// </summary>
    internal interface IAlphaVectorStyle
    {
        string StyleName { get; }

        VectorStyleVersion Version { get; }

        string Path { get; }
    }
}
