using App.Geocoding;

namespace Zennetia.GeoBase.Compiler.Assembler
{
    /// <summary>
    /// Creates a brush from the image data of a brush definition.
    /// </summary>
    internal class ImageBrushOperation : Operation
    {
        public readonly BrushDefinition Brush;

        public ImageBrushOperation(BrushDefinition brush)
        {
            Brush = brush;
        }
    }
}
