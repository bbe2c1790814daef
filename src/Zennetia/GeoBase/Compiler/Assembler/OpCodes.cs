namespace Zennetia.GeoBase.Compiler.Assembler
{
    internal enum OpCodes
    {
        createBrush
    }
}
