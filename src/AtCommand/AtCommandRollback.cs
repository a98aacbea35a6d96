/*
 * Encodes a rollback command's option as a two-bit field in bits 0-1 of the inherited _data1.
 */
using AutotuningModule;

namespace AutotuningModule.AtCommand
{
    public class AtCommandRollback : AtCommandBase
    {
        private readonly ushort RbkOptionIndex = 0;
        private readonly ushort RbkOptionRawMask = 0x03 << 0;
        private readonly ushort RbkOptionValMask = 0x03 << 0;

        public enum Options : ushort
        {
            Rollback = 0,
            Reserved_1 = 1,
            Reserved_2 = 2,
            Reset = 3,
            Undefined = 4
        }

        public AtCommandRollback()
            : base(FunctionCodes.Rollback)
        {
            return;
        }

        public Options Option
        {
            get { return (Options)((_data1 >> RbkOptionIndex) & RbkOptionValMask); }
            // Only two bits are kept, so Undefined (4) is stored as 0 and reads back as Rollback;
            // the getter can yield 0-3 only.
            set { _data1 = (ushort)((_data1 & ~RbkOptionRawMask) | (((ushort)value << RbkOptionIndex) & RbkOptionRawMask)); }
        }
    }
}
