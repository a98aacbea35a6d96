/*
 * Builds the position, speed and acceleration motion items with fixed starting ranges and links
 * them, so each change of the speed item's UsrCvt becomes the acceleration item's SpeedRpm.
 * IsChanged is true if any of the three has an edit pending.
 */
using System.ComponentModel;

namespace AutotuningModule
{
	public class AtMotionData : NotityPropertyBase
	{
		#region Properties
		public MotionIncrementalPosition PosMotionItem { get; private set; }
		public MotionSpeed SpdMotionItem { get; private set; }
		public MotionAccDec AccMotionItem { get; private set; }
		#endregion

		#region Methods
		public AtMotionData()
		{
			PosMotionItem = new MotionIncrementalPosition
			{
				Name = "Inc Pos",
				Description = "[pulse]",
				ReferenceRevolution = 10000,
				RawMultiple = 1,
				RawMaxMultiple = 127.0,
				RawMinMultiple = -128.0,
				RawVal = 5,
				RawMax = 127,
				RawMin = -128
			};

			// Initializers run in order: RawMultiple and the two multiples give RawMax 40000 and
			// RawMin 800, which the inverse conversion maps to UsrMax 100 and UsrMin 5000; the
			// explicit UsrMax and UsrMin that follow put them back in ascending order. RawVal 4000
			// gives UsrVal 1000.
			AccMotionItem = new MotionAccDec
			{
				Name = "Acc/Dec",
				Description = "[ms]",
				ReferenceRevolution = 10000,
				RawMultiple = 4000,
				RawMaxMultiple = 10.0,
				RawMinMultiple = 0.2,
				RawVal = 4000,
				RawMax = 40000,
				RawMin = 800,
				UsrVal = 1000,
				UsrMax = 5000,
				UsrMin = 100
			};

			SpdMotionItem = new MotionSpeed
			{
				Name = "Speed",
				Description = "[pulse/s]",
				ReferenceRevolution = 10000,
				RawMultiple = 4000,
				RawMaxMultiple = 1.0,
				RawMinMultiple = 0.1,
				RawVal = 2400,
				RawMax = 4000,
				RawMin = 400
			};

			// Subscribed after the initializers, so conversions during construction do not reach
			// AccMotionItem, which keeps its default SpeedRpm of 4000.
			SpdMotionItem.UsrCvtChanged += SpdMotionItem_UsrCvtChanged;
		}

		~AtMotionData()
		{
			SpdMotionItem.UsrCvtChanged -= SpdMotionItem_UsrCvtChanged;
		}

		public bool IsChanged { get { return (PosMotionItem.IsChanged || SpdMotionItem.IsChanged || AccMotionItem.IsChanged); } }

		void SpdMotionItem_UsrCvtChanged(int value)
		{
			AccMotionItem.SpeedRpm = value;
		}

		public void SetMultipleBase(int value)
		{
			// Position's range stays 127 to -128; speed gets RawMax = value and RawMin = value ×
			// 0.1, so 3000 gives 3000 and 300.
			PosMotionItem.RawMultiple = 1;
			SpdMotionItem.RawMultiple = value;
		}

		public void SetReferenceRevolution(int value)
		{
			// Position and speed recompute UsrMin and UsrMax when the value changes; MotionAccDec
			// keeps the base setter, which only stores it.
			PosMotionItem.ReferenceRevolution = value;
			SpdMotionItem.ReferenceRevolution = value;
			AccMotionItem.ReferenceRevolution = value;
		}
		#endregion
	}
}
