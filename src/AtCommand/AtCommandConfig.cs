/*
 * Packs a config command's autotuning gains: _data1 holds the inertia ratio, velocity bandwidth or
 * position gain in its low 14 bits, a type flag in bit 14 and a read/write flag in bit 15, and
 * _data2 holds a 32-bit velocity gain. Each setter clears its field and ORs in the shifted, masked
 * value, so values wider than the field are cut.
 */
using System;

namespace AutotuningModule.AtCommand
{
    public class AtCommandConfig : AtCommandBase
    {
        private readonly ushort AT_CONFIG_IR_MSK = 0xFF << 0;
        private readonly ushort AT_CONFIG_IR_IDX = 0;
        private readonly ushort AT_CONFIG_VWN_MSK = 0x3F << 8;
        private readonly ushort AT_CONFIG_VWN_IDX = 8;
        /// <summary>
        /// PosKp covers bits 0-13, the same bits as InertiaRatio and VelWn, so writing one rewrites
        /// the others; e.g. _data1 = 0x4A32 reads InertiaRatio 0x32, VelWn 10, PosKp 0x0A32 and
        /// Type1.
        /// </summary>
        private readonly ushort AT_DT1_POSKP_MSK = 0x3FFF;
        private readonly ushort AT_DT1_POSKP_IDX = 0;
        private readonly ushort AT_DT1_POSKP_CNT = 0x3FFF;

        public enum ConfigTypes
        {
            Type0 = 0,
            Type1 = 1
        }

        public AtCommandConfig()
            : base(FunctionCodes.Config)
        {
            return;
        }


        public byte InertiaRatio
        {
            get { return (byte)(_data1 & AT_CONFIG_IR_MSK); }
            set { _data1 = (ushort)(((_data1 & ~AT_CONFIG_IR_MSK)) | ((value << AT_CONFIG_IR_IDX) & AT_CONFIG_IR_MSK)); }
        }

        public byte VelWn
        {
            get { return (byte)(_data1 >> AT_CONFIG_VWN_IDX & 0x3F); }
            set { _data1 = (ushort)(((_data1 & ~AT_CONFIG_VWN_MSK)) | ((value << AT_CONFIG_VWN_IDX) & AT_CONFIG_VWN_MSK)); }
        }

        public ushort PosKp
        {
            get { return (ushort)(_data1 >> AT_DT1_POSKP_IDX & AT_DT1_POSKP_CNT); }
            set { _data1 = (ushort)((_data1 & ~AT_DT1_POSKP_MSK) | (value << AT_DT1_POSKP_IDX & AT_DT1_POSKP_MSK)); }
        }

        private readonly ushort AT_CONFIG_TYPE_MSK = 0x01 << 14;
        private readonly ushort AT_CONFIG_RDWR_MSK = 0x01 << 15;
        private readonly ushort AT_CONFIG_TYPE_IDX = 0x0E;
        private readonly ushort AT_CONFIG_RDWR_IDX = 0x0F;

        public ConfigTypes Type
        {
            get
            {
                if ((_data1 & AT_CONFIG_TYPE_MSK) != 0)
                {
                    return ConfigTypes.Type1;
                }
                else
                {
                    return ConfigTypes.Type0;
                }
            }
            // ConfigTypes.Type1 becomes 1 << 14 = 0x4000; Type0 clears the bit.
            set { _data1 = (ushort)((_data1 & ~AT_CONFIG_TYPE_MSK) | (((ushort)value << AT_CONFIG_TYPE_IDX) & AT_CONFIG_TYPE_MSK)); }
        }

        public ReadWriteTypes RW
        {
            get
            {
                if ((_data1 & AT_CONFIG_RDWR_MSK) != 0)
                {
                    return ReadWriteTypes.Write;
                }
                else
                {
                    return ReadWriteTypes.Read;
                }
            }
            // Only bit 0 of the enum's number survives the shift and mask; the getter maps a set
            // bit to Write.
            set { _data1 = (ushort)((_data1 & ~AT_CONFIG_RDWR_MSK) | (((ushort)value << AT_CONFIG_RDWR_IDX) & AT_CONFIG_RDWR_MSK)); }
        }

        public uint VelKp
        {
            // Same word as VelKi; the casts reinterpret bits, so values above int.MaxValue are
            // stored as negative ints and read back unchanged.
            get { return (uint)_data2; }
            set { _data2 = (int)value; }
        }

        public uint VelKi
        {
            get { return (uint)_data2; }
            set { _data2 = (int)value; }
        }
    }
}
