namespace Zennetia.GeoBase.Compiler.Assembler
{
    /// <summary>
    /// An op code with its integer arguments.
    /// </summary>
    internal class OpCodeInstruction : Operation
    {
        public readonly OpCodes OpCode;
        public readonly int[] Arguments;

        public OpCodeInstruction(OpCodes opCode, int[] arguments)
        {
            OpCode = opCode;
            Arguments = arguments;
        }
    }
}
