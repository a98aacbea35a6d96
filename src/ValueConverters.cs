/*
 * WPF value converters that turn raw device values into display values for bindings. The
 * tenth-scaling and unit converters turn the edited text back into raw ints. The LED converters
 * map a status or buffer state to a pack URI string for a bullet image and are one-way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace AutotuningModule
{
    /// <summary>
    /// Shows an enum value as its description text from EnumerationManager, and maps the text back
    /// to the enum value on the way back.
    /// </summary>
    [ValueConversion(typeof(AtCommand.DataSamplingPeriodTypes), typeof(String))]
    public class DataSamplingPeriodTypesToDescConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string sType = EnumerationManager.GetDescription(typeof(AtCommand.DataSamplingPeriodTypes), (Enum)value, true);
            // A null description is shown as the literal text "Undefined".
            return (sType == null) ? "Undefined" : sType;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return EnumerationManager.GetValue(typeof(AtCommand.DataSamplingPeriodTypes), (string)value, true);
        }
    }




    /// <summary>
    /// Shows an int stored in tenths as a decimal: 125 becomes 12.5.
    /// </summary>
    [ValueConversion(typeof(int), typeof(double))]
    public class IntToDoubleMultiple_01_Converter : IValueConverter
    {
        #region IValueConverter 멤버

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int v;

            // Parses the value's text, so anything whose ToString is an integer is accepted.
            // Otherwise it returns the int 0, not a double.
            if (!int.TryParse(value.ToString(), out v))
                return 0;

            return v / 10.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double v;

            // Text that is not a number goes back unchanged; 12.5 becomes 125.0, returned as a
            // double.
            if (!double.TryParse(value.ToString(), out v))
                return value;

            return v * 10.0;
        }
        #endregion
    }

    /// <summary>
    /// Same tenths scaling for a byte: 25 becomes 2.5, read by parsing the value's text.
    /// </summary>
    [ValueConversion(typeof(byte), typeof(double))]
    public class ByteToDoubleMultiple_01_Converter : IValueConverter
    {
        #region IValueConverter 멤버

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int v;

            if (!int.TryParse(value.ToString(), out v))
                return 0;

            return v / 10.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double v;

            if (!double.TryParse(value.ToString(), out v))
                return value;

            return v * 10.0;
        }
        #endregion
    }

    /// <summary>
    /// Busy and Hold show green, Error shows red, and every other status shows white.
    /// </summary>
    [ValueConversion(typeof(AtCommand.OperationStatusTypes), typeof(System.Windows.Media.ImageSource))]
    public class AtStatusToLedImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            AtCommand.OperationStatusTypes status = (AtCommand.OperationStatusTypes)value;

            if(status == AtCommand.OperationStatusTypes.Busy || status == AtCommand.OperationStatusTypes.Hold)            
                return "pack://application:,,,/AutotuningModule;component/Images/bullet_green.png";
            else
            if(status == AtCommand.OperationStatusTypes.Error)
                return "pack://application:,,,/AutotuningModule;component/Images/bullet_red.png";
            else
                return "pack://application:,,,/AutotuningModule;component/Images/bullet_white.png";
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // There is no reverse mapping, so this must only be bound one-way.
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Empty shows white, Overflow shows red, and every other state shows green.
    /// </summary>
    [ValueConversion(typeof(AtCommand.AtCommandBuffer.BufferState), typeof(System.Windows.Media.ImageSource))]
    public class AtBufferStateToLedImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            AtCommand.AtCommandBuffer.BufferState state = (AtCommand.AtCommandBuffer.BufferState)value;

            if (state == AtCommand.AtCommandBuffer.BufferState.Empty)
                return "pack://application:,,,/AutotuningModule;component/Images/bullet_white.png";
            else if (state == AtCommand.AtCommandBuffer.BufferState.Overflow)
                return "pack://application:,,,/AutotuningModule;component/Images/bullet_red.png";
            else
                return "pack://application:,,,/AutotuningModule;component/Images/bullet_green.png";
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }        
    }

    /// <summary>
    /// Turns a position in tenths of a revolution into pulses, with the pulses per revolution
    /// passed as a boxed int in ConverterParameter, as ConverterBindableParameter can supply.
    /// </summary>
    [ValueConversion(typeof(int), typeof(string))]
    public class IncrementalPositionRevolutionToPulseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double dValue = ((int)value) / 10.0;
            double dReferenceRevolution = (int)parameter;
            // Example: value 25 and parameter 10000 give 2.5 × 10000 = 25000, formatted with no
            // decimals as "25000".
            return (dReferenceRevolution * dValue).ToString("F0");
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double dValue;
            if (!double.TryParse((string)value, out dValue))
                return value;
            double dReferenceRevolution = (int)parameter;
            // Example: "25000" with 10000 gives 25000 / 10000 × 10 = 25; the int cast truncates
            // any fraction toward zero.
            return (int)(dValue / dReferenceRevolution * 10);
        }        
    }

    /// <summary>
    /// Shows an rpm value as pulses per second through MyUtility, with the pulses per revolution as
    /// a boxed int parameter: 30 rpm with 10000 gives "5000".
    /// </summary>
    [ValueConversion(typeof(int), typeof(string))]
    public class RpmToPpsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int iValue = ((int)value);
            return MyUtility.ConvertRpmToPps((int)parameter, iValue).ToString("F0");
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double dValue;
            if (!double.TryParse((string)value, out dValue))
                return value;
            // Example: "5000" with 10000 gives 30; the int cast truncates fractional rpm.
            return (int)MyUtility.ConvertPpsToRpm((int)parameter, dValue);
        }
    }

    /// <summary>
    /// Turns an acceleration or deceleration value into a time in milliseconds, computed as
    /// parameter / value × 1000.
    /// </summary>
    [ValueConversion(typeof(int), typeof(string))]
    public class AccDecRpmToAccDecTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double dValue = ((int)value);
            int iValue = (int)parameter;
            // Example: parameter 3000 and value 1500 give 2 × 1000, shown as "2000". A value of 0
            // gives a double division result of infinity.
            return (iValue / dValue * 1000.0).ToString("F0");            
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double dValue;
            if (!double.TryParse((string)value, out dValue))
                return value;
            int iValue = (int)parameter;

            // Example: "2000" with parameter 3000 gives 3000 / 2.0 = 1500; the int cast truncates.
            return (int)(iValue / (dValue/1000.0));
        }
    }
}
