/*
 * Builds a control command's control word entirely in the inherited _data2. Bits 0-6 carry
 * requests (enable, JS, AS, TS, a two-bit hold mode, resume) and bits 16-22 carry matching mask
 * flags, each mask bit sitting 16 above the bit it covers. Every property is a read-modify-write
 * of its own bits, so they can be set in any order without disturbing each other.
 */
using AutotuningModule;

namespace AutotuningModule.AtCommand
{
    public class AtCommandControl : AtCommandBase
    {
        private readonly int CtrlEnableRawMask = 0x01 << 0;

        private readonly int AT_DT2_JS_MSK = 0x01 << 1; // bit 1
        private readonly int AT_DT2_AS_MSK = 0x01 << 2; // bit 2
        private readonly int AT_DT2_TS_MSK = 0x01 << 3; // bit 3
        /// <summary>
        /// Hold mode uses two bits starting at bit 4; the value mask trims it after shifting down.
        /// </summary>
        private readonly int CtrlHoldIndex = 4;

        /// <summary>
        /// initialization value: 48
        /// </summary>
        private readonly int CtrlHoldRawMask = 0x03 << 4; // bit 4 - 5
        private readonly int CtrlHoldValMask = 0x03 << 0;
        private readonly int CtrlResumeRawMask = 0x01 << 6; // bit6

        public enum HoldModes : int
        {
            None = 0,
            Mode1 = 1,
            Mode2 = 2,
            Mode3 = 3
        }

        /// <summary>
        /// Mask flags mirror the request bits shifted up by 16: enable 0 to 16, JS 1 to 17, AS 2 to
        /// 18, TS 3 to 19, hold 4-5 to 20-21, resume 6 to 22.
        /// </summary>
        private readonly int CtrlEnableMaskRawMask = (0x01 << 16);
        private readonly int AT_DT2_MJS_MSK = (0x01 << 17); // bit 17
        private readonly int AT_DT2_MAS_MSK = (0x01 << 18); // bit 18
        private readonly int AT_DT2_MTS_MSK = (0x01 << 19); // bit 19
        private readonly int CtrlHoldMaskRawMask = (0x03 << 20); // bit 20-21
        private readonly int CtrlResumeMaskRawMask = (0x01 << 22); // bit 22

        public enum ControlTypes : int
        {
            Enable = 0,
            Disable = 1,
            Stop = 2,
            Start = 3,
            InertiaEstimation = 4,
            GainTuning = 5,
            TestRun = 6,
            Hold = 7,
            Resume = 8
        }

        public AtCommandControl()
            : base(FunctionCodes.Control)
        {
            return;
        }

        // raw value
        public bool IsEnabled
        {
            get { return (_data2 & CtrlEnableRawMask) != 0; }
            // Clearing uses the complement of the mask so only bit 0 changes; the same pattern
            // backs every boolean flag below.
            set { _data2 = (value == false) ? (_data2 & ~(CtrlEnableRawMask)) : (_data2 | (CtrlEnableRawMask)); }
        }

        public bool JS
        {
            get { return (_data2 & AT_DT2_JS_MSK) != 0; }
            set { _data2 = (value == false) ? (_data2 & ~(AT_DT2_JS_MSK)) : (_data2 | (AT_DT2_JS_MSK)); }
        }

        public bool AS
        {
            get { return (_data2 & AT_DT2_AS_MSK) != 0; }
            set { _data2 = (value == false) ? (_data2 & ~(AT_DT2_AS_MSK)) : (_data2 | (AT_DT2_AS_MSK)); }
        }

        public bool TS
        {
            get { return (_data2 & AT_DT2_TS_MSK) != 0; }
            set { _data2 = (value == false) ? (_data2 & ~(AT_DT2_TS_MSK)) : (_data2 | (AT_DT2_TS_MSK)); }
        }

        public HoldModes Hold
        {
            get { return (HoldModes)((_data2 >> CtrlHoldIndex) & CtrlHoldValMask); }
            // Mode2 writes (2 << 4) & 0x30 = 0x20 and the getter recovers (0x20 >> 4) & 3 = 2; any
            // int above 3 loses its high bits.
            set { _data2 = (_data2 & ~(CtrlHoldRawMask)) | (((int)value << CtrlHoldIndex) & CtrlHoldRawMask); }
        }

        /// <summary>
        /// 1(TRUE) :resume
        /// 0(FALSE):nop
        /// </summary>
        public bool IsResume
        {
            // Compares against the mask itself, which for one bit is the same as a non-zero test.
            get { return (_data2 & CtrlResumeRawMask) == CtrlResumeRawMask; }
            set { _data2 = (value == false) ? (_data2 & ~(CtrlResumeRawMask)) : (_data2 | (CtrlResumeRawMask)); }
        }

        public bool IsEnabledMask
        {
            get { return (_data2 & CtrlEnableMaskRawMask) != 0; }
            set { _data2 = (value == false) ? (_data2 & ~(CtrlEnableMaskRawMask)) : (_data2 | (CtrlEnableMaskRawMask)); }
        }

        public bool MJS
        {
            get { return (_data2 & AT_DT2_MJS_MSK) != 0; }
            set { _data2 = (value == false) ? (_data2 & ~(AT_DT2_MJS_MSK)) : (_data2 | (AT_DT2_MJS_MSK)); }
        }

        public bool MAS
        {
            get { return (_data2 & AT_DT2_MAS_MSK) != 0; }
            set { _data2 = (value == false) ? (_data2 & ~(AT_DT2_MAS_MSK)) : (_data2 | (AT_DT2_MAS_MSK)); }
        }

        public bool MTS
        {
            get { return (_data2 & AT_DT2_MTS_MSK) != 0; }
            set { _data2 = (value == false) ? (_data2 & ~(AT_DT2_MTS_MSK)) : (_data2 | (AT_DT2_MTS_MSK)); }
        }

        /// <summary>
        /// 1(TRUE) :unmask
        /// 0(FALSE):mask
        /// </summary>
        public bool IsHoldMask
        {
            // Reads true only when both bits 20 and 21 are set, e.g. _data2 with just bit 20
            // (0x100000) reads false; the setter sets or clears the pair together.
            get { return (_data2 & CtrlHoldMaskRawMask) == CtrlHoldMaskRawMask; }
            set { _data2 = (value == false) ? (_data2 & ~(CtrlHoldMaskRawMask)) : (_data2 | (CtrlHoldMaskRawMask)); }
        }

        /// <summary>
        /// 1(TRUE) :unmask
        /// 0(FALSE):mask
        /// </summary>
        public bool IsResumeMask
        {
            // Single-bit form of the pair test used for the hold mask.
            get { return (_data2 & CtrlResumeMaskRawMask) == CtrlResumeMaskRawMask; }
            set { _data2 = (value == false) ? (_data2 & ~(CtrlResumeMaskRawMask)) : (_data2 | (CtrlResumeMaskRawMask)); }
        }
    }
}
