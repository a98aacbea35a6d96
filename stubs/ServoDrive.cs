// A plain stand-in for the servo drive that the host reaches over its link. It keeps the drive's
// state (servo, alarm, auto-tuning ready, gains, motion profiles) and answers each view model
// event from it: a started phase simulates its move, out and back, and hands out one sample per
// buffer read as the sampling period passes.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using AutotuningModule.AtCommand;

namespace AutotuningHost
{
    public class ServoDrive
    {
        private const int ReferenceRevolution = 10000; // pulses per revolution
        private const int DriveMaxSpeed = 3000; // rpm
        private const int LoadInertiaRatio = 120; // the simulated load, as the inertia ratio reads it
        private const double FollowingErrorLimit = 1.0; // revolutions
        private const int FollowingErrorAlarm = 24;
        private const int BufferCapacity = 1024; // samples
        private const double ExecutionPeriod = 0.4e-3; // s
        private const double MaxSettleTime = 0.5; // s

        private struct Gains
        {
            public byte InertiaRatio;
            public byte VelWn;
            public ushort PosKp;
            public uint VelKp;
            public uint VelKi;
        }

        private static readonly Gains FactoryGains = new Gains { InertiaRatio = 100, VelWn = 20, PosKp = 80, VelKp = 2000, VelKi = 10000 };

        private readonly object _lock = new object();
        private readonly Dictionary<string, int> _parameters = new Dictionary<string, int>
        {
            { "REF_REVOLUTION_RO", ReferenceRevolution },
            { "DRV_MAX_SPD_RO", DriveMaxSpeed },
            { "PULSEPERREVOLUTION", ReferenceRevolution },
        };
        // Indexed by MotionTypes: Tuning, Test.
        private readonly AtCommandMotion[] _motions =
        {
            new AtCommandMotion { IncrementalPosition = 20, DataSamplingPeriod = 2, Speed = 1500, AccDec = 10000 },
            new AtCommandMotion { Type = AtCommandMotion.MotionTypes.Test, IncrementalPosition = 10, DataSamplingPeriod = 2, Speed = 1000, AccDec = 5000 },
        };
        private Gains _gains = FactoryGains;
        private Gains _savedGains = FactoryGains;

        private bool _servoOn;
        private int _alarmNo;
        private bool _ready;
        private OperationStatusTypes _status = OperationStatusTypes.Idle;

        // The phase's samples: speed reference and feedback (rpm), position reference and
        // feedback increments (pulses).
        private readonly List<int[]> _samples = new List<int[]>();
        private readonly Stopwatch _phaseTime = new Stopwatch();
        private double _samplingPeriod = ExecutionPeriod;
        private int _read;
        private int _alarmAt = -1;
        private bool _overflow;

        public bool GetStatus(out bool connected, out bool servoEnabled, out int alarmCode)
        {
            lock (_lock)
            {
                Update();
                connected = true;
                servoEnabled = _servoOn;
                alarmCode = _alarmNo;
                return true;
            }
        }

        public bool ResetAlarm()
        {
            lock (_lock)
            {
                _alarmNo = 0;
                return true;
            }
        }

        public bool EnableServo(bool enable)
        {
            lock (_lock)
            {
                if (enable && _alarmNo != 0)
                {
                    return false;
                }
                _servoOn = enable;
                if (!enable)
                {
                    _ready = false;
                    StopPhase();
                }
                return true;
            }
        }

        public bool GetParameter(string paramId, out int paramVal, bool usingDebugLog)
        {
            return _parameters.TryGetValue(paramId, out paramVal);
        }

        public bool ExecuteAtCommand(ref AtCommandBase atCommand, bool usingDebugLog)
        {
            lock (_lock)
            {
                Update();
                switch (atCommand.FunctionCode)
                {
                    case AtCommandBase.FunctionCodes.Control:
                        Control((AtCommandControl)atCommand);
                        break;
                    case AtCommandBase.FunctionCodes.Motion:
                        Motion((AtCommandMotion)atCommand);
                        break;
                    case AtCommandBase.FunctionCodes.Config:
                        Config((AtCommandConfig)atCommand);
                        break;
                    case AtCommandBase.FunctionCodes.Buffer:
                        Buffer((AtCommandBuffer)atCommand);
                        break;
                    case AtCommandBase.FunctionCodes.Rollback:
                        var option = ((AtCommandRollback)atCommand).Option;
                        _gains = (option == AtCommandRollback.Options.Reset) ? FactoryGains : (option == AtCommandRollback.Options.Rollback) ? _savedGains : _gains;
                        break;
                    case AtCommandBase.FunctionCodes.Save:
                        _savedGains = _gains;
                        break;
                    default:
                        return false;
                }
                return true;
            }
        }

