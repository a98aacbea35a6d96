/*
 * Drives servo autotuning through a WPF view: bindable properties and commands on one side,
 * host-supplied events that carry commands to the drive on the other. Start launches a background
 * worker thread. Each cycle, the worker polls slave status, takes any pending sequence or step
 * request, advances the current sequence's step and then runs that step. UI commands never touch
 * the drive sequence directly; they post a requested sequence or step under _userLock, and the
 * worker applies it at the start of its next cycle. Result steps collect sampled position and
 * speed into the buffers the graph shows, and motion and gain settings can be loaded from or saved
 * to an INI file. Dispatcher must be set before Start, because the worker reaches the UI through
 * Dispatcher.Invoke.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using AutotuningModule.Properties;
using AutotuningModule.AtCommand;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.UI;
using System.Windows.Media;

namespace AutotuningModule
{
    public partial class AutotuningViewModel : NotityPropertyBase
    {
        #region Static Members
        /// <summary>
        /// Passed with the raw sampling code to MyUtility.ConvertDataSamplingPeriodToMillisecond,
        /// which turns that code into the millisecond period used as the graph's time step.
        /// </summary>
        private static readonly double ExecutionPeriod = 0.4; // ms
        /// <summary>
        /// Section and key names shared by LoadFile and SaveFile. Both use the same constants, so a
        /// file written by SaveFile reads back into the same fields.
        /// </summary>
        private static readonly string IniSectionTuneMotion = "TuningMotion";
        private static readonly string IniSectionTestMotion = "TestMotion";
        private static readonly string IniSectionResult = "Result";
        private static readonly string IniSectionGrph = "Graph";
        /// <summary>
        /// The IncPos, Speed and AccDec keys appear in both the TuningMotion and TestMotion
        /// sections. The section decides which motion data set a value belongs to.
        /// </summary>
        private static readonly string IniKeyIncPos = "IncPos";
        private static readonly string IniKeySpeed = "Speed";
        private static readonly string IniKeyAccDec = "AccDec";
        private static readonly string IniKeyInertiaRatio = "InertiaRatio";
        private static readonly string IniKeyPosKp = "PosKp";
        private static readonly string IniKeyVelKp = "VelKp";
        private static readonly string IniKeyVelKi = "VelKi";
        private static readonly string IniKeyVelWn = "VelWn";
        private static readonly string IniKeyDsp = "SamplingPeriod";
        #endregion

        #region definitions
        /// <summary>
        /// Top-level jobs of the worker. Each one has a NextOperationX method that fixes its step
        /// order. Undefined is the "nothing pending" marker for _operationSequenceRequested.
        /// NextOperation routes TestRun to the Autotuning handler and Reset to the Rollback
        /// handler.
        /// </summary>
        public enum OperationSequences
        {
            Standby = 0,
            Initialize, Activate, Deactivate, Stop,
            Autotuning, TestRun, Rollback, Reset, Save,
            Undefined,
        }

        /// <summary>
        /// Steps that RunOperation dispatches on. A name ending in 1 runs the same action as the
        /// plain name but is a separate value. That lets the Save sequence run servo and autotuning
        /// enable a second time and still tell the two passes apart in NextOperationSave. Undefined
        /// marks "no step request pending". As a current step, Undefined makes RunOperation report
        /// failure.
        /// </summary>
        public enum OperationStepTypes
        {
            Standby = 0,
            SlaveParameterGet,
            ConfigDataGet, ConfigDataSet,
            MotionDataGet, MotionDataSet,
            ServoEnableRequest, ServoEnableRequest1,
            ServoEnableResponse, ServoEnableResponse1,
            AutotuningEnableRequest, AutotuningEnableRequest1,
            AutotuningEnableResponse, AutotuningEnableResponse1,
            JEstimationStart, JEstimationResult,
            GainTuningStart, GainTuningResult,
            TestRunStart, TestRunResult,
            AutotuningFinish,
            Stop, StopResult,
            Hold, Resume,
            Rollback, RollbackComplete,
            Save,
            WatiTime, WatiTime1, WatiTime2,
            Undefined,
        }
        #endregion

        #region Delegations
        /// <summary>
        /// RequestExit raises this event. The argument is true when the user asks to exit. It is
        /// false when slave status cannot be read, or when the notice is confirmed before
        /// initialization has succeeded.
        /// </summary>
        public delegate void ExitEventHandler(bool exitCondition);
        public event ExitEventHandler ExitEvent;

        /// <summary>
        /// Raised from the NoticeVisibility setter with 800x500 while the notice is shown and
        /// 1200x740 otherwise.
        /// </summary>
        public delegate void FormLayoutSizeChangedEventHandler(int width, int height);
        public event FormLayoutSizeChangedEventHandler FormLayoutSizeChangedEvent;
        #endregion

        #region Members
        private string _deviceText = string.Empty;
        private bool _bAutotunStartButtonEnabled;

        #region Check box values
        /// <summary>
        /// Check box defaults. OperationAction copies them into the _xxxFlag fields only when a run
        /// starts, so toggling a box during a run does not change the sequence already running.
        /// </summary>
        private bool _inertiaEstimationChecked = true;
        private bool _gainTuningChecked = true;
        private bool _testRunChecked = false;
        #endregion

        /// <summary>
        /// Every RelayCommand in this class uses this field as its CanExecute result.
        /// </summary>
        private ICommand _exitCommand;
        private bool canExecute = true;

        /// <summary>
        /// Tuning motion is written when inertia estimation or gain tuning is selected, and test
        /// motion when only a test run is selected (see RunSetMotionData). GetParameter gives both
        /// sets the same reference revolution and multiple base.
        /// </summary>
        public AtMotionData TuningMotionData { get; } = new AtMotionData();
        public AtMotionData TestMotionData { get; } = new AtMotionData();
        /// <summary>
        /// ConfigData holds the gains. SetConfig writes its Display values, and GetConfig and the
        /// write echoes update it again.
        /// </summary>
        public AtConfigData ConfigData { get; set; } = new AtConfigData();
        /// <summary>
        /// RawValue holds the last code read from or echoed by the drive. Display is what the view
        /// shows and what gets written. GetDataSamplingPeriodValueMs uses RawValue, so the graph's
        /// time axis follows what the drive accepted.
        /// </summary>
        public ControlValue<DataSamplingPeriodTypes> DataSamplingPeriod { get; set; } = new ControlValue<DataSamplingPeriodTypes>(DataSamplingPeriodTypes.Period1, DataSamplingPeriodTypes.Period1, DataSamplingPeriodTypes.Period4);

        /// <summary>
        /// Visibility of the debug data panel; nothing in this class changes it after the default.
        /// </summary>
        private Visibility _dbgDataVisibility = Visibility.Collapsed;

        #region debug
        /// <summary>
        /// Per-phase timing statistics. StartMeasuringExecutionTime resets them at each phase
        /// start. CountMeasuringExecutionTime updates them on every result poll, in milliseconds.
        /// </summary>
        private Visibility _execVisibility = Visibility.Collapsed;
        private long _execCount;
        private Stopwatch _execTime = new Stopwatch();
        private long _execElapsed;
        private double _execAvg;
        private double _execMax;
        private double _execMin;
        #endregion

        /// <summary>
        /// Cached drive status. GetSlaveStatus refreshes it each worker cycle. The setters
        /// recompute button state and show a toast only when a value actually changes.
        /// </summary>
        private bool _connected = false;
        private int _iServoAlarmNo = 0;
        private bool _bServoEnabled = false;
        private bool _bAutotuningReady = false;
        private bool _bStarted = false;
        /// <summary>
        /// Last status reported by the drive. The worker's cycle code and several setters compare
        /// it with Idle, Busy, Hold and Error.
        /// </summary>
        private AtCommand.OperationStatusTypes _eAutotuningStatus = AtCommand.OperationStatusTypes.Idle;
        private bool _autotuningStateIdle = true;
        /// <summary>
        /// Graph sample lists. StartAutotuning clears them only when a new run starts, so the last
        /// run's curves stay visible after it finishes. Each new item's index is the list count
        /// before the add.
        /// </summary>
        private readonly List<CAEItem> _posBuffer = new List<CAEItem>();
        private readonly List<CAEItem> _spdBuffer = new List<CAEItem>();
        private int _iBufCount = 0;

        /// <summary>
        /// Snapshot of the selected phases for the current run. NextOperationAutotuning uses it to
        /// choose the next phase, RunSetMotionData uses it to choose the motion type, and
        /// RunAutotuningFinish and RunAutotuningResult use it to decide whether to mark results
        /// unsaved.
        /// </summary>
        private bool _inertiaEstimationFlag = false;
        private bool _gainTuningFlag = false;
        private bool _testRunFlag = false;
        private ICommand _operationCommand;
        private ICommand _oneShotCommand;
        #endregion

        #region For Operation Controller
        private const bool UsingDebugLog = false;

        /// <summary>
        /// Timeout in milliseconds for IsAutotuningReady to match the requested state after an
        /// enable or disable command. RunAutotuningEnableComplete enforces it.
        /// </summary>
        private readonly long AtEnableTimeout = 1000L; // ms
        /// <summary>
        /// Timeout in milliseconds for IsServoEnabled to match the requested servo state.
        /// RunEnableServoResponse enforces it.
        /// </summary>
        private readonly long ServoEnableTimeout = 3000L; // ms
        /// <summary>
        /// Pause in milliseconds between the servo-off response and the Save step in the Save
        /// sequence.
        /// </summary>
        private readonly long ServoEnableWaitTime = 100L; // ms

        /// <summary>
        /// Worker loop thread. It runs as a background thread, and StopOperationProcess ends it by
        /// clearing _operationRunning.
        /// </summary>
        private Thread _operationThread;
        /// <summary>
        /// Loop condition of RunOperationProcess. It is checked once per cycle, so a cycle already
        /// in progress finishes before the thread exits.
        /// </summary>
        private bool _operationRunning;
        /// <summary>
        /// Sleep in milliseconds before each cycle. The Standby step sets it to 30. Result steps
        /// set it to Timeout.Infinite (-1), which fails the `0 &lt;=` test so the loop polls the
        /// buffer with no sleep. It stays at -1 until the Standby step runs again.
        /// </summary>
        private int _operationCycleTime = 10;

        /// <summary>
        /// One timer shared by the enable request/response timeouts and the wait step. Request
        /// steps restart it, response steps reset it, and RunOperationWaitTime starts its own
        /// interval only when it finds the timer stopped.
        /// </summary>
        private Stopwatch _operationTimer = new Stopwatch();

        private uint _operationFailCount;
        private uint _operationWrokingCount;

        /// <summary>
        /// Current sequence and step. Only the worker thread changes them once it runs, and the
        /// property setters raise change notifications for the view.
        /// </summary>
        private OperationSequences _operationSequence;
        private OperationStepTypes _operationStep;

        /// <summary>
        /// Pending request posted from the UI thread. Undefined means nothing is pending. Both
        /// fields are read and written only under _userLock, and SetOperation() consumes them at
        /// the start of a cycle.
        /// </summary>
        private OperationSequences _operationSequenceRequested = OperationSequences.Undefined;
        private OperationStepTypes _operationStepRequested = OperationStepTypes.Undefined;

        /// <summary>
        /// Rollback or Reset option for the pending rollback. RunOperationRollback sends it, and
        /// RunOperationRollbackComplete sets it back to Undefined.
        /// </summary>
        private AtCommandRollback.Options _rollbackOptionRequested = AtCommandRollback.Options.Undefined;

        /// <summary>
        /// Targets for the enable steps. NextOperation* handlers set them just before moving to a
        /// request step. The request step sends the target, and the response step waits until the
        /// drive status matches it.
        /// </summary>
        private bool _autotuningEnableRequested;
        private bool _servoEnableRequested;
        /// <summary>
        /// Length in milliseconds of the next wait step. NextOperationSave sets it before entering
        /// WatiTime.
        /// </summary>
        private long _waitTimeRequested;

        /// <summary>
        /// Guards the requested sequence and step, which the UI thread writes and the worker thread
        /// consumes.
        /// </summary>
        private object _userLock = new object();
        /// <summary>
        /// Running sums of the per-sample position values from the buffer command. They give
        /// positions relative to the start of the current phase, and ClearOperationFlag zeroes them
        /// when each phase starts.
        /// </summary>
        private int _positionReference;
        private int _positionFeedback;

        /// <summary>
        /// Set true only when the Initialize sequence completes. NoticeUserConfirmAction uses it to
        /// decide between hiding the notice and exiting.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Buffer state from the last buffer read. A phase counts as finished only when it is Empty
        /// together with Idle status.
        /// </summary>
        private AtCommandBuffer.BufferState _bufferState;
        private bool _bufferOverflowed;
        #endregion

        #region constructors
        /// <summary>
        /// The constructor only prepares the toast brush. The worker does not run until Start is
        /// called.
        /// </summary>
        public AutotuningViewModel()
        {
            SetNotification();
        }
        #endregion

        #region For View
        public string DeviceText
        {
            get { return _deviceText; }
            set { SetProperty(ref _deviceText, value, () => DeviceText); }
        }
        /// <summary>
        /// Recomputed by SetAutotunStartButtonEnabled whenever connection, servo, alarm or
        /// readiness changes.
        /// </summary>
        public bool AutotunStartButtonEnabled
        {
            get { return _bAutotunStartButtonEnabled; }
            set { SetProperty(ref _bAutotunStartButtonEnabled, value, () => AutotunStartButtonEnabled); }
        }

        /// <summary>
        /// 최대 관성비 추정 체크 박스
        /// </summary>
        public bool IsInertiaEstimationChecked
        {
            get { return _inertiaEstimationChecked; }
            set { SetProperty(ref _inertiaEstimationChecked, value, () => IsInertiaEstimationChecked); }
        }

        /// <summary>
        /// 제어 게인 조정 체크 박스
        /// </summary>
        public bool IsGainTuningChecked
        {
            get { return _gainTuningChecked; }
            set { SetProperty(ref _gainTuningChecked, value, () => IsGainTuningChecked); }
        }

        /// <summary>
        /// 제어 테스트 런 체크박스
        /// </summary>
        public bool IsTestRunChecked
        {
            get { return _testRunChecked; }
            set { SetProperty(ref _testRunChecked, value, () => IsTestRunChecked); }
        }

        /// <summary>
        /// Set true when tuning results are read back. SetSave and a successful rollback or reset
        /// clear it, and CanExit asks for confirmation while it is true.
        /// </summary>
        public bool IsSaveRequired { get; set; }

        /// <summary>
        /// UI dispatcher that the worker uses through Invoke for graph updates, toasts and exit
        /// requests. It must be assigned before Start.
        /// </summary>
        public Dispatcher Dispatcher { get; set; }
        #endregion

        #region For Close
        /// <summary>
        /// Created on first access and cached, so bindings always receive the same command
        /// instance.
        /// </summary>
        public ICommand ExitCommand
        {
            get
            {
                if (_exitCommand == null)
                {
                    _exitCommand = new RelayCommand(ExitAction, param => canExecute);
                }
                return _exitCommand;
            }
        }

        /// <summary>
        /// Uses RawValue, the code the drive last reported or echoed, rather than the displayed
        /// choice.
        /// </summary>
        public double GetDataSamplingPeriodValueMs()
        {
            return MyUtility.ConvertDataSamplingPeriodToMillisecond((byte)DataSamplingPeriod.RawValue, ExecutionPeriod);
        }

        /// <summary>
        /// GetMotion passes withDisplay true so the view shows the drive's value. Other callers
        /// update only the raw value.
        /// </summary>
        public void SetDataSamplingPeriodRawValue(byte rawValue, bool withDisplay = false)
        {
            DataSamplingPeriod.RawValue = (DataSamplingPeriodTypes)rawValue;
            if (withDisplay)
            {
                // The displayed period is kept within the range set in the constructor (0.8 ms to
                // 6.4 ms codes). The raw value is stored unclamped.
                if (DataSamplingPeriod.RawValue > DataSamplingPeriod.Maximum)
                {
                    DataSamplingPeriod.Display = DataSamplingPeriod.Maximum;
                }
                else if (DataSamplingPeriod.RawValue < DataSamplingPeriod.Minimum)
                {
                    DataSamplingPeriod.Display = DataSamplingPeriod.Minimum;
                }
                else
                {
                    DataSamplingPeriod.Display = DataSamplingPeriod.RawValue;
                }
            }
        }

        /// <summary>
        /// Empty body. It is virtual so a derived type can supply its own change notification under
        /// this name.
        /// </summary>
        public virtual void RaisePropertyChanged(string propertyName)
        {
        }

        /// <summary>
        /// Every status setter calls this when its value changes, so both derived flags always
        /// follow the latest connection, servo, alarm, readiness and operation status.
        /// </summary>
        private void SetControlEnabled()
        {
            SetAutotunStartButtonEnabled();
            SetAutotuningStarted();
        }
        /// <summary>
        /// Example: connected, servo on, alarm 0 and ready enable the start button; any alarm
        /// number other than 0 disables it.
        /// </summary>
        private void SetAutotunStartButtonEnabled()
        {
            AutotunStartButtonEnabled = IsConnected && IsServoEnabled && (ServoAlarmNo == 0) && IsAutotuningReady;
        }
        /// <summary>
        /// Besides this recompute, the sequence handlers also set IsStarted directly when a run
        /// begins or ends. The value left is whichever wrote last.
        /// </summary>
        private void SetAutotuningStarted()
        {
            IsStarted = IsConnected && IsServoEnabled && IsAutotuningReady && ((OperationStatus == OperationStatusTypes.Busy) || (OperationStatus == OperationStatusTypes.Hold));
        }

        /// <summary>
        /// Shows the box on a new thread, so the caller (often the worker thread) keeps running
        /// instead of blocking until the user answers. Code that needs the user's answer calls
        /// MessageBox.Show directly instead.
        /// </summary>
        private void ShowMessageBox(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            Thread thread = new Thread(() => MessageBox.Show(messageBoxText, caption, button, icon));
            thread.Start();
        }

        /// <summary>
        /// Starts the worker in the Initialize sequence, then binds the current graph type's buffer
        /// to the graph through the dispatcher.
        /// </summary>
        public void Start()
        {
            StartOperationProcess(OperationSequences.Initialize);
            // Dispatcher.Invoke runs the binding synchronously, so the graph has its data list
            // before Start returns.
            SetRawDataList();
        }

        /// <summary>
        /// Shutdown path that bypasses the state machine: if the drive is ready, it sends
        /// autotuning disable and servo off directly, with pauses between them. It then stops the
        /// graph and clears the worker's loop flag without waiting for the thread.
        /// </summary>
        public void Stop()
        {
            if (IsAutotuningReady)
            {
                SetControlEnable(false);
                // The 100 ms sleeps space the two drive commands and the shutdown that follows.
                Thread.Sleep(100);
                RequestServoEnable(false);
                Thread.Sleep(100);
            }
            GraphViewModel.Stop();
            StopOperationProcess();
        }

        /// <summary>
        /// Raises ExitEvent with true. Whether the window really closes is left to the handler,
        /// which can call CanExit.
        /// </summary>
        private void ExitAction(object parameter)
        {
            RequestExit(true);
        }

        /// <summary>
        /// Exit is refused while connected and not in Standby/Standby, and also when the user
        /// cancels the unsaved-changes prompt. When not connected, exit is always allowed.
        /// </summary>
        public bool CanExit()
        {
            var bCanExit = true;

            if (IsConnected)
            {
                if (false == IsOperationStandby())
                {
                    bCanExit = false;
                    ShowMessageBox(Resources.StringText_IsRunning, Resources.String_AT_Autotuning, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    if (IsSaveRequired)
                    {
                        // Modal prompt with Cancel as the default. Only OK lets the exit go ahead.
                        if (MessageBoxResult.Cancel == MessageBox.Show(Resources.StringText_UnsavedAndExit, Resources.String_AT_Autotuning, MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel))
                        {
                            bCanExit = false;
                        }
                    }
                }
            }

            return bCanExit;
        }

        /// <summary>
        /// Does nothing when no handler is subscribed.
        /// </summary>
        public void RequestExit(bool exitCondition)
        {
            ExitEvent?.Invoke(exitCondition);
        }

        /// <summary>
        /// The NoticeVisibility setter is the caller. Nothing happens without a subscriber.
        /// </summary>
        public void RequestWindowSizeChange(int width, int height)
        {
            FormLayoutSizeChangedEvent?.Invoke(width, height);
        }
        #endregion

        #region For debug
        /// <summary>
        /// Bindable debug properties. Their setters only store the value and notify; timing logic
        /// lives in the measuring methods below.
        /// </summary>
        public Visibility DbgDataVisibility
        {
            get { return _dbgDataVisibility; }
            set { SetProperty(ref _dbgDataVisibility, value, () => DbgDataVisibility); }
        }

        public long ExecCount
        {
            get { return _execCount; }
            set { SetProperty(ref _execCount, value, () => ExecCount); }
        }

        public long ExecElapsed
        {
            get { return _execElapsed; }
            set { SetProperty(ref _execElapsed, value, () => ExecElapsed); }
        }

        public double ExecAvg
        {
            get { return _execAvg; }
            set { SetProperty(ref _execAvg, value, () => ExecAvg); }
        }

        public double ExecMax
        {
            get { return _execMax; }
            set { SetProperty(ref _execMax, value, () => ExecMax); }
        }

        public double ExecMin
        {
            get { return _execMin; }
            set { SetProperty(ref _execMin, value, () => ExecMin); }
        }

        public Visibility DbgExecVisibility
        {
            get { return _execVisibility; }
            set { SetProperty(ref _execVisibility, value, () => DbgExecVisibility); }
        }

        /// <summary>
        /// Called once per result poll. With stop true it also stops the stopwatch after recording,
        /// which ends measurement for the phase.
        /// </summary>
        private void CountMeasuringExecutionTime(bool stop)
        {
            // A stopped stopwatch means no phase is being measured, so polls after the phase ended
            // leave the statistics unchanged.
            if (false == _execTime.IsRunning)
            {
                return;
            }

            // One poll is the time since the previous count; the average times the count is the
            // total at that previous count.
            var elapsed = _execTime.Elapsed.TotalMilliseconds;
            var poll = elapsed - (ExecAvg * ExecCount);
            // Example: at 12 ms elapsed with count 3 and average 3.5, the previous total is 10.5,
            // so poll is 1.5. The count becomes 4 and the average 3.0. On the first call the
            // product is 0, so poll is the full time since Restart.
            ExecCount = ExecCount + 1;
            ExecElapsed = (long)elapsed;
            ExecAvg = elapsed / ExecCount;
            ExecMax = (ExecCount == 1) ? poll : Math.Max(ExecMax, poll);
            ExecMin = (ExecCount == 1) ? poll : Math.Min(ExecMin, poll);

            // RunAutotuningResult passes true when the phase fails or completes.
            if (stop)
            {
                StopMeasuringExecutionTime();
            }
        }

        /// <summary>
        /// Called at the start of each phase step, even when the start command failed, so the
        /// statistics always describe the latest attempt.
        /// </summary>
        private void StartMeasuringExecutionTime()
        {
            ExecCount = 0;
            ExecElapsed = 0;
            ExecAvg = 0;
            ExecMax = 0;
            ExecMin = 0;
            // Restart zeroes the elapsed time and starts it again in one call.
            _execTime.Restart();
        }

        private void StopMeasuringExecutionTime()
        {
            _execTime.Stop();
        }
        #endregion

        #region Methods for Slave Communication
        #region Slave Status
        /// <summary>
        /// The handler returns true when status could be read, and passes connection, servo enable
        /// and alarm number out.
        /// </summary>
        public delegate bool SlaveStatusEventHandler(out bool connected, out bool servoEnabled, out int alarmCode);
        public event SlaveStatusEventHandler SlaveStatusEvent;

        /// <summary>
        /// A change recomputes both control flags.
        /// </summary>
        public bool IsConnected
        {
            get { return _connected; }
            set
            {
                if (SetProperty(ref _connected, value, () => IsConnected))
                {
                    SetControlEnabled();
                }
            }
        }

        /// <summary>
        /// Called once per worker cycle. The cached properties change only when the read succeeds,
        /// so a failed read leaves the last known status in place and the caller requests an exit.
        /// </summary>
        private bool GetSlaveStatus()
        {
            var bRet = false;
            bool bConnected = false;
            bool bEnabled = false;
            int iAlarmNo = 0;

            bRet = (bool)SlaveStatusEvent?.Invoke(out bConnected, out bEnabled, out iAlarmNo);
            // Each property setter below notifies and refreshes controls only if its value
            // changed.
            if (bRet)
            {
                IsConnected = bConnected;
                IsServoEnabled = bEnabled;
                ServoAlarmNo = iAlarmNo;
            }

            return bRet;
        }
        #endregion

        #region Servo Alarm
        public delegate bool ServoAlarmEventHandler();
        public event ServoAlarmEventHandler ServoAlarmEvent;

        /// <summary>
        /// A change refreshes controls and shows a toast: a reset message when the number returns
        /// to 0, otherwise the new alarm number. Any non-zero number also makes the worker treat
        /// each cycle as an error.
        /// </summary>
        public int ServoAlarmNo
        {
            get { return _iServoAlarmNo; }
            set
            {
                if (SetProperty(ref _iServoAlarmNo, value, () => ServoAlarmNo))
                {
                    SetControlEnabled();
                    // Zero means no alarm.
                    if (0 == _iServoAlarmNo)
                    {
                        ShowNotificationOnUiThread("Servo Alarm reset.");
                    }
                    else
                    {
                        ShowNotificationOnUiThread(string.Format("Servo Alarm({0})", _iServoAlarmNo));
                    }
                }
            }
        }
        /// <summary>
        /// Returns false when no handler is subscribed.
        /// </summary>
        private bool RequestResetAlarm()
        {
            return ServoAlarmEvent?.Invoke() ?? false;
        }
        #endregion

        #region Servo Enable
        public delegate bool ServoEnableEventHandler(bool enable);
        public event ServoEnableEventHandler ServoEnableEvent;

        /// <summary>
        /// A change refreshes controls and shows a Servo ON or Servo OFF toast.
        /// RunEnableServoResponse compares this value with the requested state.
        /// </summary>
        public bool IsServoEnabled
        {
            get { return _bServoEnabled; }
            set
            {
                if (SetProperty(ref _bServoEnabled, value, () => IsServoEnabled))
                {
                    SetControlEnabled();
                    var strText = _bServoEnabled ? "Servo ON" : "Servo OFF";
                    ShowNotificationOnUiThread(strText);
                }
            }
        }
        /// <summary>
        /// Only sends the request and returns the handler's result. The drive's actual state
        /// arrives later through GetSlaveStatus, and the response step waits for it.
        /// </summary>
        private bool RequestServoEnable(bool enable)
        {
            return ServoEnableEvent?.Invoke(enable) ?? false;
        }
        #endregion

        #region Slave Parameter
        /// <summary>
        /// Reads one drive parameter by its identifier. The handler returns success and the integer
        /// value.
        /// </summary>
        public delegate bool RequestGetSlaveParameterEventHandler(string paramId, out int paramVal, bool usingDebugLog);
        public event RequestGetSlaveParameterEventHandler RequestGetSlaveParameterEvent;

        /// <summary>
        /// Reads reference revolution and maximum drive speed. Both reads are attempted even if the
        /// first fails. Each motion set is updated only with values that were read. The result is
        /// false if either value is missing or not positive.
        /// </summary>
        private bool GetParameter()
        {
            var bRet = true;
            var paramVal = 0;

            if (false == GetSlaveParameterReferenceRevolutioin(out paramVal))
            {
                bRet = false;
            }
            else
            {
                TuningMotionData.SetReferenceRevolution(paramVal);
                TestMotionData.SetReferenceRevolution(paramVal);
            }

            // The maximum drive speed is applied to both motion sets as their multiple base.
            if (false == GetSlaveParameterDriveMaxSpeed(out paramVal))
            {
                bRet = false;
            }
            else
            {
                TuningMotionData.SetMultipleBase(paramVal);
                TestMotionData.SetMultipleBase(paramVal);
            }

            return bRet;
        }

        /// <summary>
        /// Succeeds only when the read succeeds and the value is greater than 0. Otherwise paramVal
        /// is whatever the handler wrote, or 0 if there is no handler.
        /// </summary>
        private bool GetSlaveParameterPulsePerRevolution(out int paramVal)
        {
            var bRet = false;
            paramVal = 0;

            if (RequestGetSlaveParameter("PULSEPERREVOLUTION", out paramVal, false) && (0 < paramVal))
            {
                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// Same rule: a zero or negative reference revolution counts as a failed read.
        /// </summary>
        private bool GetSlaveParameterReferenceRevolutioin(out int paramVal)
        {
            var bRet = false;
            paramVal = 0;

            if (RequestGetSlaveParameter("REF_REVOLUTION_RO", out paramVal, false) && (0 < paramVal))
            {
                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// Same rule for the maximum drive speed.
        /// </summary>
        private bool GetSlaveParameterDriveMaxSpeed(out int paramVal)
        {
            var bRet = false;
            paramVal = 0;

            if (RequestGetSlaveParameter("DRV_MAX_SPD_RO", out paramVal, false) && (0 < paramVal))
            {
                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// Sets paramVal to 0 first, so the out value is defined even when no handler is subscribed
        /// and false is returned.
        /// </summary>
        private bool RequestGetSlaveParameter(string paramId, out int paramVal, bool usingDebugLog = false)
        {
            paramVal = 0;
            return RequestGetSlaveParameterEvent?.Invoke(paramId, out paramVal, usingDebugLog) ?? false;
        }
        #endregion
        #endregion

        #region Methods for Autotuning Module
        #region Methods for Popup
        /// <summary>
        /// Modal OK/Cancel question with Cancel as the default. Returns true only when the user
        /// picks OK.
        /// </summary>
        private bool RetryServoEnablePopup()
        {
            return MessageBoxResult.OK == MessageBox.Show("Servo ON 을 할 수 없습니다. 재시도하고 계속 진행하시겠습니까?", "Auto-tuning", MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
        }
        #endregion
        
        #region Methods for AtCommand
        /// <summary>
        /// The handler gets the command by reference and may replace it with the drive's response
        /// object. It returns true on success.
        /// </summary>
        public delegate bool AtCommandEventHandler(ref AtCommandBase atCmdbase, bool usingDebugLog);
        public event AtCommandEventHandler AtCommandEvent;

        /// <summary>
        /// A change refreshes controls and shows a ready or not-ready toast. GetControlStatus and
        /// GetAutotuningResult write it every cycle, and RunAutotuningEnableComplete waits for it
        /// to match the request.
        /// </summary>
        public bool IsAutotuningReady
        {
            get { return _bAutotuningReady; }
            set
            {
                if (SetProperty(ref _bAutotuningReady, value, () => IsAutotuningReady))
                {
                    SetControlEnabled();
                    var strText = _bAutotuningReady ? "Auto tuning is ready." : "Auto tuning is not ready.";
                    ShowNotificationOnUiThread(strText);
                }
            }
        }
        /// <summary>
        /// The private setter limits writes to this class: SetAutotuningStarted and the sequence
        /// handlers.
        /// </summary>
        public bool IsStarted
        {
            get { return _bStarted; }
            private set { SetProperty(ref _bStarted, value, () => IsStarted); }
        }

        /// <summary>
        /// A change updates IsAutotuningStateIdle and the control flags. RunAutotuningResult
        /// compares it with Idle, Error and the Hold state used by SetControlHold.
        /// </summary>
        public OperationStatusTypes OperationStatus
        {
            get { return _eAutotuningStatus; }
            set
            {
                if (SetProperty(ref _eAutotuningStatus, value, () => OperationStatus))
                {
                    // Only the Idle status counts as idle. Busy, Hold and Error all mark the
                    // state as not idle.
                    if (OperationStatusTypes.Idle == _eAutotuningStatus)
                    {
                        IsAutotuningStateIdle = true;
                    }
                    else
                    {
                        IsAutotuningStateIdle = false;
                    }
                    SetControlEnabled();
                }
            }
        }

        /// <summary>
        /// Follows OperationStatus, so bindings can use a plain bool.
        /// </summary>
        public bool IsAutotuningStateIdle
        {
            get { return _autotuningStateIdle; }
            set { SetProperty(ref _autotuningStateIdle, value, () => IsAutotuningStateIdle); }
        }

        /// <summary>
        /// Returns the field itself. SetRawDataList hands this list to the graph.
        /// </summary>
        public List<CAEItem> PosBuffer { get { return _posBuffer; } }

        public List<CAEItem> SpdBuffer { get { return _spdBuffer; } }

        /// <summary>
        /// Set to the position buffer's count after each appended sample. The speed buffer grows in
        /// step with it.
        /// </summary>
        public int BufCount
        {
            get { return _iBufCount; }
            set { SetProperty(ref _iBufCount, value, () => BufCount); }
        }

        /// <summary>
        /// The command parameter must be an OperationCommandOptions value; OperationAction casts
        /// it.
        /// </summary>
        public ICommand OperationCommand
        {
            get
            {
                if (_operationCommand == null)
                {
                    _operationCommand = new RelayCommand(OperationAction, param => canExecute);
                }
                return _operationCommand;
            }
        }

        public ICommand OneShotCommand
        {
            get
            {
                if (_oneShotCommand == null)
                {
                    _oneShotCommand = new RelayCommand(OneShotAction, param => canExecute);
                }
                return _oneShotCommand;
            }
        }

        /// <summary>
        /// Runs on the UI thread. Sequence commands only post a request for the worker. Hold/Resume
        /// and Alarm Reset instead go to the drive directly from here.
        /// </summary>
        private void OperationAction(object parameter)
        {
            // A parameter that is not an OperationCommandOptions throws InvalidCastException.
            OperationCommandOptions command = (OperationCommandOptions)parameter;

            if (command == OperationCommandOptions.Activate)
            {
                // Activation needs the user's confirmation, with Cancel as the default. Requesting
                // the Standby step makes the sequence start at its first step even if a step is
                // pending.
                if (MessageBoxResult.OK == MessageBox.Show(Resources.StringText_AutotuningActivate, Resources.String_AT_Autotuning, MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel))
                {
                    SetOperationRequested(OperationSequences.Activate, OperationStepTypes.Standby);
                }
            }
            else if (command == OperationCommandOptions.Deactivate)
            {
                // This overload also requests the Standby step, so the sequence starts from its
                // beginning.
                SetOperationRequested(OperationSequences.Deactivate);
            }

            else if (command == OperationCommandOptions.AutotuningStart)
            {
                _inertiaEstimationFlag = IsInertiaEstimationChecked;
                _gainTuningFlag = IsGainTuningChecked;
                // Each phase follows its check box; the test run can also be started alone by its
                // own command, with both tuning flags off.
                _testRunFlag = IsTestRunChecked;
                StartAutotuning();
            }
            else if (command == OperationCommandOptions.AutotuningHold)
            {
                // Sent straight to the drive on the UI thread; SetControlHold toggles between hold
                // and resume from the current status.
                SetControlHold();
            }
            else if (command == OperationCommandOptions.TestRunStart)
            {
                // The test run alone: the tuning phases are off, so RunSetMotionData writes test
                // motion and no gains are marked unsaved.
                _inertiaEstimationFlag = false;
                _gainTuningFlag = false;
                _testRunFlag = true;
                StartAutotuning();
            }
            else if (command == OperationCommandOptions.Rollback)
            {
                // Rollback and Reset share one sequence; the stored option decides which one the
                // drive does.
                RequestOperationRollback(AtCommandRollback.Options.Rollback);
            }
            else if (command == OperationCommandOptions.Reset)
            {
                RequestOperationRollback(AtCommandRollback.Options.Reset);
            }
            else if (command == OperationCommandOptions.Save)
            {
                // Save runs as a worker sequence because it must disable and re-enable the servo
                // around the store.
                RequestOperationSave();
            }
            else
            {
                // Any other option only shows a message.
                MessageBox.Show(@"Undefined operation command.", Resources.String_AT_Autotuning, MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        /// <summary>
        /// A parameter that is not a OneShotCommands throws InvalidCastException. Commands other
        /// than AlarmReset are ignored.
        /// </summary>
        private void OneShotAction(object parameter)
        {
            OneShotCommands command = (OneShotCommands)parameter;
            if (command == OneShotCommands.AlarmReset)
            {
                RequestResetAlarm();
            }
        }

        /// <summary>
        /// Shared pattern of all RequestAtCommand overloads: the typed command goes into a
        /// base-typed variable for the ref event. On success the possibly replaced object is cast
        /// back with as, so a response of another type leaves the caller with null. On failure the
        /// caller keeps the object it passed in.
        /// </summary>
        private bool RequestAtCommand(ref AtCommandControl atCmdControl, bool usingDebugLog = false)
        {
            var bRet = false;

            AtCommandBase atCmdBase = atCmdControl;
            // A missing handler counts as failure.
            if (AtCommandEvent?.Invoke(ref atCmdBase, usingDebugLog) ?? false)
            {
                bRet = true;
                // From here on the caller reads the response's fields, not the values it sent.
                atCmdControl = atCmdBase as AtCommandControl;
            }

            return bRet;
        }

        /// <summary>
        /// Same pattern for motion commands.
        /// </summary>
        private bool RequestAtCommand(ref AtCommandMotion atCmdMotion, bool usingDebugLog = false)
        {
            var bRet = false;

            AtCommandBase atCmdBase = atCmdMotion;
            if (AtCommandEvent?.Invoke(ref atCmdBase, usingDebugLog) ?? false)
            {
                bRet = true;
                atCmdMotion = atCmdBase as AtCommandMotion;
            }

            return bRet;
        }

        /// <summary>
        /// Same pattern for configuration commands.
        /// </summary>
        private bool RequestAtCommand(ref AtCommandConfig atCmdConfig, bool usingDebugLog = false)
        {
            var bRet = false;

            AtCommandBase atCmdBase = atCmdConfig;
            if (AtCommandEvent?.Invoke(ref atCmdBase, usingDebugLog) ?? false)
            {
                bRet = true;
                atCmdConfig = atCmdBase as AtCommandConfig;
            }

            return bRet;
        }

        /// <summary>
        /// Same pattern for buffer reads.
        /// </summary>
        private bool RequestAtCommand(ref AtCommandBuffer atCmdBuffer, bool usingDebugLog = false)
        {
            var bRet = false;

            AtCommandBase atCmdBase = atCmdBuffer;
            if (AtCommandEvent?.Invoke(ref atCmdBase, usingDebugLog) ?? false)
            {
                bRet = true;
                atCmdBuffer = atCmdBase as AtCommandBuffer;
            }

            return bRet;
        }

        /// <summary>
        /// Same pattern for rollback commands.
        /// </summary>
        private bool RequestAtCommand(ref AtCommandRollback atCmdRollback, bool usingDebugLog = false)
        {
            var bRet = false;

            AtCommandBase atCmdBase = atCmdRollback;
            if (AtCommandEvent?.Invoke(ref atCmdBase, usingDebugLog) ?? false)
            {
                bRet = true;
                atCmdRollback = atCmdBase as AtCommandRollback;
            }

            return bRet;
        }

        /// <summary>
        /// Same pattern for save commands.
        /// </summary>
        private bool RequestAtCommand(ref AtCommandSave atCmdSave, bool usingDebugLog = false)
        {
            var bRet = false;

            AtCommandBase atCmdBase = atCmdSave;
            if (AtCommandEvent?.Invoke(ref atCmdBase, usingDebugLog) ?? false)
            {
                bRet = true;
                atCmdSave = atCmdBase as AtCommandSave;
            }

            return bRet;
        }
        
        /// <summary>
        /// Maps one control request to the matching enable, start, hold or resume call. Start
        /// selects inertia estimation and gain tuning together, and Stop clears all three phase
        /// bits.
        /// </summary>
        private bool SetControl(AtCommandControl.ControlTypes eCommand, object obj = null)
        {
            bool isSucceeded = false;
            if (eCommand == AtCommandControl.ControlTypes.Enable)
            {
                isSucceeded = SetControlEnable(true);
            }
            else if (eCommand == AtCommandControl.ControlTypes.Disable)
            {
                isSucceeded = SetControlEnable(false);
            }
            else if (eCommand == AtCommandControl.ControlTypes.Stop)
            {
                isSucceeded = SetControlStart(false, false, false);
            }
            else if (eCommand == AtCommandControl.ControlTypes.Start)
            {
                // Start sets the inertia and gain bits and leaves the test bit off.
                isSucceeded = SetControlStart(true, true, false);
            }
            else if (eCommand == AtCommandControl.ControlTypes.InertiaEstimation)
            {
                isSucceeded = SetControlStart(true, false, false);
            }
            else if (eCommand == AtCommandControl.ControlTypes.GainTuning)
            {
                isSucceeded = SetControlStart(false, true, false);
            }
            else if (eCommand == AtCommandControl.ControlTypes.TestRun)
            {
                isSucceeded = SetControlStart(false, false, true);
            }
            else if (eCommand == AtCommandControl.ControlTypes.Hold)
            {
                // Hold always uses Mode1.
                isSucceeded = SetControlHold(AtCommandControl.HoldModes.Mode1);
            }
            else if (eCommand == AtCommandControl.ControlTypes.Resume)
            {
                isSucceeded = SetControlResume();
            }
            else
            {
                // ControlTypes values without a branch throw NotSupportedException.
                throw (new System.NotSupportedException(eCommand.ToString()));
            }

            return isSucceeded;
        }

        /// <summary>
        /// Succeeds only when the request succeeds and the response echoes the requested enable
        /// state with its mask still set.
        /// </summary>
        private bool SetControlEnable(bool enable)
        {
            var bRet = false;
            var atCmdControl = new AtCommandControl();

            atCmdControl.IsEnabled = enable;
            // The mask marks the enable field as one to apply; fields whose mask stays unset are
            // not part of the request.
            atCmdControl.IsEnabledMask = true;
            if (RequestAtCommand(ref atCmdControl) && (atCmdControl.IsEnabled == enable) && atCmdControl.IsEnabledMask)
            {
                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// Writes all three phase bits in one command. Success needs every echoed bit to equal its
        /// request and every mask to stay set.
        /// </summary>
        private bool SetControlStart(bool inertiaEstimation, bool gainTuning, bool testRun)
        {
            var bRet = false;
            var atCmdControl = new AtCommandControl();

            atCmdControl.JS = inertiaEstimation;
            atCmdControl.AS = gainTuning;
            atCmdControl.TS = testRun;
            // Every mask is set, so a false bit is also written and clears that phase on the
            // drive.
            atCmdControl.MJS = true;
            atCmdControl.MAS = true;
            atCmdControl.MTS = true;
            if (RequestAtCommand(ref atCmdControl) && (atCmdControl.JS == inertiaEstimation) && atCmdControl.MJS && (atCmdControl.AS == gainTuning) && atCmdControl.MAS && (atCmdControl.TS == testRun) && atCmdControl.MTS)
            {
                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// Toggle: in Hold status it sends resume, otherwise it sends hold Mode1.
        /// </summary>
        private bool SetControlHold()
        {
            if (OperationStatus == AtCommand.OperationStatusTypes.Hold)
            {
                return SetControlResume();
            }
            else
            {
                return SetControlHold(AtCommandControl.HoldModes.Mode1);
            }
        }

        /// <summary>
        /// Succeeds only when the echoed hold mode equals the request and the hold mask stays set.
        /// </summary>
        private bool SetControlHold(AtCommandControl.HoldModes mode)
        {
            var bRet = false;
            var atCmdControl = new AtCommandControl();

            atCmdControl.Hold = mode;
            atCmdControl.IsHoldMask = true;

            if (RequestAtCommand(ref atCmdControl) && (mode == atCmdControl.Hold) && atCmdControl.IsHoldMask)
            {
                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// Clears the hold mode and sets resume in the same command, with both masks set so both
        /// fields apply.
        /// </summary>
        private bool SetControlResume()
        {
            var bRet = false;
            var atCmdControl = new AtCommandControl();

            atCmdControl.Hold = AtCommandControl.HoldModes.None;
            atCmdControl.IsResume = true;
            atCmdControl.IsHoldMask = true;
            atCmdControl.IsResumeMask = true;

            // Only the resume bit and its mask are checked in the echo; the echoed hold mode is
            // not compared.
            if (RequestAtCommand(ref atCmdControl) && atCmdControl.IsResume && atCmdControl.IsResumeMask)
            {
                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// Sends a rollback or reset. Success needs the echoed option to equal the request, and it
        /// clears IsSaveRequired. A toast reports the result either way, for example "ROM Rollback
        /// failed."
        /// </summary>
        private bool SetRollback(AtCommandRollback.Options rollbackOption)
        {
            var bRet = false;
            var atCmdRollback = new AtCommandRollback();

            atCmdRollback.Option = rollbackOption;
            // An echo carrying a different option counts as failure.
            if (RequestAtCommand(ref atCmdRollback) && (rollbackOption == atCmdRollback.Option))
            {
                bRet = true;
                IsSaveRequired = false;
            }

            // Called from the worker; the toast goes through the dispatcher.
            if (bRet)
            {
                ShowNotificationOnUiThread(string.Format("ROM {0} successful.", rollbackOption));
            }
            else
            {
                ShowNotificationOnUiThread(string.Format("ROM {0} failed.", rollbackOption));
            }

            return bRet;
        }

        /// <summary>
        /// Requests a store on the drive. Success is the handler's result alone, and it clears
        /// IsSaveRequired.
        /// </summary>
        private bool SetSave()
        {
            var bRet = false;
            var atCmdSave = new AtCommandSave();

            if (RequestAtCommand(ref atCmdSave))
            {
                bRet = true;
                IsSaveRequired = false;
            }

            return bRet;
        }

        /// <summary>
        /// Reads one buffer record per call, so each worker cycle adds at most one sample. Status
        /// properties update before anything is checked. The result is false when the request
        /// fails, the drive is not ready, or the status is Error.
        /// </summary>
        private bool GetAutotuningResult(bool usingDebugLog = false)
        {
            var bRet = true;
            var atCmdBuffer = new AtCommandBuffer();

            // The assignment stores the request result in bRet, which is the return value if the
            // request fails.
            if (bRet = RequestAtCommand(ref atCmdBuffer, usingDebugLog))
            {
                // The buffer response carries readiness and status too, which is why the worker
                // loop skips GetControlStatus during result steps.
                IsAutotuningReady = atCmdBuffer.IsReady;
                OperationStatus = atCmdBuffer.OperationStatus;
                BufferState = atCmdBuffer.State;
                // A not-ready drive or an Error status returns false here, and
                // RunAutotuningResult's caller treats that as an error.
                if (atCmdBuffer.IsReady && (atCmdBuffer.OperationStatus != AtCommand.OperationStatusTypes.Error))
                {
                    // Empty means this read carried no new sample.
                    if (false == atCmdBuffer.Empty)
                    {
                        // The period is read again for each sample, from the sampling period's
                        // RawValue.
                        var pPeriod = GetDataSamplingPeriodValueMs();
                        // The time axis is the sample index times the sampling period in ms. For
                        // example, with a 0.8 ms period the 10th sample (index 10) sits at 8.0 ms.
                        // Speed reference and feedback are stored as received.
                        _spdBuffer.Add(new CAEItem(_spdBuffer.Count, _spdBuffer.Count * pPeriod, atCmdBuffer.SpeedReference, atCmdBuffer.SpeedFeedback));
                        // The buffer's position values are added to the running sums, so each
                        // stored point is the sum so far. Example: reference values 5, 5, 3 are
                        // stored as 5, 10, 13.
                        _positionReference += atCmdBuffer.PositionReference;
                        _positionFeedback += atCmdBuffer.PositionFeedback;
                        _posBuffer.Add(new CAEItem(_posBuffer.Count, _posBuffer.Count * pPeriod, _positionReference, _positionFeedback));
                        BufCount = _posBuffer.Count;
                    }
                }
                else
                {
                    bRet = false;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Polled every cycle outside result steps. It refreshes readiness and operation status,
        /// and the setters update controls and toasts.
        /// </summary>
        private bool GetControlStatus(bool usingDebugLog = false)
        {
            var atCmdControl = new AtCommandControl();

            var bRet = RequestAtCommand(ref atCmdControl, usingDebugLog);
            if (bRet)
            {
                IsAutotuningReady = atCmdControl.IsReady;
                OperationStatus = atCmdControl.OperationStatus;
            }

            return bRet;
        }

        /// <summary>
        /// Toggle: during a run it requests Stop. Otherwise it needs at least one selected phase,
        /// clears both buffers, rebinds the graph and requests the Autotuning sequence.
        /// </summary>
        private void StartAutotuning()
        {
            // Requesting Stop mid-run abandons the current step on the next worker cycle, because
            // a pending request wins in NextOperation.
            if (IsStarted)
            {
                // Stop Autotuning
                SetOperationRequested(OperationSequences.Stop);
            }
            else
            {
                // At least one phase must be selected by the flags the caller has just set.
                if (_inertiaEstimationFlag || _gainTuningFlag || _testRunFlag)
                {
                    // The buffers are cleared on the UI thread before the worker is asked to
                    // start, so the new run's samples start at index 0.
                    _posBuffer.Clear();
                    _spdBuffer.Clear();
                    // Rebinds the graph to the empty buffer and sets its sampling period from the
                    // current raw period.
                    SetGraphAttribute();
                    SetOperationRequested(OperationSequences.Autotuning);
                }
                else
                {
                    ShowMessageBox(Resources.StringText_SelectAutotuningOption, Resources.String_AT_Autotuning, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Public entry point for starting a run. Returns false for any other option and does
        /// nothing. True means only that the command was handled, not that a run started or
        /// succeeded.
        /// </summary>
        public bool StartAutotuning(OperationCommandOptions eCommand)
        {
            // Only the two run options start (or stop) a run, exactly as the view's buttons do.
            if ((eCommand != OperationCommandOptions.AutotuningStart) && (eCommand != OperationCommandOptions.TestRunStart))
            {
                return false;
            }

            // Takes the same path as the view's buttons, so the phase flags come from the check
            // boxes, or from the test-only setting.
            OperationAction(eCommand);
            return true;
        }

        /// <summary>
        /// Reads every MotionTypes value in enum order. Every read is attempted, and the result is
        /// false if any of them fails.
        /// </summary>
        private bool GetMotion()
        {
            var bRet = true;

            foreach (var m in Enum.GetValues(typeof(AtCommandMotion.MotionTypes)))
            {
                if (false == GetMotion((AtCommandMotion.MotionTypes)m))
                {
                    bRet = false;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Reads one motion set. On success it stores the position, speed and acceleration raw
        /// values and shows the drive's sampling period. Types other than Tuning and Test are
        /// requested but their responses are ignored.
        /// </summary>
        private bool GetMotion(AtCommandMotion.MotionTypes eType)
        {
            var atCmdMotion = new AtCommandMotion();
            atCmdMotion.RW = AtCommandBase.ReadWriteTypes.Read;
            atCmdMotion.Type = eType;

            var bRet = RequestAtCommand(ref atCmdMotion);
            if (bRet)
            {
                if (eType == AtCommandMotion.MotionTypes.Tuning)
                {
                    // Both branches show the drive's sampling period, so the period read last is
                    // the one displayed.
                    SetDataSamplingPeriodRawValue(atCmdMotion.DataSamplingPeriod, true);
                    TuningMotionData.PosMotionItem.RawVal = atCmdMotion.IncrementalPosition;
                    TuningMotionData.SpdMotionItem.RawVal = atCmdMotion.Speed;
                    // SpeedRpm is set from the converted speed before the acceleration's raw value
                    // is assigned, so the acceleration item holds the current speed when the value
                    // arrives.
                    TuningMotionData.AccMotionItem.SpeedRpm = TuningMotionData.SpdMotionItem.UsrCvt;
                    TuningMotionData.AccMotionItem.RawVal = atCmdMotion.AccDec;
                }
                else if (eType == AtCommandMotion.MotionTypes.Test)
                {
                    SetDataSamplingPeriodRawValue(atCmdMotion.DataSamplingPeriod, true);
                    TestMotionData.PosMotionItem.RawVal = atCmdMotion.IncrementalPosition;
                    TestMotionData.SpdMotionItem.RawVal = atCmdMotion.Speed;
                    TestMotionData.AccMotionItem.SpeedRpm = TestMotionData.SpdMotionItem.UsrCvt;
                    TestMotionData.AccMotionItem.RawVal = atCmdMotion.AccDec;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Routes to the write for the chosen motion set; any other type throws ArgumentException.
        /// </summary>
        private bool SetMotion(AtCommandMotion.MotionTypes eType)
        {
            if (eType == AtCommandMotion.MotionTypes.Tuning)
            {
                return SetMotionTuning();
            }
            else if (eType == AtCommandMotion.MotionTypes.Test)
            {
                return SetMotionTest();
            }
            else
            {
                // Unreachable with the two shown callers, which pass only Tuning or Test.
                throw (new ArgumentException());
            }
        }

        /// <summary>
        /// Writes the test motion set and the displayed sampling period. On success it stores the
        /// drive's echoed values as the new raw values, including the sampling period code.
        /// </summary>
        private bool SetMotionTest()
        {
            var bRet = false;
            var atCmdMotion = new AtCommandMotion();
            atCmdMotion.RW = AtCommandBase.ReadWriteTypes.Write;
            atCmdMotion.Type = AtCommandMotion.MotionTypes.Test;
            // Display is sent. After the echo, RawValue holds what the drive accepted, and that is
            // what the graph's time axis uses.
            atCmdMotion.DataSamplingPeriod = (byte)DataSamplingPeriod.Display;
            // Converted user values are cast to the command's field types: sbyte for position,
            // ushort for speed and acceleration.
            atCmdMotion.IncrementalPosition = (sbyte)TestMotionData.PosMotionItem.UsrCvt;
            atCmdMotion.Speed = (ushort)TestMotionData.SpdMotionItem.UsrCvt;
            atCmdMotion.AccDec = (ushort)TestMotionData.AccMotionItem.UsrCvt;

            bRet = RequestAtCommand(ref atCmdMotion);
            if (bRet)
            {
                // The echo replaces the raw values, so values the drive adjusted show up on the
                // next read.
                DataSamplingPeriod.RawValue = (DataSamplingPeriodTypes)atCmdMotion.DataSamplingPeriod;
                TestMotionData.PosMotionItem.RawVal = atCmdMotion.IncrementalPosition;
                TestMotionData.SpdMotionItem.RawVal = atCmdMotion.Speed;
                TestMotionData.AccMotionItem.RawVal = atCmdMotion.AccDec;
            }

            return bRet;
        }

        /// <summary>
        /// Same as SetMotionTest for the tuning motion set.
        /// </summary>
        private bool SetMotionTuning()
        {
            var bRet = false;
            var atCmdMotion = new AtCommandMotion();
            atCmdMotion.RW = AtCommandBase.ReadWriteTypes.Write;
            atCmdMotion.Type = AtCommandMotion.MotionTypes.Tuning;
            atCmdMotion.DataSamplingPeriod = (byte)DataSamplingPeriod.Display;
            atCmdMotion.IncrementalPosition = (sbyte)TuningMotionData.PosMotionItem.UsrCvt;
            atCmdMotion.Speed = (ushort)TuningMotionData.SpdMotionItem.UsrCvt;
            atCmdMotion.AccDec = (ushort)TuningMotionData.AccMotionItem.UsrCvt;

            bRet = RequestAtCommand(ref atCmdMotion);
            if (bRet)
            {
                DataSamplingPeriod.RawValue = (DataSamplingPeriodTypes)atCmdMotion.DataSamplingPeriod;
                TuningMotionData.PosMotionItem.RawVal = atCmdMotion.IncrementalPosition;
                TuningMotionData.SpdMotionItem.RawVal = atCmdMotion.Speed;
                TuningMotionData.AccMotionItem.RawVal = atCmdMotion.AccDec;
            }

            return bRet;
        }

        /// <summary>
        /// Reads every ConfigTypes value. Every read is attempted, and the result is false if any
        /// fails.
        /// </summary>
        private bool GetConfig()
        {
            var bRet = true;

            foreach (var m in Enum.GetValues(typeof(AtCommandConfig.ConfigTypes)))
            {
                if (false == GetConfig((AtCommandConfig.ConfigTypes)m))
                {
                    bRet = false;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Type0 carries inertia ratio, VelWn and VelKp, and Type1 carries PosKp and VelKi. Reads
        /// pass true to the setters; write echoes elsewhere pass false and are then checked with
        /// IsChanged.
        /// </summary>
        private bool GetConfig(AtCommandConfig.ConfigTypes eType)
        {
            var atCmdConfig = new AtCommandConfig();
            atCmdConfig.RW = AtCommandBase.ReadWriteTypes.Read;
            atCmdConfig.Type = eType;

            var bRet = RequestAtCommand(ref atCmdConfig);
            if (bRet)
            {
                // Any other ConfigTypes value is requested but its response is ignored.
                if (eType == AtCommandConfig.ConfigTypes.Type0)
                {
                    ConfigData.SetInertiaRatioValue(atCmdConfig.InertiaRatio, true);
                    ConfigData.SetVelWnValue(atCmdConfig.VelWn, true);
                    ConfigData.SetVelKpValue(atCmdConfig.VelKp, true);
                }
                else if (eType == AtCommandConfig.ConfigTypes.Type1)
                {
                    ConfigData.SetPosKpValue(atCmdConfig.PosKp, true);
                    ConfigData.SetVelKiValue(atCmdConfig.VelKi, true);
                }
            }

            return bRet;

        }

        /// <summary>
        /// Writes every ConfigTypes value in enum order. Every write is attempted, and the result
        /// is false if any fails. SetConfig(type) throws for a type without a writer.
        /// </summary>
        private bool SetConfig()
        {
            var bRet = true;

            foreach (var m in Enum.GetValues(typeof(AtCommandConfig.ConfigTypes)))
            {
                if (false == SetConfig((AtCommandConfig.ConfigTypes)m))
                {
                    bRet = false;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Dispatches one configuration write by type.
        /// </summary>
        private bool SetConfig(AtCommandConfig.ConfigTypes type)
        {
            bool bRet;

            if (AtCommandConfig.ConfigTypes.Type0 == type)
            {
                bRet = SetConfigType0();
            }
            else if (AtCommandConfig.ConfigTypes.Type1 == type)
            {
                bRet = SetConfigType1();
            }
            else
            {
                throw new ArgumentOutOfRangeException(type.ToString());
            }

            return bRet;
        }

        /// <summary>
        /// Manual mode writes only VelKp, with zeros in the bandwidth fields. Otherwise it writes
        /// VelWn and inertia ratio with VelKp 0. Success needs the echo to leave the written values
        /// unchanged, meaning the drive kept what was sent.
        /// </summary>
        private bool SetConfigType0()
        {
            var bRet = false;
            var atCmdConfig = new AtCommandConfig();
            atCmdConfig.RW = AtCommandBase.ReadWriteTypes.Write;
            atCmdConfig.Type = AtCommandConfig.ConfigTypes.Type0;

            // The mode picks which set of fields carries real values; the other set is sent as 0.
            if (ConfigData.IsManual) // Kp values only
            {
                atCmdConfig.VelWn = 0;
                atCmdConfig.InertiaRatio = 0;
                atCmdConfig.VelKp = ConfigData.VelKp.Display;

                if (RequestAtCommand(ref atCmdConfig))
                {
                    ConfigData.SetVelKpValue(atCmdConfig.VelKp, false);
                    // IsChanged still true after the echo means the drive returned a value other
                    // than the one displayed.
                    if (!ConfigData.VelKp.IsChanged)
                    {
                        bRet = true;
                    }
                }
            }
            else // Bandwidth values only
            {
                // The inertia ratio is cast to byte for the command field.
                atCmdConfig.VelWn = ConfigData.VelWn.Display;
                atCmdConfig.InertiaRatio = (byte)ConfigData.InertiaRatio.Display;
                atCmdConfig.VelKp = 0;

                if (RequestAtCommand(ref atCmdConfig))
                {
                    ConfigData.SetInertiaRatioValue(atCmdConfig.InertiaRatio, false);
                    ConfigData.SetVelWnValue(atCmdConfig.VelWn, false);
                    if (!ConfigData.InertiaRatio.IsChanged && !ConfigData.VelWn.IsChanged)
                    {
                        bRet = true;
                    }
                }
            }

            return bRet;
        }

        /// <summary>
        /// Only manual mode writes PosKp and VelKi. Otherwise nothing is sent and the write counts
        /// as successful.
        /// </summary>
        private bool SetConfigType1()
        {
            var bRet = false;
            var atCmdConfig = new AtCommandConfig();
            atCmdConfig.RW = AtCommandBase.ReadWriteTypes.Write;
            atCmdConfig.Type = AtCommandConfig.ConfigTypes.Type1;

            if (ConfigData.IsManual)
            {
                atCmdConfig.PosKp = ConfigData.PosKp.Display;
                atCmdConfig.VelKi = ConfigData.VelKi.Display;

                if (RequestAtCommand(ref atCmdConfig))
                {
                    ConfigData.SetPosKpValue(atCmdConfig.PosKp, false);
                    ConfigData.SetVelKiValue(atCmdConfig.VelKi, false);
                    if (!ConfigData.PosKp.IsChanged && !ConfigData.VelKi.IsChanged)
                    {
                        bRet = true;
                    }
                }
            }
            else
            {
                // In bandwidth mode the Type1 gains are left to the drive.
                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// Writes VelWn only if it changed, and sends VelKp's raw value with it. Success needs both
        /// echoes to leave the values unchanged. An unchanged VelWn sends nothing and returns true.
        /// </summary>
        private bool WriteConfigBandwidth()
        {
            var bRet = true;

            if (ConfigData.VelWn.IsChanged)
            {
                var atCmdConfig = new AtCommandConfig();
                atCmdConfig.RW = AtCommandBase.ReadWriteTypes.Write;
                atCmdConfig.Type = AtCommandConfig.ConfigTypes.Type0;
                atCmdConfig.VelWn = ConfigData.VelWn.Display;
                atCmdConfig.InertiaRatio = 0;
                // VelKp's raw value goes along with VelWn; after the echo, the IsChanged check
                // below covers VelKp too.
                atCmdConfig.VelKp = ConfigData.VelKp.RawValue;
                if (RequestAtCommand(ref atCmdConfig))
                {
                    ConfigData.SetVelWnValue(atCmdConfig.VelWn, false);
                    ConfigData.SetVelKpValue(atCmdConfig.VelKp, false);
                    // Either value still differing after the echo counts as failure.
                    if (ConfigData.VelWn.IsChanged || ConfigData.VelKp.IsChanged)
                    {
                        bRet = false;
                    }
                }
                else
                {
                    bRet = false;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Writes only the manual gains that changed: VelKp through Type0, then PosKp and VelKi
        /// through Type1. Any failed request or mismatched echo returns false. When everything
        /// succeeds, manual mode is switched off.
        /// </summary>
        private bool WriteConfigManual()
        {
            var bRet = true;

            // One command object is reused for both writes; the Type1 write changes only its type
            // and the two gain fields.
            var atCmdConfig = new AtCommandConfig();
            atCmdConfig.RW = AtCommandBase.ReadWriteTypes.Write;

            if (ConfigData.VelKp.IsChanged)
            {
                atCmdConfig.Type = AtCommandConfig.ConfigTypes.Type0;
                atCmdConfig.VelWn = 0;
                atCmdConfig.InertiaRatio = 0;
                atCmdConfig.VelKp = ConfigData.VelKp.Display;
                if (RequestAtCommand(ref atCmdConfig))
                {
                    ConfigData.SetVelKpValue(atCmdConfig.VelKp, false);
                    if (ConfigData.VelKp.IsChanged)
                    {
                        bRet = false;
                    }
                }
                else
                {
                    bRet = false;
                }
            }

            // PosKp and VelKi always travel together in one Type1 write, even if only one of them
            // changed.
            if (ConfigData.PosKp.IsChanged || ConfigData.VelKi.IsChanged)
            {
                atCmdConfig.Type = AtCommandConfig.ConfigTypes.Type1;
                atCmdConfig.PosKp = ConfigData.PosKp.Display;
                atCmdConfig.VelKi = ConfigData.VelKi.Display;
                if (RequestAtCommand(ref atCmdConfig))
                {
                    ConfigData.SetPosKpValue(atCmdConfig.PosKp, false);
                    ConfigData.SetVelKiValue(atCmdConfig.VelKi, false);
                    if (ConfigData.PosKp.IsChanged || ConfigData.VelKi.IsChanged)
                    {
                        bRet = false;
                    }
                }
                else
                {
                    bRet = false;
                }
            }

            // IsManual is cleared only when every attempted write succeeded. It is also cleared
            // when nothing had changed.
            if (bRet)
            {
                ConfigData.IsManual = false;
            }

            return bRet;
        }

        /// <summary>
        /// Modal OK/Cancel question with Cancel as the default. Returns true only when the user
        /// picks OK.
        /// </summary>
        private bool RetryAutotuningEnablePopup()
        {
            return MessageBoxResult.OK == MessageBox.Show("Auto-tuning 기능을 활성화할 수 없습니다. 재시도하고 계속 진행하시겠습니까?", "Auto-tuning", MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
        }
        #endregion
        
        #region For Operation Controller
        /// <summary>
        /// The private setter keeps changes inside this class; the worker and StartOperationProcess
        /// are the writers.
        /// </summary>
        public OperationSequences OperationSequence
        {
            get { return _operationSequence; }
            private set { SetProperty(ref _operationSequence, value, () => OperationSequence); }
        }

        public OperationStepTypes OperationStep
        {
            get { return _operationStep; }
            private set { SetProperty(ref _operationStep, value, () => OperationStep); }
        }

        /// <summary>
        /// Bindable counter; its setter only notifies.
        /// </summary>
        public uint OperationWrokingCount
        {
            get { return _operationWrokingCount; }
            set { SetProperty(ref _operationWrokingCount, value, () => OperationWrokingCount); }
        }

        public uint OperationFailCount
        {
            get { return _operationFailCount; }
            set { SetProperty(ref _operationFailCount, value, () => OperationFailCount); }
        }

        /// <summary>
        /// Written by NextOperationInitialize: false at the start and on failure, true when the
        /// motion data has loaded.
        /// </summary>
        public bool IsInitialized
        {
            get { return _initialized; }
            set { SetProperty(ref _initialized, value, () => IsInitialized); }
        }

        /// <summary>
        /// Updated from each buffer read, and reset to Empty by ClearOperationFlag when a phase
        /// starts.
        /// </summary>
        public AtCommandBuffer.BufferState BufferState
        {
            get { return _bufferState; }
            set { SetProperty(ref _bufferState, value, () => BufferState); }
        }

        /// <summary>
        /// Turning it on shows a toast once; RunAutotuningResult sets it after its overflow warning
        /// so the warning is not repeated.
        /// </summary>
        public bool IsBufferOverflowed
        {
            get { return _bufferOverflowed; }
            set
            {
                if (SetProperty(ref _bufferOverflowed, value, () => IsBufferOverflowed))
                {
                    if (_bufferOverflowed)
                    {
                        ShowNotificationOnUiThread("Buffer overflowed.");
                    }
                }
            }
        }

        /// <summary>
        /// Called at the start of each tuning or test phase. It resets the buffer state, the
        /// overflow warning and the position sums, so each phase's positions start at 0.
        /// </summary>
        private void ClearOperationFlag()
        {
            BufferState = AtCommandBuffer.BufferState.Empty;
            IsBufferOverflowed = false;
            _positionReference = 0;
            _positionFeedback = 0;
        }

        /// <summary>
        /// True only when both the sequence and the step are Standby. CanExit uses it to refuse
        /// exit during any other work.
        /// </summary>
        private bool IsOperationStandby()
        {
            return ((OperationSequence == OperationSequences.Standby) && (OperationStep == OperationStepTypes.Standby));
        }

        /// <summary>
        /// An Undefined option is stored but requests nothing.
        /// </summary>
        private void RequestOperationRollback(AtCommandRollback.Options rollbackOption)
        {
            _rollbackOptionRequested = rollbackOption;
            if (AtCommandRollback.Options.Undefined != rollbackOption)
            {
                // Rollback
                SetOperationRequested(OperationSequences.Rollback);
            }
        }

        /// <summary>
        /// Posts the Save sequence; the worker runs it on its next cycle.
        /// </summary>
        private void RequestOperationSave()
        {
            SetOperationRequested(OperationSequences.Save);
        }

        /// <summary>
        /// Worker loop: sleep, poll slave status, then advance and run one step. A step failure or
        /// an alarm becomes the error input of the next RunOperation. While an alarm stays set,
        /// every cycle is an error, so the Standby handler keeps discarding requests and no
        /// sequence can start.
        /// </summary>
        private void RunOperationProcess()
        {
            // done starts true so the first handler call can move past the Standby step at once.
            var done = true;
            var error = false;

            while (_operationRunning)
            {
                // A negative cycle time, as set during result steps, skips the sleep entirely.
                if (0 <= _operationCycleTime)
                {
                    Thread.Sleep(_operationCycleTime);
                }
                
                // A failed status read asks the window to exit but does not stop the loop. The
                // worker keeps cycling until Stop clears the flag.
                if (GetSlaveStatus())
                {
                    if (IsConnected)
                    {
                        // None sequential cyclic task
                        if (ServoAlarmNo > 0)
                        {
                            // This error is passed into the next RunOperation call below. After
                            // that call, error holds only the step result.
                            error = true;
                        }

                        // Result steps skip this poll because the buffer read in the step already
                        // refreshes readiness and status.
                        if ((OperationStep != OperationStepTypes.JEstimationResult) && (OperationStep != OperationStepTypes.GainTuningResult) && (OperationStep != OperationStepTypes.TestRunResult))
                        {
                            GetControlStatus();
                        }
                    }
                }
                else
                {
                    // Invoke blocks the worker until the UI thread has handled the exit request.
                    Dispatcher.Invoke(() =>
                    {
                        RequestExit(false);
                    });
                }

                // Operation sequential activity
                error = (false == RunOperation(ref done, error));
            }
        }

        /// <summary>
        /// Sets the starting sequence at its Standby step directly, before the thread exists, so no
        /// lock is needed. Then it starts the background worker.
        /// </summary>
        private void StartOperationProcess(OperationSequences initSequence = OperationSequences.Standby)
        {
            SetOperation(initSequence);
            _operationRunning = true;
            _operationThread = new Thread(new ThreadStart(RunOperationProcess));
            // A background thread does not keep the process alive once the foreground threads end.
            _operationThread.IsBackground = true;
            _operationThread.Start();
        }

        /// <summary>
        /// Only clears the loop flag. The thread leaves after the cycle it is in, and nothing waits
        /// for it.
        /// </summary>
        private void StopOperationProcess()
        {
            _operationRunning = false;
        }

        /// <summary>
        /// Decides the step first, then runs it in the same cycle. The step reports through done
        /// and its return value, which the next cycle's NextOperation uses. Example: in Standby the
        /// step sets done to true, so a newly requested sequence moves to its first step on the
        /// following cycle.
        /// </summary>
        private bool RunOperation(ref bool done, bool error)
        {
            var bRet = false;

            // The return value is not used; transitions work only through the state they change.
            NextOperation(ref done, error);

            switch (OperationStep)
            {
                // The Standby step always succeeds and sets done. It also brings the cycle time
                // back to 30 ms after no-sleep polling.
                case OperationStepTypes.Standby:
                    {
                        bRet = true;
                        done = true;
                        _operationCycleTime = 30;
                    }
                    break;
                case OperationStepTypes.SlaveParameterGet:
                    bRet = RunGetSlaveParameter(ref done);
                    break;
                case OperationStepTypes.ConfigDataGet:
                    bRet = RunGetConfigData(ref done);
                    break;
                case OperationStepTypes.ConfigDataSet:
                    bRet = RunSetConfigData(ref done);
                    break;
                case OperationStepTypes.MotionDataGet:
                    bRet = RunGetMotionData(ref done);
                    break;
                case OperationStepTypes.MotionDataSet:
                    bRet = RunSetMotionData(ref done);
                    break;
                // A request step and its suffix-1 variant run the same action; only the sequence
                // handlers tell them apart.
                case OperationStepTypes.ServoEnableRequest:
                case OperationStepTypes.ServoEnableRequest1:
                    bRet = RunEnableServoRequest(ref done);
                    break;
                case OperationStepTypes.ServoEnableResponse:
                case OperationStepTypes.ServoEnableResponse1:
                    bRet = RunEnableServoResponse(ref done, ServoEnableTimeout);
                    break;
                case OperationStepTypes.AutotuningEnableRequest:
                case OperationStepTypes.AutotuningEnableRequest1:
                    bRet = RunAutotuningEnable(ref done);
                    break;
                case OperationStepTypes.AutotuningEnableResponse:
                case OperationStepTypes.AutotuningEnableResponse1:
                    bRet = RunAutotuningEnableComplete(ref done, AtEnableTimeout);
                    break;
                case OperationStepTypes.JEstimationStart:
                    bRet = RunAutotuningJEstimation(ref done);
                    break;
                case OperationStepTypes.GainTuningStart:
                    bRet = RunAutotuningGainTuning(ref done);
                    break;
                case OperationStepTypes.TestRunStart:
                    bRet = RunAutotuningTestRun(ref done);
                    break;
                case OperationStepTypes.JEstimationResult:
                case OperationStepTypes.GainTuningResult:
                case OperationStepTypes.TestRunResult:
                case OperationStepTypes.StopResult:
                    // Result steps poll the buffer with no sleep so samples are drained as fast as
                    // possible.
                    _operationCycleTime = Timeout.Infinite;
                    bRet = RunAutotuningResult(ref done);
                    break;
                case OperationStepTypes.AutotuningFinish:
                    bRet = RunAutotuningFinish(ref done);
                    break;
                case OperationStepTypes.Stop:
                    bRet = RunAutotuningStop(ref done);
                    break;
                case OperationStepTypes.Hold:
                    bRet = RunAutotuningHold(ref done);
                    break;
                case OperationStepTypes.Resume:
                    bRet = RunAutotuningResume(ref done);
                    break;
                case OperationStepTypes.Rollback:
                    bRet = RunOperationRollback(ref done);
                    break;
                case OperationStepTypes.RollbackComplete:
                    bRet = RunOperationRollbackComplete(ref done);
                    break;
                case OperationStepTypes.Save:
                    bRet = RunOperationSave(ref done);
                    break;
                case OperationStepTypes.WatiTime:
                case OperationStepTypes.WatiTime1:
                case OperationStepTypes.WatiTime2:
                    bRet = RunOperationWaitTime(ref done);
                    break;
                // An Undefined step returns false, which the next cycle treats as an error and
                // sends back to Standby.
                case OperationStepTypes.Undefined:
                    bRet = false;
                    break;
                // Any step without a case throws on the worker thread.
                default:
                    throw new NotSupportedException();
            }

            return bRet;
        }

        /// <summary>
        /// A pending request wins, but only on a cycle without error. Taking it abandons the
        /// current step, and the sequence handler is skipped for that cycle. On error, the handler
        /// runs instead; its error branch discards pending requests and returns to Standby.
        /// </summary>
        private bool NextOperation(ref bool done, bool error)
        {
            var bRet = false;

            // SetOperation() consumes the request as a side effect, so it runs only when error is
            // false.
            if (false == error && SetOperation())
            {
                // Stop the current operation and ready for the new operation
                bRet = true;
            }
            else
            {
                // Each handler sets done back to false after choosing, so the next step must
                // report completion again.
                if (OperationSequences.Standby == OperationSequence)
                {
                    bRet = NextOperationStandby(ref done, error);
                }
                else if (OperationSequences.Initialize == OperationSequence)
                {
                    bRet = NextOperationInitialize(ref done, error);
                }
                else if (OperationSequences.Activate == OperationSequence)
                {
                    bRet = NextOperationActivate(ref done, error);
                }
                else if (OperationSequences.Deactivate == OperationSequence)
                {
                    bRet = NextOperationDeactivate(ref done, error);
                }
                else if (OperationSequences.Stop == OperationSequence)
                {
                    bRet = NextOperationStop(ref done, error);
                }
                else if (OperationSequences.Autotuning == OperationSequence || OperationSequences.TestRun == OperationSequence)
                {
                    bRet = NextOperationAutotuning(ref done, error);
                }
                else if (OperationSequences.Rollback == OperationSequence || OperationSequences.Reset == OperationSequence)
                {
                    bRet = NextOperationRollback(ref done, error);
                }
                else if (OperationSequences.Save == OperationSequence)
                {
                    bRet = NextOperationSave(ref done, error);
                }
                else
                {
                    bRet = false;

                    throw new NotSupportedException(
                        string.Format("OperationSequence: {0}", OperationSequence)
                    );
                }
            }

            return bRet;
        }

        /// <summary>
        /// Activation order: servo on, wait for servo, autotuning enable, wait for ready, read
        /// config, read motion, then Standby. Any error returns to Standby and shows a failure box.
        /// </summary>
        private bool NextOperationActivate(ref bool done, bool error)
        {
            var bRet = true;

            // The error branch drops pending requests so a command posted during the failing step
            // does not start right after it.
            if (error)
            {
                // Wait until the desired operation is set (or accepted)
                ResetOperationRequested();
                SetOperation(OperationSequences.Standby, OperationStepTypes.Standby);

                ShowMessageBox(Resources.StringText_FailEnableAutotuning, Resources.String_AT_Autotuning, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else if (done)
            {
                // Each branch below runs only after the previous step reported done.
                if (OperationStepTypes.Standby == OperationStep)
                {
                    _servoEnableRequested = true;
                    OperationStep = OperationStepTypes.ServoEnableRequest;
                }
                else if (OperationStepTypes.ServoEnableRequest == OperationStep)
                {
                    OperationStep = OperationStepTypes.ServoEnableResponse;
                }
                else if (OperationStepTypes.ServoEnableResponse == OperationStep)
                {
                    _autotuningEnableRequested = true;
                    OperationStep = OperationStepTypes.AutotuningEnableRequest;
                }
                else if (OperationStepTypes.AutotuningEnableRequest == OperationStep)
                {
                    OperationStep = OperationStepTypes.AutotuningEnableResponse;
                }
                else if (OperationStepTypes.AutotuningEnableResponse == OperationStep)
                {
                    OperationStep = OperationStepTypes.ConfigDataGet;
                }
                else if (OperationStepTypes.ConfigDataGet == OperationStep)
                {
                    OperationStep = OperationStepTypes.MotionDataGet;
                }
                else if (OperationStepTypes.MotionDataGet == OperationStep)
                {
                    // Returning to Standby/Standby ends the sequence; the Standby step then idles.
                    SetOperation(OperationSequences.Standby, OperationStepTypes.Standby);
                }
                else
                {
                    bRet = false;
                    throw new NotSupportedException();
                }
            }

            // Cleared on every path so no step is skipped without reporting done again.
            done = false;
            return bRet;
        }

        /// <summary>
        /// Run order: servo on, autotuning enable, write config, write motion, then the selected
        /// phases in fixed order (inertia estimation, gain tuning, test run), then a config read.
        /// Example: with only gain tuning and test run selected, the path after MotionDataSet is
        /// GainTuningStart, GainTuningResult, TestRunStart, TestRunResult, AutotuningFinish.
        /// </summary>
        private bool NextOperationAutotuning(ref bool done, bool error)
        {
            var bRet = true;

            // An error also clears IsStarted and unlocks the graph so the view leaves its running
            // state.
            if (error)
            {
                // Wait until the desired operation is set (or accepted)
                ResetOperationRequested();
                SetOperation(OperationSequences.Standby, OperationStepTypes.Standby);
                IsStarted = false;
                SetGraphLock(false);

                ShowMessageBox(Resources.StringText_ErrorOccurredDuringAutotuning, Resources.String_AT_Autotuning, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else if (done)
            {
                if (OperationStepTypes.Standby == OperationStep)
                {
                    // The run's start is marked here on the worker thread. SetGraphLock and
                    // SetRawDataList reach the graph through the dispatcher.
                    IsStarted = true;
                    SetGraphLock(true);
                    SetRawDataList();

                    _servoEnableRequested = true;
                    OperationStep = OperationStepTypes.ServoEnableRequest;
                }
                else if (OperationStepTypes.ServoEnableRequest == OperationStep)
                {
                    OperationStep = OperationStepTypes.ServoEnableResponse;
                }
                else if (OperationStepTypes.ServoEnableResponse == OperationStep)
                {
                    _autotuningEnableRequested = true;
                    OperationStep = OperationStepTypes.AutotuningEnableRequest;
                }
                else if (OperationStepTypes.AutotuningEnableRequest == OperationStep)
                {
                    OperationStep = OperationStepTypes.AutotuningEnableResponse;
                }
                else if (OperationStepTypes.AutotuningEnableResponse == OperationStep)
                {
                    OperationStep = OperationStepTypes.ConfigDataSet;
                }
                else if (OperationStepTypes.ConfigDataSet == OperationStep)
                {
                    OperationStep = OperationStepTypes.MotionDataSet;
                }
                else if (OperationStepTypes.MotionDataSet == OperationStep)
                {
                    // This chain and the two after the result steps pick the first selected phase
                    // still to come.
                    if (_inertiaEstimationFlag)
                    {
                        OperationStep = OperationStepTypes.JEstimationStart;
                    }
                    else if (_gainTuningFlag)
                    {
                        OperationStep = OperationStepTypes.GainTuningStart;
                    }
                    else if (_testRunFlag)
                    {
                        OperationStep = OperationStepTypes.TestRunStart;
                    }
                    else
                    {
                        OperationStep = OperationStepTypes.AutotuningFinish;
                    }
                }
                else if (OperationStepTypes.JEstimationStart == OperationStep)
                {
                    OperationStep = OperationStepTypes.JEstimationResult;
                }
                else if (OperationStepTypes.JEstimationResult == OperationStep)
                {
                    // After inertia estimation, only the later phases are considered.
                    if (_gainTuningFlag)
                    {
                        OperationStep = OperationStepTypes.GainTuningStart;
                    }
                    else if (_testRunFlag)
                    {
                        OperationStep = OperationStepTypes.TestRunStart;
                    }
                    else
                    {
                        OperationStep = OperationStepTypes.AutotuningFinish;
                    }
                }
                else if (OperationStepTypes.GainTuningStart == OperationStep)
                {
                    OperationStep = OperationStepTypes.GainTuningResult;
                }
                else if (OperationStepTypes.GainTuningResult == OperationStep)
                {
                    if (_testRunFlag)
                    {
                        OperationStep = OperationStepTypes.TestRunStart;
                    }
                    else
                    {
                        OperationStep = OperationStepTypes.AutotuningFinish;
                    }
                }
                else if (OperationStepTypes.TestRunStart == OperationStep)
                {
                    OperationStep = OperationStepTypes.TestRunResult;
                }
                else if (OperationStepTypes.TestRunResult == OperationStep)
                {
                    OperationStep = OperationStepTypes.AutotuningFinish;
                }
                else if (OperationStepTypes.AutotuningFinish == OperationStep)
                {
                    // A normal end returns to Standby, clears IsStarted and unlocks the graph.
                    SetOperation(OperationSequences.Standby, OperationStepTypes.Standby);
                    IsStarted = false;
                    SetGraphLock(false);
                }
                else
                {
                    bRet = false;
                    IsStarted = false;
                    SetGraphLock(false);
                    throw new NotSupportedException();
                }
            }

            done = false;
            return bRet;
        }

        /// <summary>
        /// Deactivation runs in the reverse order of activation: autotuning off first, then servo
        /// off.
        /// </summary>
        private bool NextOperationDeactivate(ref bool done, bool error)
        {
            var bRet = true;

            if (error)
            {
                // Wait until the desired operation is set (or accepted)
                ResetOperationRequested();
                SetOperation(OperationSequences.Standby, OperationStepTypes.Standby);

                ShowMessageBox(Resources.StringText_FailDisableAutotuning, Resources.String_AT_Autotuning, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else if (done)
            {
                if (OperationStepTypes.Standby == OperationStep)
                {
                    // Requesting false makes the response step wait for the drive to report not
                    // ready.
                    _autotuningEnableRequested = false;
                    OperationStep = OperationStepTypes.AutotuningEnableRequest;
                }
                else if (OperationStepTypes.AutotuningEnableRequest == OperationStep)
                {
                    OperationStep = OperationStepTypes.AutotuningEnableResponse;
                }
                else if (OperationStepTypes.AutotuningEnableResponse == OperationStep)
                {
                    _servoEnableRequested = false;
                    OperationStep = OperationStepTypes.ServoEnableRequest;
                }
                else if (OperationStepTypes.ServoEnableRequest == OperationStep)
                {
                    OperationStep = OperationStepTypes.ServoEnableResponse;
                }
                else if (OperationStepTypes.ServoEnableResponse == OperationStep)
                {
                    SetOperation(OperationSequences.Standby, OperationStepTypes.Standby);
                }
                else
                {
                    bRet = false;
                    throw new NotSupportedException();
                }
            }

            done = false;
            return bRet;
        }

        /// <summary>
        /// Initialization order: drive parameters, config, motion. Failure shows the not-available
        /// notice and hides the waiting indicator. Success sets IsInitialized.
        /// </summary>
        private bool NextOperationInitialize(ref bool done, bool error)
        {
            var bRet = true;

            // The error branch also drops pending requests and returns to Standby, like the other
            // handlers.
            if (error)
            {
                IsInitialized = false;
                NoticeNotAvailableVisibility = System.Windows.Visibility.Visible;
                ProcessWaitingIndicatorText = "Initialization failed.";
                IsProcessWaitingIndicatorVisible = false;
                // Wait until the desired operation is set (or accepted)
                ResetOperationRequested();
                SetOperation(OperationSequences.Standby, OperationStepTypes.Standby);
            }
            else if (done)
            {
                // The waiting indicator stays visible until the motion data loads or an error
                // occurs.
                if (OperationStepTypes.Standby == OperationStep)
                {
                    IsInitialized = false;
                    IsProcessWaitingIndicatorVisible = true;
                    OperationStep = OperationStepTypes.SlaveParameterGet;
                    ProcessWaitingIndicatorText = "Initialization started.";
                }
                else if (OperationStepTypes.SlaveParameterGet == OperationStep)
                {
                    OperationStep = OperationStepTypes.ConfigDataGet;
                    ProcessWaitingIndicatorText = "Parameter loaded.";
                }
                else if (OperationStepTypes.ConfigDataGet == OperationStep)
                {
                    OperationStep = OperationStepTypes.MotionDataGet;
                    ProcessWaitingIndicatorText = "Config data loaded.";
                }
                else if (OperationStepTypes.MotionDataGet == OperationStep)
                {
                    // IsInitialized becomes true only after all three loads succeed.
                    IsInitialized = true;
                    IsProcessWaitingIndicatorVisible = false;
                    ProcessWaitingIndicatorText = "Motion data loaded.";
                    SetOperation(OperationSequences.Standby, OperationStepTypes.Standby);
                }
                else
                {
                    bRet = false;
                    throw new NotSupportedException(OperationStep.ToString());
                }
            }

            done = false;
            return bRet;
        }

        /// <summary>
        /// Rollback order: send the option, read the config back so the view shows the restored
        /// gains, then clear the request and return to Standby.
        /// </summary>
        private bool NextOperationRollback(ref bool done, bool error)
        {
            var bRet = true;

            if (error)
            {
                // Wait until the desired operation is set (or accepted)
                ResetOperationRequested();
                SetOperation(OperationSequences.Standby, OperationStepTypes.Standby);

                ShowMessageBox(Resources.StringText_AnErrorOccurredRollbackOrReset, Resources.String_AT_Autotuning, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else if (done)
            {
                if (OperationStepTypes.Standby == OperationStep)
                {
                    OperationStep = OperationStepTypes.Rollback;
                }
                else if (OperationStepTypes.Rollback == OperationStep)
                {
                    // Reading back is required because the drive's values change without any write
                    // from this view.
                    OperationStep = OperationStepTypes.ConfigDataGet;
                }
                else if (OperationStepTypes.ConfigDataGet == OperationStep)
                {
                    OperationStep = OperationStepTypes.RollbackComplete;
                }
                else if (OperationStepTypes.RollbackComplete == OperationStep)
                {
                    OperationStep = OperationStepTypes.Standby;
                    SetOperation(OperationSequences.Standby, OperationStepTypes.Standby);
                }
                else
                {
                    throw new ArgumentException(OperationStep.ToString());
                }
            }

            done = false;
            return bRet;
        }

        /// <summary>
        /// Save order: write config, disable autotuning, servo off, wait, store, servo on, enable
        /// autotuning. The second half uses the suffix-1 steps so its branches differ from the
        /// first half's.
        /// </summary>
        private bool NextOperationSave(ref bool done, bool error)
        {
            var bRet = true;

            if (error)
            {
                // Wait until the desired operation is set (or accepted)
                ResetOperationRequested();
                SetOperation(OperationSequences.Standby, OperationStepTypes.Standby);

                ShowMessageBox(Resources.StringText_AnErrorOccurredWhileSaving, Resources.String_AT_Autotuning, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else if (done)
            {
                if (OperationStepTypes.Standby == OperationStep)
                {
                    OperationStep = OperationStepTypes.ConfigDataSet;
                }
                else if (OperationStepTypes.ConfigDataSet == OperationStep)
                {
                    // Autotuning is turned off before the servo, the same order as deactivation.
                    _autotuningEnableRequested = false;
                    OperationStep = OperationStepTypes.AutotuningEnableRequest;
                }
                else if (OperationStepTypes.AutotuningEnableRequest == OperationStep)
                {
                    OperationStep = OperationStepTypes.AutotuningEnableResponse;
                }
                else if (OperationStepTypes.AutotuningEnableResponse == OperationStep)
                {
                    _servoEnableRequested = false;
                    OperationStep = OperationStepTypes.ServoEnableRequest;
                }
                else if (OperationStepTypes.ServoEnableRequest == OperationStep)
                {
                    OperationStep = OperationStepTypes.ServoEnableResponse;
                }
                else if (OperationStepTypes.ServoEnableResponse == OperationStep)
                {
                    // The wait gives the drive a fixed pause in servo-off state before the store.
                    _waitTimeRequested = ServoEnableWaitTime;
                    OperationStep = OperationStepTypes.WatiTime;
                }
                else if (OperationStepTypes.WatiTime == OperationStep)
                {
                    OperationStep = OperationStepTypes.Save;
                }
                else if (OperationStepTypes.Save == OperationStep)
                {
                    // After the store, the servo and autotuning come back on, so the user stays in
                    // the activated state.
                    _servoEnableRequested = true;
                    OperationStep = OperationStepTypes.ServoEnableRequest1;
                }
                else if (OperationStepTypes.ServoEnableRequest1 == OperationStep)
                {
                    OperationStep = OperationStepTypes.ServoEnableResponse1;
                }
                else if (OperationStepTypes.ServoEnableResponse1 == OperationStep)
                {
                    _autotuningEnableRequested = true;
                    OperationStep = OperationStepTypes.AutotuningEnableRequest1;
                }
                else if (OperationStepTypes.AutotuningEnableRequest1 == OperationStep)
                {
                    OperationStep = OperationStepTypes.AutotuningEnableResponse1;
                }
                else if (OperationStepTypes.AutotuningEnableResponse1 == OperationStep)
                {
                    OperationStep = OperationStepTypes.Standby;
                    SetOperation(OperationSequences.Standby, OperationStepTypes.Standby);
                }
                else
                {
                    throw new ArgumentException(OperationStep.ToString());
                }
            }

            done = false;
            return bRet;
        }

        /// <summary>
        /// With no error, Standby stays Standby; only a request taken in NextOperation moves it.
        /// </summary>
        private bool NextOperationStandby(ref bool done, bool error)
        {
            var bRet = true;

            if (error)
            {
                // Wait until the desired operation is set (or accepted)
                ResetOperationRequested();
                SetOperation(OperationSequences.Standby, OperationStepTypes.Standby);

            }
            else
            {
                // Self transition
            }

            done = false;
            return bRet;
        }

        /// <summary>
        /// Stop order: send the stop command, drain the buffer until Idle and Empty, read the
        /// config back, then Standby. Steps outside this chain leave the sequence unchanged.
        /// </summary>
        private bool NextOperationStop(ref bool done, bool error)
        {
            var bRet = true;

            if (error)
            {
                // Wait until the desired operation is set (or accepted)
                ResetOperationRequested();
                SetOperation(OperationSequences.Standby, OperationStepTypes.Standby);
                IsStarted = false;
                SetGraphLock(false);

                ShowMessageBox(Resources.StringText_ErrorOccurredDuringAutotuning, Resources.String_AT_Autotuning, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else if (done)
            {
                if (OperationStepTypes.Standby == OperationStep)
                {
                    OperationStep = OperationStepTypes.Stop;
                }
                else if (OperationStepTypes.Stop == OperationStep)
                {
                    OperationStep = OperationStepTypes.StopResult;
                }
                else if (OperationStepTypes.StopResult == OperationStep)
                {
                    OperationStep = OperationStepTypes.AutotuningFinish;
                }
                else if (OperationStepTypes.AutotuningFinish == OperationStep)
                {
                    // The end of a stop also clears IsStarted and unlocks the graph.
                    SetOperation(OperationSequences.Standby, OperationStepTypes.Standby);
                    IsStarted = false;
                    SetGraphLock(false);
                }
            }

            done = false;
            return bRet;
        }

        /// <summary>
        /// Sends the requested enable state. On success it restarts the shared timer so the
        /// response step can time out. A failed send returns false, which aborts the sequence on
        /// the next cycle; there is no retry.
        /// </summary>
        private bool RunAutotuningEnable(ref bool done)
        {
            var bRet = SetControlEnable(_autotuningEnableRequested);
            if (bRet)
            {
                done = true;
                _operationTimer.Restart();
            }
            else
            {
                done = false;
            }

            return bRet;
        }

        /// <summary>
        /// Waits until IsAutotuningReady equals the request. The status poll in each worker cycle
        /// refreshes it. Fails after the timeout: with AtEnableTimeout 1000, a mismatch still
        /// present after more than 1000 ms since the request ends the sequence.
        /// </summary>
        private bool RunAutotuningEnableComplete(ref bool done, long timeoutMilliseconds)
        {
            var bRet = true;

            // A match resets the timer, leaving it stopped for the next step that needs it.
            if (IsAutotuningReady == _autotuningEnableRequested)
            {
                done = true;
                _operationTimer.Reset();
            }
            else
            {
                // A timeout of 0 or less waits with no limit.
                if (0 < timeoutMilliseconds)
                {
                    if (_operationTimer.ElapsedMilliseconds > timeoutMilliseconds)
                    {
                        bRet = false;
                        done = false;
                        _operationTimer.Reset();
                    }
                }
            }

            return bRet;
        }

        /// <summary>
        /// Reads the resulting gains back into ConfigData. They count as unsaved only when a tuning
        /// phase ran, because a test run alone changes no gains.
        /// </summary>
        private bool RunAutotuningFinish(ref bool done)
        {
            var bRet = GetConfig();
            if (bRet)
            {
                done = true;
                // Reading back the tuned gains marks the result as unsaved; a test run alone
                // changes no gains.
                if (_inertiaEstimationFlag || _gainTuningFlag)
                {
                    IsSaveRequired = true;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Starts gain tuning alone after clearing the per-phase buffer state. done stays false on
        /// failure, and the false result aborts the run.
        /// </summary>
        private bool RunAutotuningGainTuning(ref bool done)
        {
            ClearOperationFlag();
            var bRet = SetControl(AtCommandControl.ControlTypes.GainTuning);
            if (bRet)
            {
                done = true;
            }

            // Timing starts whether or not the command succeeded.
            StartMeasuringExecutionTime();
            
            return bRet;
        }

        /// <summary>
        /// Same as gain tuning, for inertia estimation.
        /// </summary>
        private bool RunAutotuningJEstimation(ref bool done)
        {
            ClearOperationFlag();
            var bRet = SetControl(AtCommandControl.ControlTypes.InertiaEstimation);
            done = bRet;

            StartMeasuringExecutionTime();

            return bRet;
        }

        /// <summary>
        /// One poll per cycle. The phase finishes on Idle with an empty buffer. It fails on Error
        /// status or loss of readiness. Hold and Busy keep it waiting. A first overflow shows a
        /// warning but does not stop the phase.
        /// </summary>
        private bool RunAutotuningResult(ref bool done)
        {
            var bRet = GetAutotuningResult();
            if (bRet)
            {
                // A phase counts as finished only when the drive reports Idle status and the
                // buffer is Empty. Both are needed so that samples still queued after the motion
                // ends are drained into the graph before the sequence moves on.
                if ((OperationStatus == OperationStatusTypes.Idle) && (BufferState == AtCommandBuffer.BufferState.Empty))
                {
                    done = true;

                    if (_inertiaEstimationFlag || _gainTuningFlag)
                    {
                        IsSaveRequired = true;
                    }
                }
                else
                {
                    // Readiness is checked as well as Error, because dropping out of ready ends
                    // the phase just as an error does.
                    if ((OperationStatus == AtCommand.OperationStatusTypes.Error) || (false == IsAutotuningReady))
                    {
                        bRet = false;
                    }
                    else if ((BufferState == AtCommandBuffer.BufferState.Overflow) && (false == IsBufferOverflowed))
                    {
                        // The warning box runs on its own thread, so polling goes on while it is
                        // open. IsBufferOverflowed stops it appearing again until
                        // ClearOperationFlag at the next phase.
                        ShowMessageBox("그래프 데이터 수집 중 오류가 발생했습니다. 그래프 데이터 확인을 원하시면 Sampling Period 간격을 키우고 다시 시도하시기 바랍니다. (오토튜닝 동작은 정상적으로 완료됩니다.)", Resources.String_AT_Autotuning, MessageBoxButton.OK, MessageBoxImage.Warning);
                        IsBufferOverflowed = true;
                    }
                }
            }

            
            // Measuring stops when the phase fails or completes; later calls return early.
            CountMeasuringExecutionTime(bRet == false || done == true);

            return bRet;
        }

        /// <summary>
        /// Clears all phase bits on the drive. The StopResult step then drains what is left in the
        /// buffer.
        /// </summary>
        private bool RunAutotuningStop(ref bool done)
        {
            var bRet = SetControl(AtCommandControl.ControlTypes.Stop);
            if (bRet)
            {
                done = true;
            }
            return bRet;
        }

        /// <summary>
        /// Hold Mode1 through the state machine; the UI toggle in OperationAction sends it directly
        /// instead.
        /// </summary>
        private bool RunAutotuningHold(ref bool done)
        {
            var bRet = SetControl(AtCommandControl.ControlTypes.Hold);
            if (bRet)
            {
                done = true;
            }
            return bRet;
        }

        private bool RunAutotuningResume(ref bool done)
        {
            var bRet = SetControl(AtCommandControl.ControlTypes.Resume);
            if (bRet)
            {
                done = true;
            }
            return bRet;
        }

        /// <summary>
        /// Same as gain tuning, for the test run.
        /// </summary>
        private bool RunAutotuningTestRun(ref bool done)
        {
            ClearOperationFlag();
            var bRet = SetControl(AtCommandControl.ControlTypes.TestRun);
            if (bRet)
            {
                done = true;
            }

            StartMeasuringExecutionTime();

            return bRet;
        }

        /// <summary>
        /// Sends the requested servo state. On success it restarts the timer for the response step.
        /// The drive's actual state is checked only in the response step.
        /// </summary>
        private bool RunEnableServoRequest(ref bool done)
        {
            var bRet = RequestServoEnable(_servoEnableRequested);
            if (bRet)
            {
                done = true;
                _operationTimer.Restart();
            }
            else
            {
                done = false;
            }

            return bRet;
        }

        /// <summary>
        /// Same waiting rule as RunAutotuningEnableComplete, against IsServoEnabled and
        /// ServoEnableTimeout (3000 ms).
        /// </summary>
        private bool RunEnableServoResponse(ref bool done, long timeoutMilliseconds)
        {
            var bRet = true;

            if (IsServoEnabled == _servoEnableRequested)
            {
                done = true;
                _operationTimer.Reset();
            }
            else
            {
                if (0 < timeoutMilliseconds)
                {
                    if (_operationTimer.ElapsedMilliseconds > timeoutMilliseconds)
                    {
                        bRet = false;
                        done = false;
                        _operationTimer.Reset();
                    }
                }
            }
            return bRet;
        }

        /// <summary>
        /// done is set even when the read fails. The false result turns the next cycle into an
        /// error, so the sequence still aborts.
        /// </summary>
        private bool RunGetConfigData(ref bool done)
        {
            done = true;
            return GetConfig();
        }

        /// <summary>
        /// Same pattern for writing the config.
        /// </summary>
        private bool RunSetConfigData(ref bool done)
        {
            done = true;
            return SetConfig();
        }

        /// <summary>
        /// done follows the result, so a failed read does not advance the step.
        /// </summary>
        private bool RunGetMotionData(ref bool done)
        {
            var bRet = GetMotion();
            done = bRet;
            return bRet;
        }

        /// <summary>
        /// Writes only one motion set: tuning motion when a tuning phase is selected, test motion
        /// when only a test run is selected.
        /// </summary>
        private bool RunSetMotionData(ref bool done)
        {
            done = true;
            var motionType = AtCommandMotion.MotionTypes.Test;
            if (_inertiaEstimationFlag || _gainTuningFlag)
            {
                motionType = AtCommandMotion.MotionTypes.Tuning;
            }
            return SetMotion(motionType);
        }

        /// <summary>
        /// Sends the stored option; done and the result both follow its success.
        /// </summary>
        private bool RunOperationRollback(ref bool done)
        {
            var bRet = SetRollback(_rollbackOptionRequested);
            done = bRet;
            return bRet;
        }

        /// <summary>
        /// Always succeeds. Both options clear IsSaveRequired, and the option is cleared so a later
        /// sequence does not repeat it.
        /// </summary>
        private bool RunOperationRollbackComplete(ref bool done)
        {
            var bRet = true;
            done = bRet;

            if (AtCommandRollback.Options.Rollback == _rollbackOptionRequested)
            {
                IsSaveRequired = false;
            }
            else if (AtCommandRollback.Options.Reset == _rollbackOptionRequested)
            {
                IsSaveRequired = false;
            }

            // Reset request
            _rollbackOptionRequested = AtCommandRollback.Options.Undefined;

            return bRet;
        }

        /// <summary>
        /// done and the result both follow the store's success.
        /// </summary>
        private bool RunOperationSave(ref bool done)
        {
            var bRet = SetSave();
            done = bRet;
            return bRet;
        }

        /// <summary>
        /// Two-phase wait: the first call finds the timer stopped, starts it and waits. Later calls
        /// finish once _waitTimeRequested has passed. Example: with 100 ms, the step ends on the
        /// first cycle at or after 100 ms from its start.
        /// </summary>
        private bool RunOperationWaitTime(ref bool done)
        {
            var bRet = true;

            // A timer left running by an earlier step would be measured from that step's start;
            // the response steps reset it to avoid this.
            if (_operationTimer.IsRunning)
            {
                if (_operationTimer.ElapsedMilliseconds >= _waitTimeRequested)
                {
                    done = true;
                    _operationTimer.Reset();
                }
            }
            else
            {
                _operationTimer.Restart();
                done = false;
            }
            
            return bRet;
        }

        /// <summary>
        /// done and the result both follow the parameter read.
        /// </summary>
        private bool RunGetSlaveParameter(ref bool done)
        {
            var bRet = GetParameter();
            done = bRet;
            return bRet;
        }

        /// <summary>
        /// These overloads write the current state directly with no lock. They are called from the
        /// worker, and from StartOperationProcess before the worker exists.
        /// </summary>
        private void SetOperation(OperationStepTypes step)
        {
            OperationStep = step;
        }

        private void SetOperation(OperationSequences sequence)
        {
            OperationSequence = sequence;
            OperationStep = OperationStepTypes.Standby;
        }

        private void SetOperation(OperationSequences sequence, OperationStepTypes step)
        {
            OperationSequence = sequence;
            OperationStep = step;
        }
        
        /// <summary>
        /// Drops both pending requests under the lock, so a request posted just before an error is
        /// not carried out afterwards.
        /// </summary>
        private void ResetOperationRequested()
        {
            lock (_userLock)
            {
                _operationSequenceRequested = OperationSequences.Undefined;
                _operationStepRequested = OperationStepTypes.Undefined;
            }
        }

        /// <summary>
        /// Posts only a step, so the current sequence continues at that step.
        /// </summary>
        private void SetOperationRequested(OperationStepTypes step)
        {
            lock (_userLock)
            {
                _operationStepRequested = step;
            }
        }

        /// <summary>
        /// Posts a sequence together with its Standby step, so it starts from the beginning.
        /// </summary>
        private void SetOperationRequested(OperationSequences sequence)
        {
            lock (_userLock)
            {
                _operationSequenceRequested = sequence;
                _operationStepRequested = OperationStepTypes.Standby;
            }
        }

        private void SetOperationRequested(OperationSequences sequence, OperationStepTypes step)
        {
            lock (_userLock)
            {
                _operationSequenceRequested = sequence;
                _operationStepRequested = step;
            }
        }

        /// <summary>
        /// Consumes pending requests under the lock. A sequence request replaces the current
        /// sequence, and a step request replaces the current step. Returns true if either was
        /// pending.
        /// </summary>
        private bool SetOperation()
        {
            var bRet = false;
            lock (_userLock)
            {
                if (OperationSequences.Undefined != _operationSequenceRequested)
                {
                    OperationSequence = _operationSequenceRequested;
                    _operationSequenceRequested = OperationSequences.Undefined;
                    bRet = true;
                }

                // A step request with no sequence request moves the current sequence to that step.
                if (OperationStepTypes.Undefined != _operationStepRequested)
                {
                    OperationStep = _operationStepRequested;
                    _operationStepRequested = OperationStepTypes.Undefined;
                    bRet = true;
                }
            }

            return bRet;
        }
        #endregion
        #endregion

        #region For Graph
        /// <summary>
        /// The setter notifies bindings; the other members use whatever instance is set at call
        /// time.
        /// </summary>
        public CAEGraphViewModel GraphViewModel
        {
            get { return _caeGraphViewModel; }
            set { SetProperty(ref _caeGraphViewModel, value, () => GraphViewModel); }
        }

        /// <summary>
        /// Created on first access and cached, like the other commands.
        /// </summary>
        public ICommand GraphTypeSelectCommand
        {
            get
            {
                if (_graphTypeSelectCommand == null)
                {
                    _graphTypeSelectCommand = new RelayCommand(SelectGraphTypeAction, param => canExecute);
                }
                return _graphTypeSelectCommand;
            }
        }

        public ICommand GraphControlCommand
        {
            get
            {
                if (_graphControlCommand == null)
                {
                    _graphControlCommand = new RelayCommand(GraphControlCommandAction, param => canExecute);
                }
                return _graphControlCommand;
            }
        }
        /// <summary>
        /// Only SetDefaultRange is handled; other GraphCommands values do nothing, and a parameter
        /// of another type throws InvalidCastException.
        /// </summary>
        private void GraphControlCommandAction(object parameter)
        {
            GraphCommands command = (GraphCommands)parameter;
            if (command == GraphCommands.SetDefaultRange)
            {
                GraphViewModel.SetRange();
            }
        }

        /// <summary>
        /// 그래프 샘플링주기, 버퍼 크기, 선택된 데이터 상시 그래프화
        /// </summary>
        /// <returns></returns>
        private bool SetGraphAttribute()
        {
            // Rebinds the graph to the current type's buffer, then sets its sampling period from
            // the raw period in milliseconds. Always returns true.
            SetRawDataList();
            GraphViewModel.SetSamplingPeriod(GetDataSamplingPeriodValueMs());

            return true;
        }

        /// <summary>
        /// The worker calls this, so the graph change goes through the UI dispatcher, and Invoke
        /// blocks until it is done.
        /// </summary>
        private void SetGraphLock(bool enable)
        {
            Dispatcher.Invoke(() =>
            {
                GraphViewModel.SetGraphLock(enable);
            });
        }

        /// <summary>
        /// The selected type is stored on the graph first, so the rebinding and later
        /// SetRawDataList() calls use it.
        /// </summary>
        private void SelectGraphTypeAction(object parameter)
        {
            IsProcessWaitingIndicatorVisible = true;
            var eType = (GraphTypes)parameter;
            GraphViewModel.GraphType = eType;
            SetRawDataList(eType);
            IsProcessWaitingIndicatorVisible = false;
        }

        /// <summary>
        /// Uses the graph's current type.
        /// </summary>
        private void SetRawDataList()
        {
            SetRawDataList(GraphViewModel.GraphType);
        }

        /// <summary>
        /// The binding runs on the UI thread. Any type other than Position or Speed throws
        /// ArgumentException inside the dispatcher call.
        /// </summary>
        private void SetRawDataList(GraphTypes eType)
        {
            Dispatcher.Invoke(() =>
            {
                if (eType == GraphTypes.Position)
                {
                    GraphViewModel.SetRawDataList(PosBuffer);
                }
                else if (eType == GraphTypes.Speed)
                {
                    GraphViewModel.SetRawDataList(SpdBuffer);
                }
                else
                {
                    throw new ArgumentException("Wrong SetRawDataList");
                }
            });
        }
        #endregion

        #region For File Command
        private CAEGraphViewModel _caeGraphViewModel = new CAEGraphViewModel();

        private ICommand _fileCmdSaveCommand;
        private ICommand _graphTypeSelectCommand;
        private ICommand _graphControlCommand;

        public ICommand FileCmdSaveCommand
        {
            get
            {
                if (_fileCmdSaveCommand == null)
                {
                    _fileCmdSaveCommand = new RelayCommand(FileCmdSaveAction, param => canExecute);
                }
                return _fileCmdSaveCommand;
            }
        }

        /// <summary>
        /// The bool parameter picks the direction: false loads from a file, true saves to one. A
        /// parameter that is not a bool throws.
        /// </summary>
        private void FileCmdSaveAction(object parameter)
        {
            if (false == (bool)parameter)
            {
                LoadFile();
            }
            else
            {
                SaveFile();
            }
        }

        /// <summary>
        /// Loads motion values into both sets, then the gains matching the current mode, then the
        /// sampling period's display code. Nothing goes to the drive here; the loaded values are
        /// written the next time a run or Save writes config and motion.
        /// </summary>
        private bool LoadFile()
        {
            var dialog = new OpenFileDialog();

            dialog.Filter = @"Autotuning file(*.ini)|*.ini|All files (*.*)|*.*";
            // Cancelling the dialog returns true without changing anything.
            if (false == dialog.ShowDialog())
            {
                return true;
            }

            var iniFile = new SimpleIni() { FilePath = dialog.FileName };
            bool bRet = false;

            // The success flag from each read is overwritten by the next read and never checked.
            TuningMotionData.PosMotionItem.UsrVal = iniFile.ReadInt(IniSectionTuneMotion, IniKeyIncPos, out bRet);
            TuningMotionData.SpdMotionItem.UsrVal = iniFile.ReadInt(IniSectionTuneMotion, IniKeySpeed, out bRet);
            TuningMotionData.AccMotionItem.UsrVal = iniFile.ReadInt(IniSectionTuneMotion, IniKeyAccDec, out bRet);

            TestMotionData.PosMotionItem.UsrVal = iniFile.ReadInt(IniSectionTestMotion, IniKeyIncPos, out bRet);
            TestMotionData.SpdMotionItem.UsrVal = iniFile.ReadInt(IniSectionTestMotion, IniKeySpeed, out bRet);
            TestMotionData.AccMotionItem.UsrVal = iniFile.ReadInt(IniSectionTestMotion, IniKeyAccDec, out bRet);

            // Manual mode loads the Kp/Ki gains, otherwise the bandwidth values; these are the
            // fields SetConfig writes in each mode.
            if (ConfigData.IsManual)
            {
                ConfigData.PosKp.Display = iniFile.ReadUshort(IniSectionResult, IniKeyPosKp, out bRet);
                ConfigData.VelKp.Display = iniFile.ReadUInt(IniSectionResult, IniKeyVelKp, out bRet);
                ConfigData.VelKi.Display = iniFile.ReadUInt(IniSectionResult, IniKeyVelKi, out bRet);
            }
            else
            {
                ConfigData.InertiaRatio.Display = (byte)iniFile.ReadLong(IniSectionResult, IniKeyInertiaRatio, out bRet);
                ConfigData.VelWn.Display = (byte)iniFile.ReadLong(IniSectionResult, IniKeyVelWn, out bRet);
            }

            // Only Display is set; RawValue changes when a motion write echoes the accepted value.
            DataSamplingPeriod.Display = (DataSamplingPeriodTypes)(byte)iniFile.ReadLong(IniSectionGrph, IniKeyDsp, out bRet);

            return true;
        }

        /// <summary>
        /// Writes both motion sets, all five gain values whatever the mode, and the displayed
        /// sampling period code. Cancelling the dialog returns true without writing.
        /// </summary>
        private bool SaveFile()
        {
            var dialog = new SaveFileDialog();

            dialog.Filter = @"Autotuning file(*.ini)|*.ini|All files (*.*)|*.*";
            if (false == dialog.ShowDialog())
            {
                return true;
            }

            var iniFile = new SimpleIni() { FilePath = dialog.FileName };
            
            iniFile.WriteText(IniSectionTuneMotion, IniKeyIncPos, TuningMotionData.PosMotionItem.UsrVal.ToString());
            iniFile.WriteText(IniSectionTuneMotion, IniKeySpeed, TuningMotionData.SpdMotionItem.UsrVal.ToString());
            iniFile.WriteText(IniSectionTuneMotion, IniKeyAccDec, TuningMotionData.AccMotionItem.UsrVal.ToString());

            iniFile.WriteText(IniSectionTestMotion, IniKeyIncPos, TestMotionData.PosMotionItem.UsrVal.ToString());
            iniFile.WriteText(IniSectionTestMotion, IniKeySpeed, TestMotionData.SpdMotionItem.UsrVal.ToString());
            iniFile.WriteText(IniSectionTestMotion, IniKeyAccDec, TestMotionData.AccMotionItem.UsrVal.ToString());

            // Every gain is written whatever the mode, so the file can later load into either
            // mode.
            iniFile.WriteText(IniSectionResult, IniKeyInertiaRatio, ConfigData.InertiaRatio.Display.ToString());
            iniFile.WriteText(IniSectionResult, IniKeyVelWn, ConfigData.VelWn.Display.ToString());
            iniFile.WriteText(IniSectionResult, IniKeyPosKp, ConfigData.PosKp.Display.ToString());
            iniFile.WriteText(IniSectionResult, IniKeyVelKp, ConfigData.VelKp.Display.ToString());
            iniFile.WriteText(IniSectionResult, IniKeyVelKi, ConfigData.VelKi.Display.ToString());
            
            // The period is stored as its numeric code, the form LoadFile reads back.
            iniFile.WriteText(IniSectionGrph, IniKeyDsp, ((byte)DataSamplingPeriod.Display).ToString());

            return true;
        }
        #endregion

        #region Operation Wating Indicator
        private string _processWaitingIndicatorText = string.Empty;
        private bool _processWaitingIndicatorVisible = false;

        /// <summary>
        /// Text and visibility of the waiting indicator; NextOperationInitialize sets them during
        /// startup.
        /// </summary>
        public string ProcessWaitingIndicatorText
        {
            get { return _processWaitingIndicatorText; }
            set { SetProperty(ref _processWaitingIndicatorText, value, () => ProcessWaitingIndicatorText); }
        }

        public bool IsProcessWaitingIndicatorVisible
        {
            get { return _processWaitingIndicatorVisible; }
            set { SetProperty(ref _processWaitingIndicatorVisible, value, () => IsProcessWaitingIndicatorVisible); }
        }
        #endregion

        #region Notice
        /// <summary>
        /// Notice state. The NoticeVisibility setter also asks the host to resize the window.
        /// </summary>
        private Visibility _noticeVisibility;
        private Visibility _noticeNotAvailableVisibility = Visibility.Hidden;
        private bool _noticeUserConfirmed = false;

        private ICommand _noticeUserConfirmCommand;
        private ICommand _noticeUserExitCommand;

        /// <summary>
        /// Changing the notice's visibility requests a window size change: 800x500 while the notice
        /// is visible, 1200x740 when it is Hidden or Collapsed.
        /// </summary>
        public Visibility NoticeVisibility
        {
            get { return _noticeVisibility; }
            set
            {
                if (SetProperty(ref _noticeVisibility, value, () => NoticeVisibility))
                {
                    if (_noticeVisibility == System.Windows.Visibility.Visible)
                    {
                        RequestWindowSizeChange(800, 500);
                    }
                    else
                    {
                        RequestWindowSizeChange(1200, 740);
                    }
                }
            }
        }
        public Visibility NoticeNotAvailableVisibility
        {
            get { return _noticeNotAvailableVisibility; }
            set { SetProperty(ref _noticeNotAvailableVisibility, value, () => NoticeNotAvailableVisibility); }
        }

        /// <summary>
        /// Bindable flag; its setter only notifies.
        /// </summary>
        public bool IsNoticeUserConfirmed
        {
            get { return _noticeUserConfirmed; }
            set { SetProperty(ref _noticeUserConfirmed, value, () => IsNoticeUserConfirmed); }
        }

        public ICommand NoticeUserConfirmCommand
        {
            get
            {
                if (_noticeUserConfirmCommand == null)
                {
                    _noticeUserConfirmCommand = new RelayCommand(NoticeUserConfirmAction, param => canExecute);
                }
                return _noticeUserConfirmCommand;
            }
        }
        /// <summary>
        /// Confirming the notice after a successful initialization hides it. Before that,
        /// confirming exits with false, as initialization failed or has not finished.
        /// </summary>
        private void NoticeUserConfirmAction(object parameter)
        {
            if (IsInitialized)
            {
                NoticeVisibility = Visibility.Hidden;
            }
            else
            {
                RequestExit(false);
            }
        }

        public ICommand NoticeUserExitCommand
        {
            get
            {
                if (_noticeUserExitCommand == null)
                {
                    _noticeUserExitCommand = new RelayCommand(NoticeUserExitAction, param => canExecute);
                }
                return _noticeUserExitCommand;
            }
        }
        /// <summary>
        /// Raises ExitEvent with true, the same value as the main exit command.
        /// </summary>
        private void NoticeUserExitAction(object parameter)
        {
            RequestExit(true);
        }

        #endregion

        #region Custom Notification
        /// <summary>
        /// Toast appearance. ShowCustom copies these values into each new toast view model.
        /// </summary>
        public virtual SolidColorBrush CustomNotificationBackgroundBrush { get; set; }

        public virtual Color CustomNotificationBackground { get; set; } = Color.FromRgb(247, 148, 30);

        public virtual string CustomNotificationText { get; set; }

        public virtual double CustomNotificationHeight { get; set; } = 100;

        public virtual double CustomNotificationWidth { get; set; } = 380;

        public virtual bool ShowImage { get; set; } = true;

        /// <summary>
        /// Toast display time of six seconds.
        /// </summary>
        private TimeSpan _customNotificationDuration = new TimeSpan(00, 00, 06);
        public TimeSpan CustomNotificationDuration
        {
            get { return _customNotificationDuration; }
            set { SetProperty(ref _customNotificationDuration, value, () => CustomNotificationDuration); }
        }

        /// <summary>
        /// Bindable toast settings; their setters only notify.
        /// </summary>
        private int _customNotificationVisibleMaxCount = 5;
        public int CustomNotificationVisibleMaxCount
        {
            get { return _customNotificationVisibleMaxCount; }
            set { SetProperty(ref _customNotificationVisibleMaxCount, value, () => CustomNotificationVisibleMaxCount); }
        }

        private DevExpress.Mvvm.UI.NotificationScreen _customNotificationScreen;
        public DevExpress.Mvvm.UI.NotificationScreen CustomNotificationScreen
        {
            get { return _customNotificationScreen; }
            set { SetProperty(ref _customNotificationScreen, value, () => CustomNotificationScreen); }
        }

        private DevExpress.Mvvm.UI.NotificationPosition _customNotificationPosition;
        public DevExpress.Mvvm.UI.NotificationPosition CustomNotificationPosition
        {
            get { return _customNotificationPosition; }
            set { SetProperty(ref _customNotificationPosition, value, () => CustomNotificationPosition); }
        }

        private DevExpress.Mvvm.UI.PredefinedSound _sound;
        public DevExpress.Mvvm.UI.PredefinedSound Sound
        {
            get { return _sound; }
            set { SetProperty(ref _sound, value, () => Sound); }
        }

        /// <summary>
        /// Bindable flags, true by default; their setters only notify.
        /// </summary>
        private bool _useWin8Notifications = true;
        public bool UseWin8Notifications
        {
            get { return _useWin8Notifications; }
            set { SetProperty(ref _useWin8Notifications, value, () => UseWin8Notifications); }
        }
        private bool _useNotificationsImage = true;
        public bool UseNotificationsImage
        {
            get { return _useNotificationsImage; }
            set { SetProperty(ref _useNotificationsImage, value, () => UseNotificationsImage); }
        }
        /// <summary>
        /// Returns null here. ShowCustom calls CreateCustomNotification on it, so an override must
        /// return a service before any toast is shown.
        /// </summary>
        public virtual DevExpress.Mvvm.INotificationService NotificationService
        {
            get { return null; }
        }
        /// <summary>
        /// Called from the constructor, so the brush exists before the first toast.
        /// </summary>
        protected void SetNotification()
        {
            CustomNotificationBackground = Color.FromRgb(247, 148, 30);
            OnCustomNotificationBackgroundChanged();
        }
        /// <summary>
        /// TaskScheduler.FromCurrentSynchronizationContext needs a current context. That is why
        /// toasts go through ShowNotificationOnUiThread.
        /// </summary>
        private void Show(DevExpress.Mvvm.INotification notification)
        {
            // The continuation runs on the context that was current when the toast was shown.
            // ShowNotificationOnUiThread makes that the UI thread.
            notification.ShowAsync().ContinueWith(OnNotificationShown, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
        }
        /// <summary>
        /// Builds a toast view model with ViewModelSource.Create from the current size, text and
        /// brush, and shows it through NotificationService.
        /// </summary>
        public void ShowCustom()
        {
            var vm = ViewModelSource.Create(() => new CustomToastViewModel()
            {
                Width = CustomNotificationWidth,
                Height = CustomNotificationHeight,
                Text = CustomNotificationText,
                Background = CustomNotificationBackgroundBrush,
            });
            var notification = NotificationService.CreateCustomNotification(vm);
            Show(notification);
        }
        /// <summary>
        /// The text is stored in CustomNotificationText, where ShowCustom reads it for the toast.
        /// </summary>
        protected void ShowNotification(string text)
        {
            CustomNotificationText = text;
            ShowCustom();
        }
        /// <summary>
        /// Dispatcher.Invoke blocks the calling thread, often the worker, until the toast has been
        /// created and shown on the UI thread.
        /// </summary>
        protected void ShowNotificationOnUiThread(string text)
        {
            Dispatcher.Invoke(() =>
            {
                this.ShowNotification(text);
            });
        }
        /// <summary>
        /// Runs when the toast closes. Every result is ignored. Reading Result on a faulted task
        /// throws AggregateException, which is caught and swallowed.
        /// </summary>
        void OnNotificationShown(System.Threading.Tasks.Task<DevExpress.Mvvm.NotificationResult> task)
        {
            try
            {
                // Each case is empty, so the result changes nothing.
                switch (task.Result)
                {
                    case DevExpress.Mvvm.NotificationResult.Activated:
                        break;
                    case DevExpress.Mvvm.NotificationResult.UserCanceled:
                        break;
                    case DevExpress.Mvvm.NotificationResult.TimedOut:
                        break;
                    case DevExpress.Mvvm.NotificationResult.ApplicationHidden:
                        break;
                    case DevExpress.Mvvm.NotificationResult.Dropped:
                        break;
                    default:
                        break;
                }
            }
            catch (AggregateException)
            {
            }
        }
        /// <summary>
        /// Builds a new brush from the current colour; a later colour change needs this call again
        /// to take effect.
        /// </summary>
        protected void OnCustomNotificationBackgroundChanged()
        {
            CustomNotificationBackgroundBrush = new SolidColorBrush(CustomNotificationBackground);
        }
        #endregion
    }
}
