using System.Drawing;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// One rendered layer image of a super tile; a blank one holds nothing worth cutting.
    /// </summary>
    public class ImageTile
    {
        public ImageTile(Image image) : this(image, false)
        {
        }

        public ImageTile(Image image, bool isBlank)
        {
            Image = image;
            IsBlank = isBlank;
        }

        public Image Image { get; private set; }
        public bool IsBlank { get; private set; }
    }
}
