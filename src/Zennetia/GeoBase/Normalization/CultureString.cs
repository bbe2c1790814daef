namespace Zennetia.GeoBase.Normalization
{
    /// <summary>
    /// A name in the form used by a culture.
    /// </summary>
    internal class CultureString
    {
        public CultureString(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
