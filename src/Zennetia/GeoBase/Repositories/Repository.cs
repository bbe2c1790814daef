using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using App.Geocoding;
using Zennetia.GeoBase.Navigation;

namespace Zennetia.GeoBase.Repositories
{
    /// <summary>
    /// A source of map data: a local data file, several of them, or a GeoStream server. Each thread
    /// works against its own current repository.
    /// </summary>
    public abstract class Repository : IDisposable
    {
        internal static readonly RegexOptions REGEX_OPTIONS = RegexOptions.CultureInvariant;
        internal static readonly RegexOptions RegexOption = REGEX_OPTIONS;

        [ThreadStatic]
        static Repository threadRepository;

        ~Repository()
        {
            Dispose(false);
        }

        /// <summary>
        /// The repository of the calling thread; without one, the Default repository, and without
        /// that the NullRepository, whose every member throws RepositoryNotSetException.
        /// </summary>
        public static Repository CurrentThreadRepository
        {
            get { return threadRepository ?? Default ?? NullRepository.Instance; }
            set
            {
                threadRepository = value;
                // The native engine keeps its own current repository per thread.
                var local = value as LocalRepository;
                if (local != null)
                    local.AddReference();
            }
        }

        /// <summary>
        /// The repository set on the calling thread itself, or null.
        /// </summary>
        internal static Repository ThreadRepository
        {
            get { return threadRepository; }
        }

        /// <summary>
        /// The repository of threads that have none of their own.
        /// </summary>
        public static Repository Default { get; set; }

        /// <summary>
        /// The repository the calling thread works against now, for a thread started from it.
        /// </summary>
        internal static Repository CurrentRepository
        {
            get { return CurrentThreadRepository; }
        }

        /// <summary>
        /// The calling thread's own setting (possibly null), for a thread that is to keep it.
        /// </summary>
        internal static Repository Persist
        {
            get { return threadRepository; }
        }

        internal static bool UsingGeoStream
        {
            get { return (threadRepository ?? Default) is GeoStreamRepository; }
        }

        internal static bool server
        {
            get { return UsingGeoStream; }
        }

        internal static bool IsGeoStreamRepositorySet
        {
            get { return UsingGeoStream; }
        }

        public abstract string VendorVersion { get; }
        public abstract int DatasetHashCode { get; }
        public abstract bool HasCountry(Country country);
        public abstract DrivingSide GetDrivingSide(Country country);
        public abstract bool HasGlobalData { get; }
        public abstract Country[] Countries { get; }
        public abstract string CopyrightString { get; }
        public abstract string[] Regions { get; }

        /// <summary>
        /// The areas the data covers; none unless the repository knows them.
        /// </summary>
        public virtual BoundingBox[] BoundingBoxes
        {
            get { return new BoundingBox[0]; }
        }

        /// <summary>
        /// The areas the data covers, per data file.
        /// </summary>
        public virtual RepositoryBoundingBoxData[] BoundingBoxData
        {
            get
            {
                var data = new List<RepositoryBoundingBoxData>();
                foreach (Repository repository in GetRepositories())
                    data.Add(new RepositoryBoundingBoxData(repository.ToString(), repository.BoundingBoxes));
                return data.ToArray();
            }
        }

        internal string DatasetHashCodeString
        {
            get { return DatasetHashCode.ToString("X"); }
        }

        /// <summary>
        /// The single repositories this one is made of; a repository of one data file is made of itself.
        /// </summary>
        internal virtual Repository[] GetRepositories()
        {
            return new Repository[] { this };
        }

        internal virtual void ApplyTo(Action<Repository> body)
        {
            foreach (Repository repository in GetRepositories())
                body(repository);
        }

        internal string GenerateDatasetHashVersion2(BoundingBox area, int version)
        {
            return GetDatasetHashCodeFromAreas(new[] { area }, version);
        }

        /// <summary>
        /// Version 1 is the hash of the whole dataset; later versions hash only the data files
        /// whose areas meet the given ones, so data elsewhere can change without changing it.
        /// </summary>
        internal string GetDatasetHashCodeFromAreas(BoundingBox[] areas, int version)
        {
            if (version < 2)
                return DatasetHashCodeString;
            int hash = 17;
            foreach (Repository repository in GetRepositories())
            {
                foreach (BoundingBox box in repository.BoundingBoxes)
                {
                    if (ArrayUtils.Exists(areas, area => area != null && area.Intersects(box)))
                    {
                        hash = unchecked(hash * 31 + repository.DatasetHashCode);
                        break;
                    }
                }
            }
            return hash.ToString("X");
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
