/*
 * Holds the editable tuning values, each a ControlValue that pairs the value read from the device
 * (RawValue) with the value being edited (Display) and its bounds, plus a tick spacing per value
 * derived from the static limits. Device values come in through the Set…Value methods, which for
 * PosKp, VelKp and VelKi also narrow the bounds around that value. Edits go to Display, and
 * IsChanged reports whether PosKp, VelWn, VelKp or VelKi differs from its device value. The
 * Restore methods copy RawValue back into Display to drop edits, and ManualCommand restores one of
 * two groups depending on a bool argument.
 */
using System.Windows.Input;

namespace AutotuningModule
{
	public class AtConfigData : NotityPropertyBase
	{
		#region Data
		/// <summary>
		/// Fine spacing splits a range into 10 ticks and coarse spacing into 5; dividing by a
		/// double keeps the fraction.
		/// </summary>
		private static readonly double FineTickCount = 10.0;
		private static readonly double CoarseTickCount = 5.0;

		public static string InertiaRatioName = "Inertia Ratio";
		public static string InertiaRatioUnit = "";
		public static readonly int InertiaRatioMin = 10;
		public static readonly int InertiaRatioMax = 200;
		public static readonly int InertiaRatioDef = 0;

		public static string PosKpName = "Pos Kp";
		public static readonly ushort PosKpMin = 0;
		public static readonly ushort PosKpMax = 16383;
		public static readonly ushort PosKpDef = 0;
		public static string PosKpUnit = "";

		public static string VelWnName = "";
		public static readonly byte VelWnMin = 1;
		public static readonly byte VelWnMax = 63;
		public static readonly byte VelWnDef = 20;
		public static string VelWnUnit = "rad/s";

		public static string VelKpName = "Vel Kp";
		public static readonly uint VelKpMin = 0;
		public static readonly uint VelKpMax = 0xFFFFFFFF;
		public static readonly uint VelKpDef = 0;
		public static string VelKpUnit = "";

		public static string VelKiName = "Vel Ki";
		public static readonly uint VelKiMin = 0;
		public static readonly uint VelKiMax = 0xFFFFFFFF;
		public static readonly uint VelKiDef = 0;
		public static string VelKiUnit = "";
		#endregion


		#region Properties
		/// <summary>
		/// Computed once from the static limits: (200 - 10 + 1) / 10.0 = 19.1. Later changes to
		/// InertiaRatio's Minimum or Maximum do not update it.
		/// </summary>
		double _inertiaRatioTickFrequency = (AtConfigData.InertiaRatioMax - AtConfigData.InertiaRatioMin + 1) / FineTickCount;
		public double InertiaRatioTickFrequency
		{
			get
			{
				return _inertiaRatioTickFrequency;
			}
			private set
			{
				SetProperty(ref _inertiaRatioTickFrequency, value, "InertiaRatioTickFrequency");
			}
		}
		public ControlValue<int> InertiaRatio { get; set; } = new ControlValue<int>(InertiaRatioDef, InertiaRatioMin, InertiaRatioMax);

		/// <summary>
		/// The ushort limits are promoted to int before subtracting, so (16383 - 0 + 1) / 5.0 =
		/// 3276.8; narrowing PosKp's bounds later leaves this spacing unchanged.
		/// </summary>
		double _posKpTickFrequency = (AtConfigData.PosKpMax - AtConfigData.PosKpMin + 1) / CoarseTickCount;
		public double PosKpTickFrequency
		{
			get
			{
				return _posKpTickFrequency;
			}
			set
			{
				SetProperty(ref _posKpTickFrequency, value, "PosKpTickFrequency");
			}
		}
		public ControlValue<ushort> PosKp { get; set; } = new ControlValue<ushort>(PosKpDef, PosKpMin, PosKpMax);

		/// <summary>
		/// (63 - 1 + 1) / 10.0 = 6.3.
		/// </summary>
		double _velWnTickFrequency = (AtConfigData.VelWnMax - AtConfigData.VelWnMin + 1) / FineTickCount;
		public double VelWnTickFrequency
		{
			get
			{
				return _velWnTickFrequency;
			}
			set
			{
				SetProperty(ref _velWnTickFrequency, value, "VelWnTickFrequency");
			}
		}
		public ControlValue<byte> VelWn { get; set; } = new ControlValue<byte>(VelWnDef, VelWnMin, VelWnMax);

		/// <summary>
		/// Adding 1.0 makes the sum a double; with an integer 1 the uint sum 0xFFFFFFFF + 1 would
		/// wrap to 0. Here it gives 4294967296 / 5.0 = 858993459.2.
		/// </summary>
		double _velKpTickFrequency = (AtConfigData.VelKpMax - AtConfigData.VelKpMin + 1.0) / CoarseTickCount;
		public double VelKpTickFrequency
		{
			get
			{
				return _velKpTickFrequency;
			}
			set
			{
				SetProperty(ref _velKpTickFrequency, value, "VelKpTickFrequency");
			}
		}
		public ControlValue<uint> VelKp { get; set; } = new ControlValue<uint>(VelKpDef, VelKpMin, VelKpMax);

