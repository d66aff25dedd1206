using System.Collections.ObjectModel;

namespace Comrade
{
    /// <summary>
    /// The common interface for Game processes, Patch processes, etc.
    /// </summary>
    public interface IProcessMonitor
    {
        /// <summary>
        /// a collection of running processes
        /// </summary>
        ObservableCollection<RunningProcess> RunningProcesses { get; }

        /// <summary>
        /// an event which fires when the Active Process changes
        /// </summary>
        event System.EventHandler ActiveProcessChanged;

        /// <summary>
        /// an event which may fire when the Active Process changes
        /// </summary>
        event System.EventHandler ActiveProcessChanging;

        /// <summary>
        /// the currently active process
        /// </summary>
        RunningProcess ActiveProcess { get; }
    }
}
