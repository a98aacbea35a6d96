/*
 * Pairs a device value (RawValue) with the value being shown or edited (Display), along with
 * Minimum and Maximum bounds that neither setter enforces. Each real change of RawValue or Display
 * recomputes IsChanged as whether the two differ, and every setter raises PropertyChanged through
 * SetProperty.
 */
using System;

namespace AutotuningModule
{
	public class ControlValue<T> : NotityPropertyBase
	{
		#region Data
		private T _display;
		private T _maximum;
		private T _minimum;
		private T _rawValue;

		private bool _changed;
		#endregion


		#region Methods
		public ControlValue()
		{
			this._display = default(T);
			this._maximum = default(T);
			this._minimum = default(T);
			this._rawValue = default(T);
		}

		public ControlValue(T t)
		{
			this._display = t;
			this._maximum = t;
			this._minimum = t;
			this._rawValue = t;
		}

		public ControlValue(T value, T minimum, T maximum)
		{
			this._display = value;
			this._maximum = maximum;
			this._minimum = minimum;
			this._rawValue = value;
		}

		/// <summary>
		/// This is the only constructor that can start with a pending edit; the others set Display
		/// equal to RawValue, leaving IsChanged false.
		/// </summary>
		public ControlValue(T value, T minimum, T maximum, T display)
		{
			this._display = display;
			this._maximum = maximum;
			this._minimum = minimum;
			this._rawValue = value;
			this._changed = (value.Equals(display) == false);
		}
		#endregion

		#region Properties
		public T Display
		{
			get
			{
				return _display;
			}
			set
			{
				if (SetProperty(ref _display, value, "Display"))
				{
					// Equals compares values for value types, so setting Display back to RawValue
					// clears IsChanged.
					IsChanged = !(_display.Equals(_rawValue));
				}
			}
		}

		public T Maximum
		{
			get
			{
				return _maximum;
			}
			set
			{
				SetProperty(ref _maximum, value, "Maximum");
			}
		}

		public T Minimum
		{
			get
			{
				return _minimum;
			}
			set
			{
				SetProperty(ref _minimum, value, "Minimum");
			}
		}

		public T RawValue
		{
			get
			{
				return _rawValue;
			}
			set
			{
				if (SetProperty(ref _rawValue, value, "RawValue"))
				{
					IsChanged = !(_rawValue.Equals(_display));
				}
			}
		}

		public bool IsChanged
		{
			get
			{
				return _changed;
			}
			private set
			{
				SetProperty(ref _changed, value, "IsChanged");
			}
		}
		#endregion
	}
}
