/*
 * Converts raw position values to user units by raw × ReferenceRevolution / 10, rounded, and back
 * by the inverse: raw 5 at 10000 gives 5000, and 5000 gives back 5. Changing ReferenceRevolution
 * recomputes UsrMin, then UsrMax, from the raw limits.
 */
using System;

namespace AutotuningModule
{
	public class MotionIncrementalPosition : MotionSettingItem
	{
		#region Properties
		public MotionIncrementalPosition()
			: base()
		{
		}

		public override int ReferenceRevolution
		{
			get
			{
				return _referenceRevolution;
			}
			set
			{
				if (SetProperty(ref _referenceRevolution, value, "ReferenceRevolution"))
				{
					SetUsrMin();
					SetUsrMax();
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
				// Runs even when RawVal is unchanged, so assigning the same raw value still
				// overwrites a pending user edit with RawCvt.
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
			return (int)Math.Round((double)raw * (double)ReferenceRevolution / 10.0);
		}
		protected override int ConvertBack(int usr)
		{
			return (int)Math.Round((double)usr / (double)ReferenceRevolution * 10.0);
		}
		protected override void SetUsrMax()
		{
			UsrMax = Convert(RawMax);
		}
		protected override void SetUsrMin()
		{
			UsrMin = Convert(RawMin);
		}
		#endregion
	}
}
