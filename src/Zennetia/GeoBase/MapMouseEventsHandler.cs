using System.Windows.Forms;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// The mouse events of one map item; the map raises them on the handler its hit test returned.
    /// </summary>
    public class MapMouseEventsHandler
    {
        public event MouseEventHandler MouseClick;
        public event MouseEventHandler MouseDown;
        public event MouseEventHandler MouseUp;
        public event MouseEventHandler MouseMove;

        internal void OnMouseClick(object sender, MouseEventArgs e)
        {
            var handler = MouseClick;
            if (handler != null)
                handler(sender, e);
        }

        internal void OnMouseDown(object sender, MouseEventArgs e)
        {
            var handler = MouseDown;
            if (handler != null)
                handler(sender, e);
        }

        internal void OnMouseUp(object sender, MouseEventArgs e)
        {
            var handler = MouseUp;
            if (handler != null)
                handler(sender, e);
        }

        internal void OnMouseMove(object sender, MouseEventArgs e)
        {
            var handler = MouseMove;
            if (handler != null)
                handler(sender, e);
        }
    }
}
