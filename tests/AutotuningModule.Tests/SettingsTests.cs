/*
 * Checks the settings models. AtMotionData converts user units to drive values and tracks edits
 * against the drive's values. AtConfigData bounds gain sliders around the drive's value, reports
 * unsent edits and restores groups of values through ManualCommand.
 */
using Xunit;

namespace AutotuningModule.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SpeedEditMovesTheRampConversion()
        {
            var data = new AtMotionData();
            Assert.Equal(1000, data.AccMotionItem.UsrVal);

            // A speed edit flows into the acceleration item: 500000 converts to 3000, which
            // becomes the ramp's SpeedRpm and its converted value.
            data.SpdMotionItem.UsrVal = 500000;
            Assert.Equal(3000, data.SpdMotionItem.UsrCvt);
            Assert.Equal(3000, data.AccMotionItem.SpeedRpm);
            Assert.Equal(3000, data.AccMotionItem.UsrCvt);
        }

        [Fact]
        public void ReferenceRevolutionRescalesTheUserLimits()
        {
            var data = new AtMotionData();
            Assert.Equal(127000, data.PosMotionItem.UsrMax);

            // Doubling the revolution doubles the position limit from 127000 to 254000. The speed
            // limit 1333333 matches 4000 × 20000 / 60 with the fraction dropped.
            data.SetReferenceRevolution(20000);
            Assert.Equal(254000, data.PosMotionItem.UsrMax);
            Assert.Equal(-256000, data.PosMotionItem.UsrMin);
            Assert.Equal(1333333, data.SpdMotionItem.UsrMax);
        }

        [Fact]
        public void MotionEditIsAChangeUntilItMatchesTheDrive()
        {
            var data = new AtMotionData();
            Assert.False(data.IsChanged);

            data.PosMotionItem.UsrVal = 6000;
            Assert.True(data.IsChanged);
            Assert.Equal(6, data.PosMotionItem.UsrCvt);

            // IsChanged compares against the drive's value, so returning to 5000 clears it.
            data.PosMotionItem.UsrVal = 5000;
            Assert.False(data.IsChanged);
        }

        [Fact]
        public void DriveGainNarrowsItsSliderAndEditsAreChanges()
        {
            var config = new AtConfigData();
            Assert.Equal(4294967296 / 5.0, config.VelKpTickFrequency);
            Assert.Equal(4294967296 / 5.0, config.VelKiTickFrequency);
            // With true, the value also sets the slider to 1000 ± 10%, that is 900 to 1100, and
            // counts as unchanged.
            config.SetPosKpValue(1000, true);
            Assert.Equal(900, config.PosKp.Minimum);
            Assert.Equal(1100, config.PosKp.Maximum);
            Assert.False(config.IsChanged);

            config.PosKp.Display = 1050;
            Assert.True(config.IsChanged);

            // Storing 1050 matches the displayed 1050, so nothing is pending.
            config.SetPosKpValue(1050);
            Assert.False(config.IsChanged);
        }

        [Fact]
        public void ManualCommandRestoresItsOwnGroup()
        {
            var config = new AtConfigData();
            config.SetVelWnValue(20, true);
            config.SetVelKpValue(4000, true);
            config.SetInertiaRatioValue(120, true);

            config.VelWn.Display = 30;
            config.VelKp.Display = 4200;
            config.InertiaRatio.Display = 150;

            // Execute(false) restores only VelKp to its stored 4000. Execute(true) restores VelWn
            // and InertiaRatio and leaves VelKp.
            config.ManualCommand.Execute(false);
            Assert.Equal(4000u, config.VelKp.Display);
            Assert.Equal(30, config.VelWn.Display);
            Assert.Equal(150, config.InertiaRatio.Display);

            config.VelKp.Display = 4200;
            config.ManualCommand.Execute(true);
            Assert.Equal(20, config.VelWn.Display);
            Assert.Equal(120, config.InertiaRatio.Display);
            Assert.Equal(4200u, config.VelKp.Display);
        }
    }
}
