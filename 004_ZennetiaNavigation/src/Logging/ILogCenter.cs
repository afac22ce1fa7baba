/*
 * Central log hub that writes to an ILoggingCache target and reads sized chunks back from it. It
 * also sends exceptions offboard and can be started, stopped and cleared.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
namespace Zennetia.Navigation.Logging
{
    public interface ILogCenter
    {
        int Count { get; }

        bool IsRunning { get; }

        void Log(ILoggingCache target, string message);
        string Read(ILoggingCache target, int sizeInBytes);

        /// <summary>
        /// caller carries CallerMemberName, so the compiler fills in the calling member's name when
        /// the argument is omitted.
        /// </summary>
        void SendExceptionOffboard(Exception exception, LogSeverity severity, string description = null, IDictionary extraData = null, [CallerMemberName]string caller = "");

        void Clear();
        void Start();

        void Stop();
    }
}
