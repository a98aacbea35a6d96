/*
 * Opens a window holding the auto-tuning control, with a view model made by ViewModelSource as its
 * DataContext, and hands that view model's drive events straight to the methods of one ServoDrive,
 * so the drive answers each request the view model raises. The view model decides whether the
 * window may close, and the control is stopped once it has closed.
 */
using System;
using System.Windows;
using AutotuningModule;
using DevExpress.Mvvm.POCO;

namespace AutotuningHost
{
    /// <summary>
    /// The host's part: a window holding the auto-tuning control, its view model's drive events
    /// wired to a servo drive.
    /// </summary>
    public class MainWindow : Window
    {
        private readonly ServoDrive _drive = new ServoDrive();
        private readonly Autotuning _autotuning = new Autotuning();

        public MainWindow()
        {
            var viewModel = ViewModelSource.Create(() => new AutotuningViewModel());
            _autotuning.DataContext = viewModel;
            Title = "Auto-tuning";
            Width = 1200;
            Height = 740;
            Content = _autotuning;

            viewModel.SlaveStatusEvent += _drive.GetStatus;
            viewModel.ServoAlarmEvent += _drive.ResetAlarm;
            viewModel.ServoEnableEvent += _drive.EnableServo;
            viewModel.RequestGetSlaveParameterEvent += _drive.GetParameter;
            viewModel.AtCommandEvent += _drive.ExecuteAtCommand;
            // The exit condition is ignored, and Close still raises Closing, so CanExit can refuse
            // an exit the view model itself asked for.
            viewModel.ExitEvent += exitCondition => Close();
            viewModel.FormLayoutSizeChangedEvent += (width, height) =>
            {
                Width = width;
                Height = height;
            };
            Closing += (sender, e) => e.Cancel = !viewModel.CanExit();
            Closed += (sender, e) => _autotuning.Stop();

            _autotuning.SetDispatcher(Dispatcher);
            _autotuning.Start();
        }

        [STAThread]
        public static void Main()
        {
            new Application().Run(new MainWindow());
        }
    }
}
