using System;
using App.Geocoding;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// The raster super tile of the local base map, which can also tell the countries it covers.
    /// </summary>
    public class CountryLookup : RasterSuperTile
    {
        public CountryLookup(SuperTileParams superParams, TileCacheSettings cacheSettings)
            : base(superParams, cacheSettings)
        {
        }

        public CountryLookup(SuperTileParams superParams, MapType mapType, IMapRenderer renderer, TileCacheSettings cacheSettings)
            : base(superParams, mapType, renderer, cacheSettings)
        {
        }

        /// <summary>
        /// The countries of the current thread's repository within the super tile.
        /// </summary>
        public Country[] GetCountries()
        {
            var repository = Repository.CurrentThreadRepository as LocalRepository;
            return repository == null ? new Country[0] : repository.GetCountriesIn(_superParams.BoundingBox);
        }

        protected override void DoRender(MapStyle style)
        {
            JobScheduler.TimeIt(delegate
            {
                PrepareForTileMapping(_renderer);
                CreateImages(style);
            }, time => StatsRecorder.SuperTileGenerationTimer(time));
        }
    }
}
