/*
 * Defines the base for external layers served as tiles: it holds a configurable tile size, caps
 * connections per task, and checks the size during initialization. Concrete layers supply
 * GetLayerRequest, which turns a tile index, zoom and stitching parameters into a request.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;
using App.Geocoding;

namespace Zennetia.GeoBase.GeoStream.Server
{
    public abstract class TiledLayer : ExternalLayer
    {
        #region Constructors (1) 

        protected TiledLayer()
        {
            // int.MaxValue is the default when the XML attribute is absent, so an unconfigured
            // layer passes the positive-size check below.
            TileSize = int.MaxValue;
        }

        #endregion Constructors 

        #region Properties (2) 

        [XmlAttribute]
        public int TileSize { get; set; }

        /// <summary>
        /// Fixed at 6 for every tiled layer and overrides the base layer's value.
        /// </summary>
        internal override int MaxConnectionsPerTask
        {
            get { return 6; }
        }

        #endregion Properties 

        #region Methods (2) 

        // Protected Methods (1) 

        protected override void InitializeExtended()
        {
            // Zero or a negative size from configuration stops initialization with an exception
            // that names the layer.
            if (TileSize <= 0)
            {
                throw new ArgumentException("Layer: " + Name + " TileSize must be greater than zero");
            }
        }

        // Internal Methods (1) 

        internal abstract TileRequest2 GetLayerRequest(Point tileIndex, int zoom, StitchParams stitcherParams);

        #endregion Methods 
    }
}
