/*
 * Utility contracts: a key accessor, a delivery specification, a shared timer that runs keyed
 * callbacks with state and a timeout, a disposable throttle timer started with TryStart together
 * with its factory, and a three-level report severity.
 */
namespace QUAREVIA.Trader.Core.Utility
{
    using QUAREVIA.Trader.Core;
    using QUAREVIA.Trader.Core.ComponentFramework;
    using System;
    using System.Threading;

    public interface ICompareKey<T>
    {
        T Key { get; }
    }

    [ComponentName("DeliverySpecification")]
    public interface IDeliverySpecification
    {
        string GetDeliveryName();
        bool IsGatewayUpgradeSupported();
    }

    public interface ISharedTimer<TKey> where TKey : IEquatable<TKey>
    {
        /// <summary>
        /// Callbacks are keyed by an id that implements IEquatable&lt;TKey&gt;, and Remove takes
        /// that same id to address one callback.
        /// </summary>
        void AddCallback(TKey callbackId, SendOrPostCallback callback, object callbackState, TimeSpan timeout);
        void Remove(TKey callbackId);
        void Clear();
    }

    public interface IThrottleTimer : IDisposable
    {
        void TryStart();
    }

    public interface IThrottleTimerFactory
    {
        IThrottleTimer GetThrottleTimer(Action action);
        IThrottleTimer GetThrottleTimer(Action action, int timerMaxInterval);
    }

    public enum ReportLevel : byte
    {
        Info,
        Warning,
        Error
    }
}
