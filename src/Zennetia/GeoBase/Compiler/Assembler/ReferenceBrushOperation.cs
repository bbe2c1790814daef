using App.Geocoding;

namespace Zennetia.GeoBase.Compiler.Assembler
{
    /// <summary>
    /// Creates a brush that is the brush of the style at the definition's ReferenceIndex.
    /// </summary>
    internal class ReferenceBrushOperation : Operation
    {
        public readonly BrushDefinition Brush;

        public ReferenceBrushOperation(BrushDefinition brush)
        {
            Brush = brush;
        }
    }
}
