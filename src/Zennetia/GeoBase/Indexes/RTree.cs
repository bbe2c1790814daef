using System.Collections.Generic;

namespace Zennetia.GeoBase.Indexes
{
    /// <summary>
    /// An in-memory R-tree (Guttman, linear split) answering which items overlap a rectangle.
    /// </summary>
    internal class RTree
    {
        private const int MaxEntries = 8;

        private sealed class Node
        {
            public RTreeRect Rect;
            public readonly List<Node> Children = new List<Node>();
            public readonly List<IRTreeItem> Items = new List<IRTreeItem>();
            public bool IsLeaf = true;

            public int Count
            {
                get
                {
                    return IsLeaf ? Items.Count : Children.Count;
                }
            }

            public void Refresh()
            {
                bool first = true;
                foreach (RTreeRect rect in Rects())
                {
                    Rect = first ? rect : Rect.Union(rect);
                    first = false;
                }
            }

            public IEnumerable<RTreeRect> Rects()
            {
                if (IsLeaf)
                {
                    foreach (IRTreeItem item in Items)
                    {
                        yield return item.BoundingBox;
                    }
                }
                else
                {
                    foreach (Node child in Children)
                    {
                        yield return child.Rect;
                    }
                }
            }
        }

        private Node root = new Node();

        public void Insert(IRTreeItem item)
        {
            Node split = Insert(root, item);
            if (split != null)
            {
                Node newRoot = new Node { IsLeaf = false };
                newRoot.Children.Add(root);
                newRoot.Children.Add(split);
                newRoot.Refresh();
                root = newRoot;
            }
        }

        /// <summary>
        /// The items whose rectangles overlap rect.
        /// </summary>
        public IEnumerable<IRTreeItem> Query(RTreeRect rect)
        {
            List<IRTreeItem> result = new List<IRTreeItem>();
            Stack<Node> pending = new Stack<Node>();
            if (root.Count > 0)
            {
                pending.Push(root);
            }
            while (pending.Count > 0)
            {
                Node node = pending.Pop();
                if (node.IsLeaf)
                {
                    foreach (IRTreeItem item in node.Items)
                    {
                        if (item.BoundingBox.Intersects(rect))
                        {
                            result.Add(item);
                        }
                    }
                }
                else
                {
                    foreach (Node child in node.Children)
                    {
                        if (child.Rect.Intersects(rect))
                        {
                            pending.Push(child);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Inserts below node; returns the new sibling when node had to be split.
        /// </summary>
        private static Node Insert(Node node, IRTreeItem item)
        {
            RTreeRect rect = item.BoundingBox;
            if (node.IsLeaf)
            {
                node.Items.Add(item);
            }
            else
            {
                Node best = null;
                double bestGrowth = 0;
                foreach (Node child in node.Children)
                {
                    double growth = child.Rect.Union(rect).Area - child.Rect.Area;
                    if (best == null || growth < bestGrowth || (growth == bestGrowth && child.Rect.Area < best.Rect.Area))
                    {
                        best = child;
                        bestGrowth = growth;
                    }
                }
                Node split = Insert(best, item);
                if (split != null)
                {
                    node.Children.Add(split);
                }
            }
            node.Refresh();
            return node.Count > MaxEntries ? Split(node) : null;
        }

        /// <summary>
        /// Moves the half of the node's entries that lie farthest east (by left edge) into a new node.
        /// </summary>
        private static Node Split(Node node)
        {
            Node sibling = new Node { IsLeaf = node.IsLeaf };
            List<RTreeRect> rects = new List<RTreeRect>(node.Rects());
            List<int> order = new List<int>();
            for (int i = 0; i < rects.Count; i++)
            {
                order.Add(i);
            }
            order.Sort((a, b) => rects[b].MinX != rects[a].MinX ? rects[b].MinX.CompareTo(rects[a].MinX) : a.CompareTo(b));
            Set<int> moved = new Set<int>(order.GetRange(0, rects.Count / 2));
            for (int i = rects.Count - 1; i >= 0; i--)
            {
                if (!moved.Contains(i))
                {
                    continue;
                }
                if (node.IsLeaf)
                {
                    sibling.Items.Add(node.Items[i]);
                    node.Items.RemoveAt(i);
                }
                else
                {
                    sibling.Children.Add(node.Children[i]);
                    node.Children.RemoveAt(i);
                }
            }
            node.Refresh();
            sibling.Refresh();
            return sibling;
        }
    }
}
