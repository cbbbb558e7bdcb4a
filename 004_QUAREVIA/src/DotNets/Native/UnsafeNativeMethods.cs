/*
 * Adapts the managed Nets library to the native-style call shapes used by the rest of this
 * assembly. Each call passes raw pointers taken from safe handles and turns the library's int
 * error into NetsErrorCode through an out parameter. Results are wrapped back into handles or
 * messages. Group and subsystem creation wrap the returned pointer in a new handle whatever error
 * is reported, so callers must check errorCode before using the handle.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32.SafeHandles;

namespace QUAREVIA.DotNets.Native
{
    /// <summary>
    /// The calls into the NETS messaging library. The native library can't be had here, so
    /// these hand on to its managed replacement (stubs/Nets), which speaks TCP.
    /// </summary>
    internal static class UnsafeNativeMethods
    {
        /// <summary>Per-message callback of a subsystem.</summary>
        internal delegate bool MessageCallback(uint sessionId, NetsMessage message);

        /// <summary>
        /// These mirror the library's system message types, so payload classes can test MsgType
        /// against them without referring to the library directly.
        /// </summary>
        internal const int NETS_MSG_ERROR = global::Nets.SystemMessages.Error;
        internal const int NETS_MSG_SESSION_ACCEPTED = global::Nets.SystemMessages.SessionAccepted;
        internal const int NETS_MSG_CONN_INFO = global::Nets.SystemMessages.ConnInfo;
        internal const int NETS_MSG_GET_CONN_INFO = global::Nets.SystemMessages.GetConnInfo;

        internal static NetsGroupHandle NETSCS_InitializeGroup(string groupName, uint securityId, byte[] securityToken,
            IDictionary<string, string> parameters, NetsGroupOptions options, string applicationName,
            Action<LogSeverity, string> log, out NetsErrorCode errorCode)
        {
            int error;
            var handle = new NetsGroupHandle();
            // The lambda casts the library's numeric severity onto LogSeverity, so the two must
            // keep the same numbering for log lines to arrive at the right severity.
            handle.Attach(global::Nets.NetsLibrary.InitializeGroup(groupName, securityId, (severity, message) => log((LogSeverity)severity, message), out error));
            errorCode = (NetsErrorCode)error;
            return handle;
        }

        internal static void NETSCS_UninitializeGroup(IntPtr group)
        {
            global::Nets.NetsLibrary.UninitializeGroup(group);
        }

        internal static NetsSubsystemHandle NETSCS_StartSubsystem(NetsGroupHandle group, uint subsystemId, string subsystemName,
            NetsNotificationModel options, MessageCallback callback, out NetsErrorCode errorCode)
        {
            int error;
            var handle = new NetsSubsystemHandle();
            // Each incoming message is rebuilt as a NetsMessage from its type and bytes, and the
            // library receives the callback's bool result unchanged.
            handle.Attach(global::Nets.NetsLibrary.StartSubsystem(group.DangerousGetHandle(), subsystemId, subsystemName,
                (sessionId, msgType, data) => callback(sessionId, new NetsMessage(msgType, data)), out error));
            errorCode = (NetsErrorCode)error;
            return handle;
        }

        internal static void NETSCS_StopSubsystem(IntPtr subsystem)
        {
            global::Nets.NetsLibrary.StopSubsystem(subsystem);
        }

        internal static SafeWaitHandle NETSCS_GetMsgEventSafe(NetsSubsystemHandle subsystem)
        {
            // DangerousGetHandle takes no reference on the safe handle, so the subsystem handle
            // must stay open for as long as the raw pointer handed to the library is in use; the
            // same holds in every wrapper below.
            return global::Nets.NetsLibrary.GetMsgEvent(subsystem.DangerousGetHandle());
        }

        internal static int NETSCS_DispatchWaitingMsgs(NetsSubsystemHandle subsystem, int count)
        {
            return global::Nets.NetsLibrary.DispatchWaitingMsgs(subsystem.DangerousGetHandle(), count);
        }

        internal static uint NETSCS_CreateClientSession(NetsSubsystemHandle subsystem, string hostName, int port, uint targetSubsId,
            uint cookie, NetsSessionProperties props, out NetsErrorCode errorCode)
        {
            int error;
            // The library's session id is returned whatever the error, so errorCode decides
            // whether the id means anything.
            uint sessionId = global::Nets.NetsLibrary.CreateClientSession(subsystem.DangerousGetHandle(), hostName, port, targetSubsId, cookie, out error);
            errorCode = (NetsErrorCode)error;
            return sessionId;
        }

        internal static uint NETSCS_CreateListeningSession(NetsSubsystemHandle subsystem, int port, NetsPortSecurity options, uint ip,
            NetsSessionProperties props, out NetsErrorCode errorCode)
        {
            int error;
            uint sessionId = global::Nets.NetsLibrary.CreateListeningSession(subsystem.DangerousGetHandle(), port, ip, out error);
            errorCode = (NetsErrorCode)error;
            return sessionId;
        }

        internal static NetsErrorCode NETSCS_AttachSession(NetsSubsystemHandle subsystem, uint sessionId)
        {
            return (NetsErrorCode)global::Nets.NetsLibrary.AttachSession(subsystem.DangerousGetHandle(), sessionId);
        }

        internal static NetsErrorCode NETSCS_SendMessage(NetsSubsystemHandle subsystem, uint sessionId, NetsMessage message)
        {
            return (NetsErrorCode)global::Nets.NetsLibrary.SendMessage(subsystem.DangerousGetHandle(), sessionId, message.MsgType, message.Data);
        }

        internal static void NETSCS_CloseSession(NetsSubsystemHandle subsystem, uint sessionId, uint disconnectCode)
        {
            global::Nets.NetsLibrary.CloseSession(subsystem.DangerousGetHandle(), sessionId, disconnectCode);
        }

        internal static string NETS_GetErrorText(NetsErrorCode code, uint subCode)
        {
            // Casts the code back to int for the library, which builds the text from it and the
            // sub code.
            return global::Nets.NetsLibrary.GetErrorText((int)code, subCode);
        }
    }
}
