using System;
using System.Collections.Generic;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// A named map style: the style file it is compiled from, how many sub-tiles per side a render
    /// is cut into, and the parameters the style declares with their current values.
    /// </summary>
    public class MapStyle
    {
        private readonly Dictionary<string, object> _defaults;
        private readonly Dictionary<string, object> _values;

        /// <summary>
        /// A style that draws no base map, for overlays drawn on a transparent image.
        /// </summary>
        public static readonly MapStyle TransparentStyle = new MapStyle("transparent", null, null);

        public MapStyle(string name, string path, IDictionary<string, object> parameters)
        {
            Name = name;
            Path = path;
            OverSample = 1;
            _defaults = parameters == null ? new Dictionary<string, object>() : new Dictionary<string, object>(parameters);
            _values = new Dictionary<string, object>(_defaults);
        }

        public string Name { get; private set; }

        public string Path { get; private set; }

        public int OverSample { get; set; }

        public bool HasParameter(string name)
        {
            return _defaults.ContainsKey(name);
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for a parameter the style does not declare.
        /// </summary>
        public void SetParameter(string name, object value)
        {
            CheckDeclared(name);
            _values[name] = value;
        }

        /// <summary>
        /// Puts the parameter back to the value the style declares.
        /// </summary>
        public void ClearParameter(string name)
        {
            CheckDeclared(name);
            _values[name] = _defaults[name];
        }

        public MapStyle Clone()
        {
            var clone = new MapStyle(Name, Path, _defaults) { OverSample = OverSample };
            foreach (var value in _values)
                clone._values[value.Key] = value.Value;
            return clone;
        }

        private void CheckDeclared(string name)
        {
            if (name == null || !_defaults.ContainsKey(name))
                throw new ArgumentOutOfRangeException("name", name, "The style " + Name + " has no such parameter");
        }
    }
}
