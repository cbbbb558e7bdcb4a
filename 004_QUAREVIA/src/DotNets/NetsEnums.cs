using System;

namespace QUAREVIA.DotNets
{
    /// <summary>Result codes of the NETS library; 0 is success.</summary>
    public enum NetsErrorCode
    {
        CMERR_SUCCESS = 0,
        CMERR_DISCONNECT = 1,
        CMERR_CONNECT_FAILED = 2,
        CMERR_INVALID_HANDLE = 3,
        CMERR_INVALID_SESSION = 4,
        CMERR_NOT_CONNECTED = 5,
        CMERR_LISTEN_FAILED = 6,
        Success = CMERR_SUCCESS,
        Disconnect = CMERR_DISCONNECT
    }

    /// <summary>Why a session was closed; told to the peer with a disconnect.</summary>
    public enum NetsDisconnectCode : uint
    {
        Normal = 0,
        TimedOut = 1
    }

    /// <summary>How a subsystem announces waiting messages.</summary>
    public enum NetsNotificationModel
    {
        /// <summary>An event is signalled; the owner then calls ProcessIncoming.</summary>
        Event = 0
    }

    /// <summary>Who may connect to a listening session.</summary>
    public enum NetsPortSecurity
    {
        None = 0
    }

    /// <summary>Options of a session's connection.</summary>
    [Flags]
    public enum NetsSessionProperties
    {
        None = 0,
        Compressed = 1,
        Secure = 2
    }

    /// <summary>Options of a group.</summary>
    [Flags]
    public enum NetsGroupOptions
    {
        None = 0
    }

    /// <summary>Severity of the library's log lines.</summary>
    public enum LogSeverity
    {
        Error = 0,
        Warn = 1,
        Info = 2,
        Trace = 3
    }
}