		/// <summary>
		/// Same derivation as VelKp, giving 858993459.2.
		/// </summary>
		double _velKiTickFrequency = (AtConfigData.VelKiMax - AtConfigData.VelKiMin + 1.0) / CoarseTickCount;
		public double VelKiTickFrequency
		{
			get
			{
				return _velKiTickFrequency;
			}
			set
			{
				SetProperty(ref _velKiTickFrequency, value, "VelKiTickFrequency");
			}
		}
		public ControlValue<uint> VelKi { get; set; } = new ControlValue<uint>(VelKiDef, VelKiMin, VelKiMax);

		/// <summary>
		/// The non-short-circuit | reads every listed IsChanged; InertiaRatio is not part of the
		/// check.
		/// </summary>
		public bool IsChanged { get { return (PosKp.IsChanged | VelWn.IsChanged | VelKp.IsChanged | VelKi.IsChanged); } }

		bool _bManual;
		public bool IsManual
		{
			get
			{
				return _bManual;
			}
			set
			{
				SetProperty(ref _bManual, value, "IsManual");
			}
		}

		ICommand _manualCommand;
		public ICommand ManualCommand
		{
			get
			{
				if (_manualCommand == null)
				{
					// Created on first read and reused afterwards; its can-execute check reads
					// canExecute, which starts as true.
					_manualCommand = new RelayCommand(
						param => ManualAction(param),
						param => this.canExecute
					);
				}
				return _manualCommand;
			}
		}

		bool canExecute = true;

		private void ManualAction(object parameter)
		{
			// The parameter must be a boxed bool: another type throws InvalidCastException and
			// null throws NullReferenceException. true restores VelWn and InertiaRatio, false
			// restores PosKp, VelKp and VelKi.
			bool toggle = (bool)parameter;
			if (toggle)
			{
				RestoreVelWn();
				RestoreInertiaRatio();
			}
			else
			{
				RestorePosKp();
				RestoreVelKp();
				RestoreVelKi();
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Drops every pending edit by copying each RawValue back into its Display, which clears
		/// each IsChanged.
		/// </summary>
		public void Restore()
		{
			RestoreInertiaRatio();
			RestorePosKp();
			RestoreVelWn();
			RestoreVelKp();
			RestoreVelKi();
		}
		public void RestoreInertiaRatio()
		{
			InertiaRatio.Display = InertiaRatio.RawValue;
		}
		public void RestorePosKp()
		{
			if (PosKp.IsChanged)
			{
				PosKp.Display = PosKp.RawValue;
			}
		}
		public void RestoreVelWn()
		{
			if (VelWn.IsChanged)
			{
				VelWn.Display = VelWn.RawValue;
			}
		}
		public void RestoreVelKp()
		{
			if (VelKp.IsChanged)
			{
				VelKp.Display = VelKp.RawValue;
			}
		}
		public void RestoreVelKi()
		{
			if (VelKi.IsChanged)
			{
				VelKi.Display = VelKi.RawValue;
			}
		}

		public void SetInertiaRatioValue(int value, bool withDisplay = false)
		{
			// RawValue is set first: with withDisplay false, Display keeps the old edit and
			// IsChanged turns true when the two differ; with withDisplay true the following
			// Display write makes them equal again.
			InertiaRatio.RawValue = value;
			if (withDisplay) InertiaRatio.Display = value;
		}
		public void SetPosKpValue(ushort value, bool withDisplay = false)
		{
			PosKp.RawValue = value;
			// Bounds become 90% to 110% of the new value, truncated toward zero: 1000 gives
			// Minimum 900 and Maximum 1100, 15 gives 13 and 16, and 0 gives 0 and 0.
			PosKp.Maximum = (ushort)(PosKp.RawValue * 1.1);
			PosKp.Minimum = (ushort)(PosKp.RawValue * 0.9);
			if (withDisplay) PosKp.Display = value;
		}
		public void SetVelWnValue(byte value, bool withDisplay = false)
		{
			VelWn.RawValue = value;
			if (withDisplay) VelWn.Display = value;
		}
		public void SetVelKpValue(uint value, bool withDisplay = false)
		{
			VelKp.RawValue = value;
			// Same narrowing as PosKp, computed in double and cast back to uint.
			VelKp.Maximum = (uint)(VelKp.RawValue * 1.1);
			VelKp.Minimum = (uint)(VelKp.RawValue * 0.9);
			if (withDisplay) VelKp.Display = value;
		}
		public void SetVelKiValue(uint value, bool withDisplay = false)
		{
			VelKi.RawValue = value;
			VelKi.Maximum = (uint)(VelKi.RawValue * 1.1);
			VelKi.Minimum = (uint)(VelKi.RawValue * 0.9);
			if (withDisplay) VelKi.Display = value;
		}
		#endregion
	}
}
