using System.Drawing;
using System.Drawing.Drawing2D;

namespace Zennetia.GeoBase.Navigation
{
    /// <summary>Draws a sky band over the top of a 2.5D map.</summary>
    public class HorizonRenderer : IMapRenderer
    {
        public HorizonRenderer()
        {
            SkyColor = Color.LightSkyBlue;
            HorizonFraction = 0.12f;
        }

        public Color SkyColor { get; set; }

        public float HorizonFraction { get; set; }

        public RenderMode RequiredRendermodes
        {
            get { return RenderMode.PostLabelling; }
        }

        public void Render(Graphics graphics, RenderContext rc)
        {
            if (rc.Map.Perspective != MapPerspective.TwoPointFiveD)
                return;
            Size size = rc.Map.Size;
            int height = (int)(size.Height * HorizonFraction);
            if (height <= 0 || size.Width <= 0)
                return;
            var band = new System.Drawing.Rectangle(0, 0, size.Width, height);
            using (var brush = new LinearGradientBrush(band, SkyColor, Color.White, LinearGradientMode.Vertical))
                graphics.FillRectangle(brush, band);
        }
    }
}
