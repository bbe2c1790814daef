/*
 * Draws onto a Graphics surface and declares which render modes it needs.
 */
namespace Zennetia.GeoBase
{
    using System.Drawing;

    public interface IMapRenderer
    {
        void Render(Graphics graphics, RenderContext rc);
        RenderMode RequiredRendermodes { get; }
    }
}
