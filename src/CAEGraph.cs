/*
 * Plots the view model's Data as three polylines on a clipped canvas, rebuilding every point on
 * each redraw. It listens to any PropertyChanged of the view model and to Data's
 * CollectionChanged, and moves those handlers when DataContext changes; a size change also counts.
 * Every trigger goes through RequestRedraw, which merges them into one Render-priority dispatcher
 * call.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace AutotuningModule
{
    /// <summary>
    /// Draws a CAEGraphViewModel's Data as three lines, Command, Actual and Error, scaled to its
    /// visible range. Data raises one event for a whole batch, so it is read directly.
    /// </summary>
    public class CAEGraph : UserControl
    {
        private readonly Polyline _commandLine = new Polyline { Stroke = Brushes.RoyalBlue, StrokeThickness = 1.5 };
        private readonly Polyline _actualLine = new Polyline { Stroke = Brushes.OrangeRed, StrokeThickness = 1.5 };
        private readonly Polyline _errorLine = new Polyline { Stroke = Brushes.SeaGreen, StrokeThickness = 1.0 };
        private CAEGraphViewModel _viewModel;
        private bool _redrawPending;

        public CAEGraph()
        {
            // The error line is added first, so it is drawn beneath the other two; clipping hides
            // points that fall outside the range.
            var canvas = new Canvas { Background = Brushes.White, ClipToBounds = true };
            canvas.Children.Add(_errorLine);
            canvas.Children.Add(_commandLine);
            canvas.Children.Add(_actualLine);
            Content = canvas;
            DataContextChanged += OnDataContextChanged;
            SizeChanged += (sender, e) => RequestRedraw();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unhooking first stops the previous view model from still scheduling redraws of this
            // control.
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= OnRangeChanged;
                _viewModel.Data.CollectionChanged -= OnDataChanged;
            }
            _viewModel = DataContext as CAEGraphViewModel;
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged += OnRangeChanged;
                _viewModel.Data.CollectionChanged += OnDataChanged;
            }
            RequestRedraw();
        }

        private void OnRangeChanged(object sender, PropertyChangedEventArgs e)
        {
            RequestRedraw();
        }

        private void OnDataChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RequestRedraw();
        }

        /// <summary>
        /// An append and the range it moves raise several changes at once; they share one redraw.
        /// </summary>
        private void RequestRedraw()
        {
            if (_redrawPending)
            {
                return;
            }
            _redrawPending = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(Redraw));
        }

        private void Redraw()
        {
            // Cleared before drawing, so a change that arrives after this point schedules a fresh
            // redraw.
            _redrawPending = false;
            var command = new PointCollection();
            var actual = new PointCollection();
            var error = new PointCollection();
            if (_viewModel != null)
            {
                var xSpan = _viewModel.XMax - _viewModel.XMin;
                var ySpan = _viewModel.YMax - _viewModel.YMin;
                // A zero or negative span gives a scale of 0 and puts every point at the left
                // edge. With XMin 100, XMax 300 and a width of 400, xScale is 2, and Argument 150
                // lands at x 100.
                var xScale = (xSpan > 0) ? ActualWidth / xSpan : 0.0;
                // Y grows downward on the canvas, so values are measured from YMax. With YMin -50,
                // YMax 50 and a height of 200, yScale is 2 and a value of 0 lands at 100.
                var yScale = (ySpan > 0) ? ActualHeight / ySpan : 0.0;
                // A flat range draws its samples across the middle.
                double ToY(int value) => (ySpan > 0) ? (_viewModel.YMax - value) * yScale : ActualHeight / 2;
                foreach (var item in _viewModel.Data)
                {
                    var x = (item.Argument - _viewModel.XMin) * xScale;
                    command.Add(new Point(x, ToY(item.Command)));
                    actual.Add(new Point(x, ToY(item.Actual)));
                    error.Add(new Point(x, ToY(item.Error)));
                }
            }
            // New collections replace the old ones whole, so a missing view model clears all three
            // lines.
            _commandLine.Points = command;
            _actualLine.Points = actual;
            _errorLine.Points = error;
        }
    }
}
