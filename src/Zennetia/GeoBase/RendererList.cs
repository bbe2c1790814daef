/*
 * A list of map renderers that is itself a renderer and a mouse hit-test target, so lists can nest
 * inside one another. Add accepts only IMapRenderer items, and the params constructor adds through
 * it. Render walks the items in list order and calls only those whose required modes overlap the
 * current pass. RequiredRendermodes reports the union of the children's modes, and HitTest
 * searches the items from last to first. Add, Remove and all three walks lock on the list itself,
 * and a hidden list neither renders nor reports hits.
 */
using System;
using System.Collections;
using Zennetia.GeoBase.Exceptions;
using System.Drawing;

namespace Zennetia.GeoBase
{
    #region Renderer List
    [Serializable]
    public class RendererList : ArrayList , IMapRenderer, IMapMouseHandler
    {
        #region Private Fields

        /// <summary>
        /// Overwritten on every read of RequiredRendermodes and holds the union from the latest
        /// call.
        /// </summary>
        private RenderMode _rendererModes;
        private bool _visible = true;

        #endregion

        #region Constructor

        public RendererList()
        {
        }

        public RendererList(params IMapRenderer[] renderers)
        {
            foreach(IMapRenderer renderer in renderers)
            {
                Add(renderer);
            }
        }
        #endregion


        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        #region IMapRenderer Members
        /// <summary>
        /// Draws each item in geography list and child geography lists to the graphics object.
        /// </summary>
        /// <param name="graphics">The graphics object to be drawn to</param>
        /// <param name="rc">The render context</param>
        public virtual void Render(Graphics graphics, RenderContext rc)
        {
            if(!_visible)
                return;

            // Add and Remove take the same lock, so neither can change the list while it is being
            // enumerated here.
            lock (this)
            {
                foreach(IMapRenderer renderer in this)
                {
                    // A child needing PreLabelling | PostLabelling is called in both passes, while
                    // one needing only PostLabelling is skipped during PreLabelling.
                    if((renderer.RequiredRendermodes & rc.Mode) != RenderMode.None)
                    {
                        renderer.Render(graphics, rc);
                    }
                }
            }
        }
        #endregion
        #region Overriden Members

        /// <summary>
        /// Adds an Item to the List
        /// </summary>
        /// <param name="value">An Item Specifying a Geo Feature</param>
        public override int Add(object value)
        {
            // The check runs before locking, so a rejected item throws and leaves the list
            // unchanged.
            if (!(value is IMapRenderer))
                throw new ObjectDoesNotDeriveCorrectInterfaceException("Object must support IMapRenderer");
            lock (this)
            {
                return base.Add(value); 
            }
        }
        public override void Remove(object value)
        {
            lock (this)
            {
                base.Remove(value);
            }
        }
        #endregion

        #region IMapMouseHandler Members

        public IMapMouseHandler HitTest(int x, int y, IMap aMap)
        {
            if (!_visible)
                return null;
            lock (this)
            {
                // Walking from the end tests the last-added item first, and the first non-null
                // result wins. Items that are not mouse handlers are skipped. The result is null
                // for an empty list or when no child reports a hit.
                for (int i = Count - 1; i >= 0; i--)
                {
                    object obj = this[i];
                    if (obj is IMapMouseHandler)
                    {
                        IMapMouseHandler retval = ((IMapMouseHandler)obj).HitTest(x, y, aMap);
                        if (retval != null)
                            return retval;
                    }
                }
            }

            return null;
        }

        public MapMouseEventsHandler MapMouseEventsHandler
        {
            // The list itself never supplies an events handler.
            get { return null; }
        }

        #endregion

        #region IMapRenderer Members

        public RenderMode RequiredRendermodes
        {
            get
            {
                // Starting from None makes an empty list report None, so a parent RendererList
                // never calls Render on it. A hidden list still reports its children's modes.
                _rendererModes = RenderMode.None;
                lock (this)
                {
                    foreach (IMapRenderer renderer in this)
                    {
                        _rendererModes |= renderer.RequiredRendermodes;
                    }
                }

                return _rendererModes;
            }
        }

        #endregion
    }
    #endregion
}
