namespace Zennetia.GeoBase.Internal
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using Zennetia.GeoBase.Repositories;

    /// <summary>
    /// The region names of a country in a BK-tree, to find names close to a misspelt one. The names
    /// come from the repository file (one name per line or NUL-terminated).
    /// </summary>
    internal sealed class RegionTree : IDisposable
    {
        private const int MaxDistance = 2;

        private sealed class Node
        {
            public string Name;
            public readonly Dictionary<int, Node> Children = new Dictionary<int, Node>();
        }

        private Node root;

        public RegionTree(string file, Country country)
        {
            foreach (var repo in ((LocalRepository)Repository.CurrentThreadRepository).GetRepositoriesForCountry(country))
            {
                if (!repo.HasAlias(file))
                    continue;
                using (var stream = repo.GetFileStream(file))
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    foreach (var name in reader.ReadToEnd().Split(new[] { '\0', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
                        Add(name.Trim().ToLower());
                }
            }
        }

        private static int Distance(string a, string b)
        {
            return MathUtil.EditDistance(a, b, MathUtil.EditDistanceOptions.IgnorePunctuation);
        }

        private void Add(string name)
        {
            if (name.Length == 0)
                return;
            if (root == null)
            {
                root = new Node { Name = name };
                return;
            }
            var node = root;
            while (true)
            {
                int d = Distance(name, node.Name);
                if (d == 0)
                    return;
                Node child;
                if (!node.Children.TryGetValue(d, out child))
                {
                    node.Children[d] = new Node { Name = name };
                    return;
                }
                node = child;
            }
        }

        /// <summary>
        /// The region names within a small edit distance of name, with their distance.
        /// </summary>
        public Dictionary<string, int> FindSimilarRegions(string name)
        {
            var found = new Dictionary<string, int>();
            if (root == null || string.IsNullOrEmpty(name))
                return found;
            name = name.ToLower();
            var pending = new Stack<Node>();
            pending.Push(root);
            while (pending.Count > 0)
            {
                var node = pending.Pop();
                int d = Distance(name, node.Name);
                if (d <= MaxDistance)
                    found[node.Name] = d;
                foreach (var child in node.Children)
                {
                    if (child.Key >= d - MaxDistance && child.Key <= d + MaxDistance)
                        pending.Push(child.Value);
                }
            }
            return found;
        }

        public void Dispose()
        {
            root = null;
        }
    }
}
