namespace Zennetia.GeoBase.Compiler.Assembler
{
    /// <summary>
    /// One step of an assembled style program.
    /// </summary>
    internal abstract class Operation
    {
    }
}
