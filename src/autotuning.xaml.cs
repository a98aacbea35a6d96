/*
 * A WPF user control whose code-behind hands its work to the AutotuningViewModel found in its
 * DataContext. SetDispatcher, Start and Stop pass straight through, and showing the notice grid
 * asks for an 800 by 450 window. That view model must be set as the DataContext before any of
 * these run.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace AutotuningModule
{
    /// <summary>
    /// autotuning.xaml の相互作用ロジック
    /// </summary>
    public partial class Autotuning : UserControl
    {
        #region [プロパティ]
        // IDの設定
        public static string ApplicationID
        {
            // Each dot in "18.1" becomes an underscore, giving "Components_18_1_Demo_Center_18_1".
            get { return string.Format("Components_{0}_Demo_Center_{0}", "18.1".Replace(".", "_")); }
        }
        public bool EngineAuto { get; set; }

        /// <summary>
        /// This is null when DataContext is unset or of another type, and the methods below use it
        /// without checking.
        /// </summary>
        public AutotuningViewModel ViewModel
        {
            get
            {
                return this.DataContext as AutotuningViewModel;
            }
        }
        #endregion

        #region [Constructor]
        public Autotuning()
        {
            InitializeComponent();
        }
        #endregion

        #region [メソッド]
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }


        private void NoticeGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a change to visible resizes; hiding the grid leaves the window size as it is.
            if ((bool)e.NewValue)
            {
                this.ViewModel.RequestWindowSizeChange(800, 450);
            }
        }

        public void SetDispatcher(Dispatcher dispatcher)
        {
            this.ViewModel.Dispatcher = dispatcher;
        }

        public void Start()
        {
            this.ViewModel.Start();
        }

        public void Stop()
        {
            this.ViewModel.Stop();
        }
        #endregion
    }
}
