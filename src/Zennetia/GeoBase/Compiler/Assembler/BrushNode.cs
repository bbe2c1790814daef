namespace Zennetia.GeoBase.Compiler.Assembler
{
    /// <summary>
    /// A brush of a style, turned into the operation that creates it.
    /// </summary>
    internal abstract class BrushNode
    {
        public abstract Operation ToOperation();
    }
}
