namespace Zennetia.GeoBase.Repositories
{
    /// <summary>
    /// A column of a custom table, as the manifest declares it.
    /// </summary>
    public class CustomColumn
    {
        public string Name { get; set; }
        public string Type { get; set; }
    }
}
