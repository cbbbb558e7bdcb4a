/*
 * An asynchronous command contract, run with Execute or ExecuteAsync and reporting through a
 * Completed event that carries AsyncCompletedEventArgs, plus the states a command can report.
 */
namespace QUAREVIA.Trader.Core.AsyncCommand
{
    using System;
    using System.ComponentModel;

    public interface IAsyncCommand
    {
        void Execute();
        void ExecuteAsync();
        bool CancelAsync();

        event EventHandler<AsyncCompletedEventArgs> Completed;

        CommandState CommandState { get; }
        Guid CommandId { get; }
    }

    public enum CommandState
    {
        /// <summary>
        /// Initialized is 0, the default value.
        /// </summary>
        Initialized,
        Executing,
        Completed,
        Cancelled
    }
}
