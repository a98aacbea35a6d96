/*
 * Converts speed values between raw and user units through MyUtility's ConvertRpmToPps and
 * ConvertPpsToRpm with ReferenceRevolution, rounding each result to int. It follows the same
 * RawVal and UsrVal wiring as the position item. Each changed UsrCvt goes out through
 * UsrCvtChanged, where AtMotionData feeds it to the acceleration item.
 */
using System;

namespace AutotuningModule
{
	public class MotionSpeed : MotionSettingItem
	{
		#region Properties
		public MotionSpeed()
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
				// Only the user limits are recomputed, UsrMin first; RawCvt and UsrVal are left as
				// they were.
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
			return (int)Math.Round(MyUtility.ConvertRpmToPps(ReferenceRevolution, raw));
		}
		protected override int ConvertBack(int usr)
		{
			return (int)Math.Round(MyUtility.ConvertPpsToRpm(ReferenceRevolution, usr));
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
