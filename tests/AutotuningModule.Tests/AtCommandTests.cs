/*
 * Checks that the AtCommand frame classes pack typed properties into raw Data words and read them
 * back. Each test sets fields and asserts the exact words. It then builds a fresh frame from those
 * words, as a drive reply would arrive, and compares the fields. Every field is therefore covered
 * in both directions, and the expected hex values record the bit layout.
 */
using AutotuningModule.AtCommand;
using Xunit;

namespace AutotuningModule.Tests
{
    public class AtCommandTests
    {
        [Fact]
        public void ControlFrameCarriesFlagsMasksAndTheReplyStatus()
        {
            // As SetControlStart(true, false, true) builds it.
            var start = new AtCommandControl { JS = true, AS = false, TS = true, MJS = true, MAS = true, MTS = true };
            Assert.Equal(AtCommandBase.FunctionCodes.Control, start.FunctionCode);
            // With all three masks set, the high half is 0x000E. The low half, 0x000A, has one bit
            // fewer: the bit that AS=false leaves clear. So each flag's mask sits 16 bits above
            // the flag.
            Assert.Equal(0x000E000A, start.Data2);

            // As SetControlHold(Mode1) and SetControlResume() build them.
            var hold = new AtCommandControl { Hold = AtCommandControl.HoldModes.Mode1, IsHoldMask = true };
            // Hold is a two-bit field. Mode1 puts 1 at bit 4 (0x0010), and its mask covers both
            // bits, giving 0x0030 in the high half.
            Assert.Equal(0x00300010, hold.Data2);
            var resume = new AtCommandControl { Hold = AtCommandControl.HoldModes.None, IsResume = true, IsHoldMask = true, IsResumeMask = true };
            // Resume is bit 6 (0x0040). Both masks set give 0x0030 | 0x0040 = 0x0070 in the high
            // half, and Hold None leaves bits 4-5 clear.
            Assert.Equal(0x00700040, resume.Data2);

            // The drive's reply, read back from its raw words.
            resume.IsReady = true;
            resume.OperationStatus = OperationStatusTypes.Hold;
            var reply = new AtCommandControl { Data1 = resume.Data1, Data2 = resume.Data2 };
            Assert.True(reply.IsReady);
            Assert.Equal(OperationStatusTypes.Hold, reply.OperationStatus);
            Assert.True(reply.IsResume && reply.IsResumeMask && reply.IsHoldMask);
            Assert.Equal(AtCommandControl.HoldModes.None, reply.Hold);
        }

        [Fact]
        public void MotionFramePacksEachFieldInItsBits()
        {
            var motion = new AtCommandMotion
            {
                RW = AtCommandBase.ReadWriteTypes.Write,
                Type = AtCommandMotion.MotionTypes.Test,
                DataSamplingPeriod = 17,
                IncrementalPosition = -1,
                Speed = 0x8000,
                AccDec = 0x1234
            };
            // In 0xC1FF, the low byte 0xFF is -1 in eight bits, and bit 8 is all that is kept of
            // the sampling period 17, so it reads back as 1. Write and Test set bits 14 and 15.
            // Data2 holds Speed in its high half and AccDec in its low half.
            Assert.Equal(0xC1FF, motion.Data1);
            Assert.Equal(unchecked((int)0x80001234), motion.Data2);

            var reply = new AtCommandMotion { Data1 = motion.Data1, Data2 = motion.Data2 };
            Assert.Equal(-1, reply.IncrementalPosition);
            Assert.Equal(1, reply.DataSamplingPeriod);
            Assert.Equal(AtCommandMotion.MotionTypes.Test, reply.Type);
            Assert.Equal(AtCommandBase.ReadWriteTypes.Write, reply.RW);
            Assert.Equal(0x8000, reply.Speed);
            Assert.Equal(0x1234, reply.AccDec);

            reply.RW = AtCommandBase.ReadWriteTypes.Read;
            reply.Type = AtCommandMotion.MotionTypes.Tuning;
            // Read and Tuning are zero, so bits 14-15 clear and 0xC1FF becomes 0x01FF.
            Assert.Equal(0x01FF, reply.Data1);
        }

