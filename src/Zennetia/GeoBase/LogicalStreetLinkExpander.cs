using System.Collections.Generic;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// Follows a street link on through the links that join its ends one to one, while the street keeps
    /// its name (or ExpansionFlags.ContinuesOnNameChange is set), giving the logical link it belongs to.
    /// A junction with more than one way on ends the expansion; so does the link cap, unless
    /// ContinuesWhenHittingLinkCap is set.
    /// </summary>
    internal class LogicalStreetLinkExpander
    {
        private const int LinkCap = 100;

        private readonly StreetLink start;
        private readonly ExpansionFlags flags;
        private readonly HashSet<ulong> visited = new HashSet<ulong>();

        public LogicalStreetLinkExpander(StreetLink start, ExpansionFlags flags)
        {
            this.start = start;
            this.flags = flags;
        }

        public LogicalStreetLink[] GetLogicalStreetLinks()
        {
            visited.Clear();
            visited.Add(start.LinkId);
            var links = new List<StreetLink> { start };
            for (StreetLink next = Next(start, true); next != null && !AtCap(links.Count); next = Next(next, true))
                links.Add(next);
            for (StreetLink previous = Next(start, false); previous != null && !AtCap(links.Count); previous = Next(previous, false))
                links.Insert(0, previous);
            return new[] { new LogicalStreetLink(links.ToArray()) };
        }

        private bool AtCap(int count)
        {
            return count >= LinkCap && (flags & ExpansionFlags.ContinuesWhenHittingLinkCap) == 0;
        }

        /// <summary>
        /// The only unvisited link that continues current at its end (forward) or start; null when none or several do.
        /// </summary>
        private StreetLink Next(StreetLink current, bool forward)
        {
            LatLon joint = forward ? current.LastPoint : current.FirstPoint;
            StreetLink found = null;
            foreach (StreetLink link in DataQuery.QueryLinks(new BoundingBox(joint)))
            {
                LatLon end = forward ? link.FirstPoint : link.LastPoint;
                if (visited.Contains(link.LinkId) || end.x != joint.x || end.y != joint.y || !SameStreet(current, link))
                    continue;
                if (found != null)
                    return null;
                found = link;
            }
            if (found != null)
                visited.Add(found.LinkId);
            return found;
        }

        private bool SameStreet(StreetLink a, StreetLink b)
        {
            if ((flags & ExpansionFlags.ContinuesOnNameChange) != 0)
                return true;
            string[] namesA = a.Names ?? new string[0], namesB = b.Names ?? new string[0];
            if (namesA.Length == 0 && namesB.Length == 0)
                return true;
            foreach (string name in namesA)
            {
                if (System.Array.IndexOf(namesB, name) >= 0)
                    return true;
            }
            return false;
        }
    }
}