        private void Control(AtCommandControl command)
        {
            if (command.IsEnabledMask)
            {
                _ready = command.IsEnabled && _servoOn;
                if (!_ready)
                {
                    StopPhase();
                }
                command.IsEnabled = _ready;
            }
            if (command.MJS || command.MAS || command.MTS)
            {
                if (!(command.JS || command.AS || command.TS))
                {
                    StopPhase();
                }
                else if (_ready)
                {
                    StartPhase(command.JS, command.AS);
                }
                else
                {
                    command.JS = command.AS = command.TS = false;
                }
            }
            if (command.IsHoldMask && command.Hold != AtCommandControl.HoldModes.None && _status == OperationStatusTypes.Busy)
            {
                _status = OperationStatusTypes.Hold;
                _phaseTime.Stop();
            }
            if (command.IsResumeMask && command.IsResume && _status == OperationStatusTypes.Hold)
            {
                _status = OperationStatusTypes.Busy;
                _phaseTime.Start();
            }
            command.IsReady = _ready;
            command.OperationStatus = _status;
        }

        private void Motion(AtCommandMotion command)
        {
            var readWrite = command.RW;
            var stored = _motions[(int)command.Type];
            if (readWrite == AtCommandBase.ReadWriteTypes.Write)
            {
                stored.Data1 = command.Data1;
                stored.Data2 = command.Data2;
            }
            command.Data1 = stored.Data1;
            command.Data2 = stored.Data2;
            command.RW = readWrite;
        }

        private void Config(AtCommandConfig command)
        {
            // A zero field of a write means 'not this one'.
            var type0 = command.Type == AtCommandConfig.ConfigTypes.Type0;
            if (command.RW == AtCommandBase.ReadWriteTypes.Write)
            {
                if (type0)
                {
                    _gains.InertiaRatio = (command.InertiaRatio != 0) ? command.InertiaRatio : _gains.InertiaRatio;
                    _gains.VelWn = (command.VelWn != 0) ? command.VelWn : _gains.VelWn;
                    _gains.VelKp = (command.VelKp != 0) ? command.VelKp : _gains.VelKp;
                }
                else
                {
                    _gains.PosKp = (command.PosKp != 0) ? command.PosKp : _gains.PosKp;
                    _gains.VelKi = (command.VelKi != 0) ? command.VelKi : _gains.VelKi;
                }
            }
            if (type0)
            {
                command.InertiaRatio = _gains.InertiaRatio;
                command.VelWn = _gains.VelWn;
                command.VelKp = _gains.VelKp;
            }
            else
            {
                command.PosKp = _gains.PosKp;
                command.VelKi = _gains.VelKi;
            }
        }

        private void Buffer(AtCommandBuffer command)
        {
            var count = Produced() - _read;
            _overflow |= count > BufferCapacity;
            command.Empty = count == 0;
            if (count > 0)
            {
                var sample = _samples[_read++];
                command.Data2 = (sample[0] << 16) | (sample[1] & 0xFFFF);
                command.Data3 = (sample[2] << 16) | (sample[3] & 0xFFFF);
                count--;
            }
            command.BF = (byte)Math.Min(3, count * 4 / BufferCapacity);
            command.Overflow = _overflow;
            Update();
            command.IsReady = _ready;
            command.OperationStatus = _status;
        }

        private int Produced()
        {
            return Math.Min(_samples.Count, (int)(_phaseTime.Elapsed.TotalSeconds / _samplingPeriod));
        }

