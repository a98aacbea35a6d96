/*
 * Declares the shared enums and the command interface used across the autotuning module; none of
 * these types hold logic.
 */
using System.ComponentModel;

namespace AutotuningModule
{
    public enum GraphCommands : int
    {
        SetDefaultRange = 0, Cmd1, Cmd2, Cmd3
    }

    public interface IAutotuningCommand
    {
        void RegisterEvents(bool register);
    }

    internal enum LegendMode : int
    {
        Common = 0,
        SeparateInsidePane = 1,
        SeparateOutsidePane = 2,
    }

    public enum OneShotCommands : int
    {
        AlarmReset = 0x00,
    }

    public enum OperationCommandOptions : int
    {
        /// <summary>
        /// Members after Activate take implicit sequential values, so Simulator is 8; inserting a
        /// member shifts every later number.
        /// </summary>
        Activate = 0,
        Deactivate,
        AutotuningStart,
        AutotuningHold,
        TestRunStart,
        Rollback,
        Reset,
        Save,
        Simulator,
    }

    public enum GraphTypes : int
    {
        /// <summary>
        /// Only Speed and Position are marked browsable; the six reserved entries are hidden from
        /// attribute-aware lists.
        /// </summary>
        [Browsable(true)]
        Speed = 0,
        [Browsable(true)]
        Position,
        [Browsable(false)]
        Reserved2,
        [Browsable(false)]
        Reserved3,
        [Browsable(false)]
        Reserved4,
        [Browsable(false)]
        Reserved5,
        [Browsable(false)]
        Reserved6,
        [Browsable(false)]
        Reserved7
    }
}
