/*
 * Static conversions between pulse rate and revolutions per minute, and between a power-of-two
 * sampling exponent and a time.
 */
using System;
using System.Windows;

namespace AutotuningModule
{
    public class MyUtility
    {
        public static double ConvertPpsToRpm(double referenceRevolution, double pps)
        {
            // Example: referenceRevolution 10000 and pps 5000 give 5000 × 60 / 10000 = 30 rpm.
            return pps * 60.0 / referenceRevolution;
        }
        public static double ConvertRpmToPps(double referenceRevolution, double rpm)
        {
            return (rpm / 60.0) * referenceRevolution;
        }
        public static double ConvertDataSamplingPeriodToMillisecond(int dataSamplingPeriod, double executionPeriod)
        {
            // Example: dataSamplingPeriod 3 and executionPeriod 0.5 give 2³ × 0.5 = 4.0.
            return Math.Pow(2.0, dataSamplingPeriod) * executionPeriod;
        }
    }    
}
