/*
 * Packs a motion command: _data1 holds a signed 8-bit position step, a 4-bit sampling period code,
 * the motion type in bit 14 and read/write in bit 15, and _data2 holds acceleration/deceleration
 * in its low half and speed in its high half. Setters rewrite only their own field.
 */
using System;

namespace AutotuningModule.AtCommand
{
    public class AtCommandMotion : AtCommandBase
    {
        private readonly ushort AT_MOT_IPOS_MSK = 0xFF << 0;
        private readonly ushort AT_MOT_IPOS_IDX = 0;
        private readonly ushort AT_MOT_IPOS_CNT = 0xFF;
        private readonly ushort AT_MOT_DSP_MSK = 0x0F << 8;
        private readonly ushort AT_MOT_DSP_IDX = 8;
        private readonly ushort AT_MOT_DSP_CNT = 0x0F;

        public enum MotionTypes : int
        {
            Tuning = 0, Test = 1
        }

        private readonly uint AT_MOT_ACC_MSK = 0xffff;
        private readonly ushort AT_MOT_ACC_IDX = 0;
        private readonly uint AT_MOT_ACC_CNT = 0xffff;
        private readonly uint AT_MOT_SPD_MSK = 0xffffu << 16;
        private readonly ushort AT_MOT_SPD_IDX = 16;
        private readonly uint AT_MOT_SPD_CNT = 0xffff;

        public AtCommandMotion()
            : base(FunctionCodes.Motion)
        {
            return;
        }

        public sbyte IncrementalPosition
        {
            // The low byte is reinterpreted as signed: 0xFE reads as -2, and the setter widens -2
            // to 0xFFFE and keeps 0xFE.
            get { return (sbyte)((ushort)(_data1 >> AT_MOT_IPOS_IDX) & AT_MOT_IPOS_CNT); }
            set { _data1 = (ushort)((_data1 & ~AT_MOT_IPOS_MSK) | (((ushort)value) << AT_MOT_IPOS_IDX & AT_MOT_IPOS_MSK)); }
        }

        public byte DataSamplingPeriod
        {
            get { return (byte)((_data1 >> AT_MOT_DSP_IDX) & AT_MOT_DSP_CNT); }
            // Four bits hold codes 0-15, the DataSamplingPeriodTypes range; 255 would be cut to
            // 15.
            set { _data1 = (ushort)((_data1 & ~AT_MOT_DSP_MSK) | ((value << AT_MOT_DSP_IDX) & AT_MOT_DSP_MSK)); }
        }

        private readonly ushort AT_MOTION_TYPE_MSK = 0x04000;
        public MotionTypes Type
        {
            get
            {
                if ((_data1 & AT_MOTION_TYPE_MSK) != 0)
                {
                    return MotionTypes.Test;
                }
                else
                {
                    return MotionTypes.Tuning;
                }
            }
            set
            {
                // Any value other than Tuning sets bit 14, reading back as Test.
                if (value == MotionTypes.Tuning)
                {
                    _data1 = (ushort)(_data1 & ~(AT_MOTION_TYPE_MSK));
                }
                else
                {
                    _data1 = (ushort)(_data1 | (AT_MOTION_TYPE_MSK));
                }
            }
        }

        private readonly ushort AT_MOTION_RDWR_MSK = (0x01 << 15);
        public ReadWriteTypes RW
        {
            get
            {
                if ((_data1 & AT_MOTION_RDWR_MSK) != 0)
                {
                    return ReadWriteTypes.Write;
                }
                else
                {
                    return ReadWriteTypes.Read;
                }
            }
            set
            {
                // Any value other than Read sets bit 15, reading back as Write.
                if (value == ReadWriteTypes.Read)
                {
                    _data1 = (ushort)(_data1 & ~(AT_MOTION_RDWR_MSK));
                }
                else
                {
                    _data1 = (ushort)(_data1 | (AT_MOTION_RDWR_MSK));
                }
            }
        }

        public ushort AccDec
        {
            get { return (ushort)((_data2 >> AT_MOT_ACC_IDX) & AT_MOT_ACC_CNT); }
            set { _data2 = (int)((_data2 & ~AT_MOT_ACC_MSK) | (((uint)value) << AT_MOT_ACC_IDX & AT_MOT_ACC_MSK)); }
        }

        public ushort Speed
        {
            // Masking with 0xFFFF clears the sign bits an arithmetic shift of a negative _data2
            // brings in.
            get { return (ushort)((_data2 >> AT_MOT_SPD_IDX) & AT_MOT_SPD_CNT); }
            // value << 16 is computed as int, so speeds of 0x8000 and up go negative before the
            // uint cast, which keeps the bit pattern. Speed 1000 and AccDec 200 give _data2 =
            // 0x03E800C8.
            set { _data2 = (int)((_data2 & ~AT_MOT_SPD_MSK) | ((uint)(value << AT_MOT_SPD_IDX) & AT_MOT_SPD_MSK)); }
        }
    }
}
