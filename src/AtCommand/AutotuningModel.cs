/*
 * Defines the operation status codes and the sampling period codes used by the motion command's
 * 4-bit period field.
 */
using System.ComponentModel;

namespace AutotuningModule.AtCommand
{
    public enum OperationStatusTypes
    {
        Idle = 0,
        Busy = 1,
        Hold = 2,
        Error = 3
    }

    /// <summary>
    /// Each code doubles the previous period, 0.4 ms times 2 to the code: Period3 is 0.4 × 8 = 3.2
    /// ms. The Description text is the display label.
    /// </summary>
    public enum DataSamplingPeriodTypes : byte
    {
        [Browsable(false)]
        [Description("0.4㎳")]
        Period0 = 0,
        /// <summary>
        /// Browsable is true for Period1 to Period4 only, so lists honoring the attribute offer 0.8
        /// to 6.4 ms.
        /// </summary>
        [Browsable(true)]
        [Description("0.8㎳")]
        Period1 = 1,
        [Browsable(true)]
        [Description("1.6㎳")]
        Period2 = 2,
        [Browsable(true)]
        [Description("3.2㎳")]
        Period3 = 3,
        [Browsable(true)]
        [Description("6.4㎳")]
        Period4 = 4,
        [Browsable(false)]
        [Description("12.8㎳")]
        Period5 = 5,
        [Browsable(false)]
        [Description("25.6㎳")]
        Period6 = 6,
        [Browsable(false)]
        [Description("51.2㎳")]
        Period7 = 7,
        [Browsable(false)]
        [Description("102.4㎳")]
        Period8 = 8,
        [Browsable(false)]
        [Description("204.8㎳")]
        Period9 = 9,
        [Browsable(false)]
        [Description("409.6㎳")]
        Period10 = 10,
        [Browsable(false)]
        [Description("819.2㎳")]
        Period11 = 11,
        [Browsable(false)]
        [Description("1638.4㎳")]
        Period12 = 12,
        [Browsable(false)]
        [Description("3276.8㎳")]
        Period13 = 13,
        [Browsable(false)]
        [Description("6553.6㎳")]
        Period14 = 14,
        [Browsable(false)]
        [Description("13107.2㎳")]
        Period15 = 15,
        /// <summary>
        /// 255 lies outside the 4-bit field and is stored as 15 if written to
        /// AtCommandMotion.DataSamplingPeriod.
        /// </summary>
        [Browsable(false)]
        [Description("Undefined")]
        Undefined = 255
    }
}
