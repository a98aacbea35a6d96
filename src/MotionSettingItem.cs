/*
 * Models one motion setting held both as a raw value and as a user value in converted units, with
 * ranges that cascade through property setters. RawMultiple times RawMaxMultiple or RawMinMultiple
 * gives RawMax and RawMin. Each of those recomputes RawTickFrequency and, through Convert, UsrMax
 * or UsrMin, which in turn recompute UsrTickFrequency. RawCvt holds the raw value in user units,
 * and IsChanged means UsrVal differs from it. Subclasses override Convert and ConvertBack and wire
 * RawVal to update RawCvt and UsrVal, and UsrVal to update UsrCvt, whose changes go out through
 * UsrCvtChanged.
 */
using System;
using System.ComponentModel;

namespace AutotuningModule
{
	public class MotionSettingItem : NotityPropertyBase
	{
		#region Data fields
		/// <summary>
		/// Listeners receive the new UsrCvt value, and only when it actually changes.
		/// </summary>
		public delegate void UsrCvtChangedEventHandler(int value);
		public event UsrCvtChangedEventHandler UsrCvtChanged;

		protected string _name = string.Empty;
		protected string _desc = string.Empty;
		protected int _referenceRevolution = 10000;

		protected bool _changed;
		protected int _rawCvt;
		protected int _rawMax;
		protected int _rawMin;
		protected int _rawMultiple = 1;
		protected double _rawMaxMultiple = 1.0;
		protected double _rawMinMultiple = -1.0;
		protected int _rawVal;
		protected double _rawTickFrequency = 1.0;
		protected int _usrCvt;
		protected int _usrMax;
		protected int _usrMin;
		protected int _usrVal;
		protected double _usrTickFrequency = 1.0;
		#endregion


		#region Properties
		public MotionSettingItem()
		{
		}

		public virtual string Name
		{
			get
			{
				return _name;
			}
			set
			{
				SetProperty(ref _name, value, "Name");
			}
		}

		public virtual string Description
		{
			get
			{
				return _desc;
			}
			set
			{
				SetProperty(ref _desc, value, "Description");
			}
		}

		public virtual int ReferenceRevolution
		{
			get
			{
				return _referenceRevolution;
			}
			set
			{
				SetProperty(ref _referenceRevolution, value, "ReferenceRevolution");
			}
		}

		public virtual bool IsChanged
		{
			get
			{
				return _changed;
			}
			set
			{
				SetProperty(ref _changed, value, "IsChanged");
			}
		}

		public virtual int RawCvt
		{
			get
			{
				return _rawCvt;
			}
			set
			{
				if (SetProperty(ref _rawCvt, value, "RawCvt"))
				{
					IsChanged = (UsrVal != RawCvt);
				}
			}
		}

		public virtual int RawMax
		{
			get
			{
				return _rawMax;
			}
			set
			{
				if (SetProperty(ref _rawMax, value, "RawMax"))
				{
					SetRawTickFrequency();
					SetUsrMax();
				}
			}
		}

		public virtual int RawMin
		{
			get
			{
				return _rawMin;
			}
			set
			{
				if (SetProperty(ref _rawMin, value, "RawMin"))
				{
					SetRawTickFrequency();
					SetUsrMin();
				}
			}
		}

		public virtual int RawVal
		{
			get
			{
				return _rawVal;
			}
			set
			{
				// Stores only; subclasses override this to refresh RawCvt and UsrVal.
				SetProperty(ref _rawVal, value, "RawVal");
			}
		}

		public virtual int RawMultiple
		{
			get
			{
				return _rawMultiple;
			}
			set
			{
				// Max is recomputed before Min, and each runs its own cascade into the user limits
				// and tick spacings.
				if (SetProperty(ref _rawMultiple, value, "RawMultiple"))
				{
					SetRawMax();
					SetRawMin();
				}
			}
		}
		public virtual double RawMaxMultiple
		{
			get
			{
				return _rawMaxMultiple;
			}
			set
			{
				if (SetProperty(ref _rawMaxMultiple, value, "RawMaxMultiple"))
				{
					SetRawMax();
				}
			}
		}
		public virtual double RawMinMultiple
		{
			get
			{
				return _rawMinMultiple;
			}
			set
			{
				if (SetProperty(ref _rawMinMultiple, value, "RawMinMultiple"))
				{
					SetRawMin();
				}
			}
		}
		public virtual double RawTickFrequency
		{
			get
			{
				return _rawTickFrequency;
			}
			set
			{
				SetProperty(ref _rawTickFrequency, value, "RawTickFrequency");
			}
		}

		public virtual int UsrCvt
		{
			get
			{
				return _usrCvt;
			}
			set
			{
				if (SetProperty(ref _usrCvt, value, "UsrCvt"))
				{
					if (null != UsrCvtChanged)
						UsrCvtChanged(value);
				}
			}
		}

		public virtual int UsrMax
		{
			get
			{
				return _usrMax;
			}
			set
			{
				if (SetProperty(ref _usrMax, value, "UsrMax"))
				{
					SetUsrTickFrequency();
				}
			}
		}

		public virtual int UsrMin
		{
			get
			{
				return _usrMin;
			}
			set
			{
				if (SetProperty(ref _usrMin, value, "UsrMin"))
				{
					SetUsrTickFrequency();
				}
			}
		}

		public virtual int UsrVal
		{
			get
			{
				return _usrVal;
			}
			set
			{
				if (SetProperty(ref _usrVal, value, "UsrVal"))
				{
					IsChanged = (UsrVal != RawCvt);
				}
			}
		}

		public virtual double UsrTickFrequency
		{
			get
			{
				return _usrTickFrequency;
			}
			set
			{
				SetProperty(ref _usrTickFrequency, value, "UsrTickFrequency");
			}
		}
		#endregion


		#region Methods
		protected virtual int Convert(int raw)
		{
			// A plain integer multiply: raw 3 at 10000 gives 30000. ConvertBack divides and
			// truncates toward zero.
			return raw * ReferenceRevolution;
		}
		protected virtual int ConvertBack(int usr)
		{
			return (int)((double)usr / (double)ReferenceRevolution);
		}
		protected void SetRawMax()
		{
			// The cast truncates toward zero: 4000 × 0.2 = 800, and 15 × 0.1 = 1.5 becomes 1.
			RawMax = (int)(RawMultiple * RawMaxMultiple);
		}
		protected void SetRawMin()
		{
			RawMin = (int)(RawMultiple * RawMinMultiple);
		}
		protected virtual void SetRawTickFrequency()
		{
			// The integer division happens before the result becomes a double: RawMax 127 and
			// RawMin -128 give 256 / 5 = 51, not 51.2.
			RawTickFrequency = (RawMax - RawMin + 1) / 5;
		}
		protected virtual void SetUsrMax()
		{
			UsrMax = Convert(RawMax);
		}
		protected virtual void SetUsrMin()
		{
			UsrMin = Convert(RawMin);
		}
		protected virtual void SetUsrTickFrequency()
		{
			// The same integer division applies to the user range.
			UsrTickFrequency = (UsrMax - UsrMin + 1) / 5;
		}
		#endregion
	}
}
