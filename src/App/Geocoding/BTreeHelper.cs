namespace App.Geocoding
{
    /// <summary>
    /// Questions about the native string B-trees of a repository.
    /// </summary>
    internal static class BTreeHelper
    {
        /// <summary>
        /// True when the repository with the id has the named string B-tree (its outer tree, number 0).
        /// </summary>
        public static bool DataPointerExists(uint repositoryId, string name)
        {
            return NativeMethods.ExecuteIntQuery((int)repositoryId, name, 0) != 0;
        }
    }
}
