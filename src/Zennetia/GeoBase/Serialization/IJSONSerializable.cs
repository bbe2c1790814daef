namespace Zennetia.GeoBase.Serialization
{
    /// <summary>
    /// An object that JSONFormatter writes and reads through a JSONObject. JSONName tags the object in the JSON
    /// text and must be unique; names beginning with "__" are reserved for this assembly.
    /// </summary>
    public interface IJSONSerializable
    {
        string JSONName { get; }

        JSONObject ToJSON();

        void FromJSON(JSONObject source);
    }
}
