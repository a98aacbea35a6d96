using System;

namespace AutotuningModule
{
	/// <summary>
	/// Ramp time derived from a reference speed: the raw value is a rate and the user value is
	/// milliseconds, with SpeedRpm as the numerator.
	/// </summary>
	public class MotionAccDec : MotionSettingItem
	{
		#region Data fields
		private int _speedRpm = 4000;
		#endregion


		#region Properties
		public MotionAccDec()
			: base()
		{
		}

		public int SpeedRpm
		{
			get
			{
				return _speedRpm;
			}
			set
			{
				// A new speed changes the ms-to-rate mapping, so RawCvt, UsrCvt and IsChanged are
				// recomputed although RawVal and UsrVal stay the same.
				if (SetProperty(ref _speedRpm, value, "SpeedRpm"))
				{
					RawCvt = Convert(RawVal);
					UsrCvt = ConvertBack(UsrVal);
					IsChanged = (UsrVal != RawCvt);
				}
			}
		}

		public override int RawVal
		{
			get
			{
				return _rawVal;
			}
			set
			{
				if (SetProperty(ref _rawVal, value, "RawVal"))
				{
					RawCvt = Convert(RawVal);
				}
				UsrVal = RawCvt;
			}
		}

		public override int UsrVal
		{
			get
			{
				return _usrVal;
			}
			set
			{
				if (SetProperty(ref _usrVal, value, "UsrVal"))
				{
					UsrCvt = ConvertBack(UsrVal);
					IsChanged = (UsrVal != RawCvt);
				}
			}
		}
		#endregion

		#region Methods
		protected override int Convert(int raw)
		{
			// Rate to ms: 4000 rpm at raw 4000 gives 1000 ms. A raw value of 0 gives 0.
			if (raw == 0) return 0;
			return (int)Math.Round((double)_speedRpm / (double)raw * 1000.0);
		}
		protected override int ConvertBack(int usr)
		{
			// ms back to rate: 4000 / (1000 / 1000.0) = 4000. A usr of 0 gives 0.
			if (usr == 0) return 0;
			return (int)Math.Round(_speedRpm / (usr / 1000.0));
		}
		#endregion
	}
}
