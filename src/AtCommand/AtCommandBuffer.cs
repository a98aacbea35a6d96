/*
 * Decodes a buffer command's status: the inherited _data1 holds a 3-bit type and buffer flags, and
 * _data2 and _data3 each pack two signed 16-bit samples, speed in _data2 and position in _data3.
 * Each property reads or rewrites only its own bit field through a mask and shift pair. State
 * folds the flags into one BufferState.
 */
namespace AutotuningModule.AtCommand
{
    public class AtCommandBuffer : AtCommandBase
    {
        /// <summary>
        /// Bits 13-15 of _data1 hold the type; the CNT constant is the field mask after shifting
        /// down.
        /// </summary>
        private readonly ushort AT_DT1_TYPE_MSK = 0x07 << 13;
        private readonly ushort AT_DT1_TYPE_IDX = 13;
        private readonly ushort AT_DT1_TYPE_CNT = 0x7;
        /// <summary>
        /// Status layout in _data1: bit 8 empty, bits 9-10 fill level, bit 11 overflow.
        /// </summary>
        private readonly ushort AT_STS_BE_MSK = (0x01 << 8);
        private readonly ushort AT_STS_BF_MSK = (0x03 << 9);
        private readonly ushort AT_STS_BF_IDX = 9;
        private readonly ushort AT_STS_BF_CNT = 0x03;
        private readonly ushort AT_STS_BO_MSK = (0x01 << 11);

        public enum BufferState : int
        {
            Empty = 0,
            Low = 1,
            Medium = 2,
            High = 3,
            Full = 4,
            Overflow = 5
        }

        /// <summary>
        /// Each 32-bit data word splits into a low 16-bit feedback half and a high 16-bit reference
        /// half.
        /// </summary>
        private readonly uint FeedbackDataMask = 0xffff << 0;
        private readonly int FeedbackIndex = 0;
        private readonly uint FeedbackValueMask = 0xffff;
        private readonly uint ReferenceDataMask = 0xffffu << 16;
        private readonly int ReferenceIndex = 16;
        private readonly uint ReferenceValueMask = 0xffff;

        public AtCommandBuffer()
            : base(FunctionCodes.Buffer)
        {
            return;
        }

        public AtCommandBuffer(ushort type)
            : base(FunctionCodes.Buffer)
        {
            Type = type;
        }

        /// <summary>
        /// Loads both raw words as received; _data3, and with it the position values, is not set
        /// here.
        /// </summary>
        public AtCommandBuffer(ushort data1, int data2)
            : base(FunctionCodes.Buffer)
        {
            _data1 = data1;
            _data2 = data2;
        }

        public ushort Type
        {
            get { return (ushort)((_data1 >> AT_DT1_TYPE_IDX) & AT_DT1_TYPE_CNT); }
            // Shift then mask drops bits past the field: Type = 9 gives (9 << 13) & 0xE000 =
            // 0x2000, which reads back as 1.
            set { _data1 = (ushort)((_data1 & ~(AT_DT1_TYPE_MSK)) | ((value << AT_DT1_TYPE_IDX) & AT_DT1_TYPE_MSK)); }
        }

        public bool Empty
        {
            get { return (_data1 & AT_STS_BE_MSK) != 0; }
            set { _data1 = (value) ? (ushort)(_data1 | AT_STS_BE_MSK) : (ushort)(_data1 & ~(AT_STS_BE_MSK)); }
        }

        public byte BF
        {
            get { return (byte)((_data1 >> AT_STS_BF_IDX) & AT_STS_BF_CNT); }
            set { _data1 = (ushort)((_data1 & ~(AT_STS_BF_MSK)) | ((value << AT_STS_BF_IDX) & AT_STS_BF_MSK)); }
        }

        public bool Overflow
        {
            get { return (_data1 & AT_STS_BO_MSK) != 0; }
            set { _data1 = (value) ? (ushort)(_data1 | AT_STS_BO_MSK) : (ushort)(_data1 & ~(AT_STS_BO_MSK)); }
        }

        public short SpeedFeedback
        {
            get { return (short)(((_data2) & FeedbackDataMask) >> FeedbackIndex); }
            private set { _data2 = (int)((_data2 & ~FeedbackDataMask) | ((value << FeedbackIndex) & FeedbackDataMask)); }
        }

        public short SpeedReference
        {
            // Masking with a uint promotes the int word to long, so the masked value is
            // non-negative before the shift; the short cast then reinterprets the half, e.g.
            // _data2 = 0xFFFE0010 gives reference -2 and feedback 16.
            get { return (short)(((_data2) & ReferenceDataMask) >> ReferenceIndex); }
            private set { _data2 = (int)((_data2 & ~ReferenceDataMask) | ((value << ReferenceIndex) & ReferenceDataMask)); }
        }

        public short PositionFeedback
        {
            get { return (short)(((_data3) & FeedbackDataMask) >> FeedbackIndex); }
            private set { _data3 = (int)((_data3 & ~FeedbackDataMask) | ((value << FeedbackIndex) & FeedbackDataMask)); }
        }

        public short PositionReference
        {
            get { return (short)(((_data3) & ReferenceDataMask) >> ReferenceIndex); }
            private set { _data3 = (int)((_data3 & ~ReferenceDataMask) | ((value << ReferenceIndex) & ReferenceDataMask)); }
        }

        public BufferState State
        {
            // Empty wins over every other flag and Overflow over the fill level, and BF 0 maps to
            // Low. Example: _data1 = 0x0400 gives BF = (0x0400 >> 9) & 3 = 2, so High, while
            // 0x0500 also sets bit 8 and reads Empty.
            get
            {
                if (Empty) { return BufferState.Empty; }
                if (Overflow) { return BufferState.Overflow; }
                if (BF == 1) { return BufferState.Medium; }
                if (BF == 2) { return BufferState.High; }
                if (BF == 3) { return BufferState.Full; }
                return BufferState.Low;
            }
        }
    }
}
