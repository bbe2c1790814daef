using System;
using System.Collections.Generic;

namespace Zennetia.GeoBase.Navigation
{
    /// <summary>
    /// Zoom levels keyed by a threshold: ZoomFactor moves to the selected level's percentage over
    /// that level's transition time.
    /// </summary>
    public abstract class Zoomer
    {
        protected readonly SortedList<double, KeyValuePair<int, TimeSpan>> levels = new SortedList<double, KeyValuePair<int, TimeSpan>>();
        private double fromFactor = 1, toFactor = 1;
        private DateTime changed = DateTime.MinValue;
        private TimeSpan transition;

        public void AddZoomLevel(int percentageZoom, double threshold, TimeSpan transitionTime)
        {
            levels[threshold] = new KeyValuePair<int, TimeSpan>(percentageZoom, transitionTime);
        }

        public void Clear()
        {
            levels.Clear();
            fromFactor = toFactor = 1;
        }

        public double ZoomFactor
        {
            get
            {
                double t = transition.Ticks <= 0 ? 1 : Math.Min(1, (DateTime.Now - changed).TotalMilliseconds / transition.TotalMilliseconds);
                return fromFactor + (toFactor - fromFactor) * t;
            }
        }

        protected void Select(int index)
        {
            double target = index < 0 ? 1 : levels.Values[index].Key / 100.0;
            if (target == toFactor)
                return;
            fromFactor = ZoomFactor;
            toFactor = target;
            transition = index < 0 ? TimeSpan.FromSeconds(3) : levels.Values[index].Value;
            changed = DateTime.Now;
        }
    }
}
