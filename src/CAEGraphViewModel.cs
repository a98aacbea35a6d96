using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace AutotuningModule
{
    /// <summary>
    /// Graph of one sample list: the operation thread appends to the list handed over by
    /// SetRawDataList, and a timer on the UI thread copies the new samples into Data. The visible
    /// range is XMin..XMax over the samples' Argument (ms) and YMin..YMax over Command and Actual.
    /// </summary>
    public class CAEGraphViewModel : NotityPropertyBase
    {
        private static readonly TimeSpan RefreshInterval = TimeSpan.FromMilliseconds(100);

        private List<CAEItem> _rawDataList = new List<CAEItem>();
        private DispatcherTimer _refreshTimer;
        private bool _locked;
        private double _samplingPeriod = 1.0;
        private double _xMin;
        private double _xMax = 1.0;
        private double _yMin;
        private double _yMax;

        public GraphTypes GraphType { get; set; } = GraphTypes.Speed;

        public CAECollection Data { get; } = new CAECollection();

        public double XMin
        {
            get { return _xMin; }
            private set { SetProperty(ref _xMin, value, () => XMin); }
        }

        public double XMax
        {
            get { return _xMax; }
            private set { SetProperty(ref _xMax, value, () => XMax); }
        }

        public double YMin
        {
            get { return _yMin; }
            private set { SetProperty(ref _yMin, value, () => YMin); }
        }

        public double YMax
        {
            get { return _yMax; }
            private set { SetProperty(ref _yMax, value, () => YMax); }
        }

        public void SetRawDataList(List<CAEItem> rawDataList)
        {
            Data.Reset();
            _rawDataList = rawDataList;
            if (_refreshTimer == null)
            {
                _refreshTimer = new DispatcherTimer { Interval = RefreshInterval };
                _refreshTimer.Tick += (sender, e) => AppendNewItems();
            }
            _refreshTimer.Start();
            AppendNewItems();
            SetRange();
        }

        public void SetSamplingPeriod(double samplingPeriod)
        {
            _samplingPeriod = samplingPeriod;
        }

        /// <summary>
        /// While locked (a run is streaming) the range follows every append. Releasing the lock
        /// first appends the samples still pending, so the range covers the end of the run.
        /// </summary>
        public void SetGraphLock(bool locked)
        {
            if (!locked)
            {
                AppendNewItems();
            }
            _locked = locked;
        }

        public void SetRange()
        {
            XMin = (Data.Count > 0) ? Data[0].Argument : 0.0;
            XMax = Math.Max(Data.GetLastArgument(), XMin + _samplingPeriod);
            YMin = Math.Min(Data.CommandMin, Data.ActualMin);
            YMax = Math.Max(Data.CommandMax, Data.ActualMax);
        }

        public void Stop()
        {
            _refreshTimer?.Stop();
        }

        private void AppendNewItems()
        {
            // The list only grows on the other thread, so the items below its count are complete.
            var count = _rawDataList.Count - Data.Count;
            if (count <= 0)
            {
                return;
            }
            Data.AddRange(_rawDataList.GetRange(Data.Count, count));
            if (_locked)
            {
                SetRange();
            }
        }
    }
}