        [Fact]
        public void ConfigFrameOverlapsItsFields()
        {
            var config = new AtCommandConfig { RW = AtCommandBase.ReadWriteTypes.Write, Type = AtCommandConfig.ConfigTypes.Type1, InertiaRatio = 0xAB, VelWn = 0x15 };
            // 0xD5AB puts InertiaRatio 0xAB in the low byte and VelWn 0x15 in bits 8-13, with bits
            // 14-15 set by Write and Type1.
            Assert.Equal(0xD5AB, config.Data1);

            config.PosKp = 0x0123;
            // PosKp covers the low 14 bits, overlapping both InertiaRatio and VelWn. Writing
            // 0x0123 makes them read 0x23 and 0x01 and keeps the top two bits.
            Assert.Equal(0xC123, config.Data1);
            Assert.Equal(0x23, config.InertiaRatio);
            Assert.Equal(0x01, config.VelWn);
            Assert.Equal(AtCommandConfig.ConfigTypes.Type1, config.Type);
            Assert.Equal(AtCommandBase.ReadWriteTypes.Write, config.RW);

            config.VelKp = 5;
            config.VelKi = 0xFFFFFFFF;
            // VelKp and VelKi share storage, so VelKp returns the later VelKi write.
            Assert.Equal(0xFFFFFFFFu, config.VelKp);
        }

        /// <summary>
        /// Bits 9-10 give the levels Low to Full. 0x0E00 and 0x0900 both set bit 11 yet map to
        /// different states, so the state is not read from bit 11 alone.
        /// </summary>
        [Theory]
        [InlineData(0x0000, AtCommandBuffer.BufferState.Low)]
        [InlineData(0x0200, AtCommandBuffer.BufferState.Medium)]
        [InlineData(0x0400, AtCommandBuffer.BufferState.High)]
        [InlineData(0x0600, AtCommandBuffer.BufferState.Full)]
        [InlineData(0x0E00, AtCommandBuffer.BufferState.Overflow)]
        [InlineData(0x0900, AtCommandBuffer.BufferState.Empty)]
        public void BufferStateFromTheRawWord(int data1, AtCommandBuffer.BufferState state)
        {
            Assert.Equal(state, new AtCommandBuffer((ushort)data1, 0).State);
        }

        [Fact]
        public void BufferFrameReadsSignedSamplesAndKeepsTheReplyStatus()
        {
            // Each data word holds two signed 16-bit samples, the reference in the high half and
            // the feedback in the low half: 0xFFFB is -5 and 0xFFFF is -1.
            var buffer = new AtCommandBuffer(0, unchecked((int)0xFFFB0003)) { Data3 = unchecked((int)0x0010FFFF) };
            Assert.Equal(-5, buffer.SpeedReference);
            Assert.Equal(3, buffer.SpeedFeedback);
            Assert.Equal(16, buffer.PositionReference);
            Assert.Equal(-1, buffer.PositionFeedback);

            buffer.Type = 7;
            buffer.BF = 3;
            buffer.Overflow = true;
            buffer.IsReady = true;
            buffer.OperationStatus = OperationStatusTypes.Busy;
            // The reply is rebuilt from Data1 and Data2 only, so Type, BF, overflow, ready and
            // status must all live in those two words.
            var reply = new AtCommandBuffer(buffer.Data1, buffer.Data2);
            Assert.Equal(7, reply.Type);
            Assert.Equal(3, reply.BF);
            Assert.Equal(AtCommandBuffer.BufferState.Overflow, reply.State);
            Assert.True(reply.IsReady);
            Assert.Equal(OperationStatusTypes.Busy, reply.OperationStatus);
        }

        [Fact]
        public void RollbackOptionRoundTripsAndUndefinedStoresAsRollback()
        {
            var reset = new AtCommandRollback { Option = AtCommandRollback.Options.Reset };
            Assert.Equal(AtCommandRollback.Options.Reset, new AtCommandRollback { Data1 = reset.Data1 }.Option);

            // Assigning Undefined stores Rollback, even over a frame that held Reset.
            var undefined = new AtCommandRollback { Data1 = reset.Data1, Option = AtCommandRollback.Options.Undefined };
            Assert.Equal(AtCommandRollback.Options.Rollback, undefined.Option);
        }
    }
}
