namespace Zennetia.GeoBase
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using Zennetia.GeoBase.Internal;

    /// <summary>
    /// A map feature from a table of the map data: its name, its geometry (the subclass) and its
    /// other columns by name.
    /// </summary>
    [JSONSerializable]
    public abstract class GISObject
    {
        private Dictionary<string, object> attributes = new Dictionary<string, object>();

        [Serialize]
        public string Name { get; set; }

        /// <summary>The columns of the feature other than name and geometry.</summary>
        [Serialize]
        public Dictionary<string, object> Attributes
        {
            get { return attributes; }
            set { attributes = value ?? new Dictionary<string, object>(); }
        }

        /// <summary>The value of a column, or null when the feature has none.</summary>
        public object this[string column]
        {
            get
            {
                object value;
                return attributes.TryGetValue(column, out value) ? value : null;
            }
            set { attributes[column] = value; }
        }

        internal abstract FeatureType FeatureType { get; }

        /// <summary>The geometry as point runs: the rings of a polygon, one run for a line or a point.</summary>
        internal abstract LatLon[][] Parts { get; }

        /// <summary>
        /// Copies the feature into memory of the engine's allocator, for a user repository query.
        /// </summary>
        internal unsafe GBMarshalHelper.NativeFeature* ToNative(IntPtr alloc)
        {
            var native = (GBMarshalHelper.NativeFeature*)GBMarshalHelper.Alloc(alloc, sizeof(GBMarshalHelper.NativeFeature));
            LatLon[][] parts = Parts;
            int count = 0;
            foreach (LatLon[] part in parts)
                count += part.Length;
            native->m_type = FeatureType;
            native->m_numParts = parts.Length;
            native->m_parts = (int*)GBMarshalHelper.Alloc(alloc, sizeof(int) * parts.Length);
            native->m_numPoints = count;
            native->m_points = (LatLon*)GBMarshalHelper.Alloc(alloc, sizeof(LatLon) * count);
            count = 0;
            for (int i = 0; i < parts.Length; i++)
            {
                native->m_parts[i] = count;
                foreach (LatLon point in parts[i])
                    native->m_points[count++] = point;
            }
            native->m_name = IntPtr.Zero;
            if (Name != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(Name + "\0");
                native->m_name = (IntPtr)GBMarshalHelper.Alloc(alloc, bytes.Length);
                System.Runtime.InteropServices.Marshal.Copy(bytes, 0, native->m_name, bytes.Length);
            }
            return native;
        }

        /// <summary>
        /// Reads a feature the engine returned: a Polygon, a Line or a PointFeature by its type.
        /// </summary>
        internal static unsafe GISObject FromNative(GBMarshalHelper.NativeFeature* native)
        {
            var parts = new LatLon[native->m_numParts][];
            for (int i = 0; i < parts.Length; i++)
            {
                int end = i + 1 < parts.Length ? native->m_parts[i + 1] : native->m_numPoints;
                parts[i] = new LatLon[end - native->m_parts[i]];
                for (int j = 0; j < parts[i].Length; j++)
                    parts[i][j] = native->m_points[native->m_parts[i] + j];
            }
            GISObject result;
            if ((native->m_type & FeatureType.Polygon) != 0)
                result = new Polygon(parts);
            else if ((native->m_type & FeatureType.Line) != 0)
                result = new Line(ArrayUtils.Concat(parts));
            else
                result = new PointFeature(native->m_numPoints > 0 ? native->m_points[0] : LatLon.Empty);
            result.Name = StringUtil.PtrToString(native->m_name);
            return result;
        }
    }
}