        /// <summary>
        /// A phase is Busy until its samples are all read out; an excess following error raises the
        /// alarm when the move reaches it, and the servo turns off.
        /// </summary>
        private void Update()
        {
            if (_alarmAt >= 0 && Produced() > _alarmAt)
            {
                _alarmNo = FollowingErrorAlarm;
                _servoOn = false;
                _ready = false;
                StopPhase();
            }
            if (_status == OperationStatusTypes.Busy && _read == _samples.Count)
            {
                _status = OperationStatusTypes.Idle;
            }
        }

        private void StartPhase(bool inertiaEstimation, bool gainTuning)
        {
            if (inertiaEstimation)
            {
                _gains.InertiaRatio = LoadInertiaRatio;
            }
            if (gainTuning)
            {
                _gains.VelKp = (uint)(_gains.VelWn * (100 + _gains.InertiaRatio));
                _gains.VelKi = _gains.VelKp * _gains.VelWn / 10;
                _gains.PosKp = (ushort)(_gains.VelWn * 4);
            }
            var motion = _motions[(int)((inertiaEstimation || gainTuning) ? AtCommandMotion.MotionTypes.Tuning : AtCommandMotion.MotionTypes.Test)];
            BuildSamples(motion);
            _read = 0;
            _overflow = false;
            _status = OperationStatusTypes.Busy;
            _phaseTime.Restart();
        }

        private void StopPhase()
        {
            _samples.Clear();
            _read = 0;
            _alarmAt = -1;
            _status = OperationStatusTypes.Idle;
            _phaseTime.Reset();
        }

        /// <summary>
        /// The speed feedback follows the reference through a first-order lag whose bandwidth is
        /// the speed gain over the load's inertia.
        /// </summary>
        private void BuildSamples(AtCommandMotion motion)
        {
            _samples.Clear();
            _alarmAt = -1;
            _samplingPeriod = ExecutionPeriod * (1 << motion.DataSamplingPeriod);
            var distance = motion.IncrementalPosition / 10.0;
            var speed = motion.Speed / 60.0;
            var acceleration = motion.AccDec / 60.0;
            var bandwidth = _gains.VelKp * 10.0 / (100 + LoadInertiaRatio);
            var lag = 1 - Math.Exp(-bandwidth * _samplingPeriod);

            var profile = new List<double>();
            AddMove(profile, distance, speed, acceleration);
            AddMove(profile, -distance, speed, acceleration);
            profile.AddRange(new double[(int)(Math.Min(5 / bandwidth, MaxSettleTime) / _samplingPeriod)]);

            double speedFeedback = 0, positionReference = 0, positionFeedback = 0;
            int sentReference = 0, sentFeedback = 0;
            foreach (var speedReference in profile)
            {
                speedFeedback += (speedReference - speedFeedback) * lag;
                positionReference += speedReference * _samplingPeriod;
                positionFeedback += speedFeedback * _samplingPeriod;
                var reference = (int)Math.Round(positionReference * ReferenceRevolution);
                var feedback = (int)Math.Round(positionFeedback * ReferenceRevolution);
                _samples.Add(new[] { (int)Math.Round(speedReference * 60), (int)Math.Round(speedFeedback * 60), reference - sentReference, feedback - sentFeedback });
                sentReference = reference;
                sentFeedback = feedback;
                if (_alarmAt < 0 && Math.Abs(positionReference - positionFeedback) > FollowingErrorLimit)
                {
                    _alarmAt = _samples.Count - 1;
                }
            }
        }

        /// <summary>
        /// Speed reference (rev/s) of one move: ramps at the acceleration up to the speed, or to
        /// the peak that the distance allows, and down again.
        /// </summary>
        private void AddMove(List<double> profile, double distance, double speed, double acceleration)
        {
            if (distance == 0 || speed <= 0 || acceleration <= 0)
            {
                return;
            }
            var length = Math.Abs(distance);
            var peak = Math.Min(speed, Math.Sqrt(length * acceleration));
            var ramp = peak / acceleration;
            var total = 2 * ramp + (length - peak * ramp) / peak;
            for (var t = 0.0; t < total; t += _samplingPeriod)
            {
                profile.Add(Math.Sign(distance) * Math.Min(peak, Math.Min(t, total - t) * acceleration));
            }
        }
    }
}
