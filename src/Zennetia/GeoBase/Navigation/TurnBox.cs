using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Zennetia.GeoBase.Navigation
{
    /// <summary>Shows the upcoming turn as an arrow bent to the turn's side.</summary>
    public class TurnBox : Control
    {
        private NavigationEvent navigationEvent;

        public TurnBox()
        {
            DoubleBuffered = true;
        }

        public NavigationEvent Event
        {
            get { return navigationEvent; }
            set { navigationEvent = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (navigationEvent == null)
                return;
            float w = ClientSize.Width, h = ClientSize.Height;
            float side = navigationEvent.TurnDirection == TurnDirection.Left ? -1 : navigationEvent.TurnDirection == TurnDirection.Right ? 1 : 0;
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (var pen = new Pen(ForeColor, w / 8) { EndCap = LineCap.ArrowAnchor, LineJoin = LineJoin.Round })
                e.Graphics.DrawLines(pen, new[] { new PointF(w / 2, h * 0.9f), new PointF(w / 2, h / 2), new PointF(w / 2 + side * w / 3, side == 0 ? h * 0.1f : h / 2) });
        }
    }
}
