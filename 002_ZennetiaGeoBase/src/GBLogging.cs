/*
 * Debug logging switches: a set of enabled log categories, a callback type for native code, and
 * logging entry points whose bodies are empty.
 */
using System;
using System.Diagnostics;
using Zennetia.GeoBase.Internal;

// ReSharper disable once CheckNamespace
namespace Zennetia.GeoBase
{
    [Unobfuscated]
    // ReSharper disable once InconsistentNaming
    internal static class DebugLog
    {
        [DeclareNativeType("LogCallback")]
        [Unobfuscated]
        internal delegate void DebugLogCallback(int set, string message);

        /// <summary>
        /// Logging starts as AllCommon combined with RouteDetail.
        /// </summary>
        private static DebugLogSet DefaultLogSet = DebugLogSet.AllCommon | DebugLogSet.RouteDetail;
        // ReSharper disable once MemberCanBePrivate.Global
        // ReSharper disable once FieldCanBeMadeReadOnly.Global
        public static DebugLogSet Logging = DefaultLogSet;

        /// <summary>
        /// Has an empty body, so Logging keeps its current value.
        /// </summary>
        public static void SetLogSetFromRegistry()
        {
        }

        /// <summary>
        /// Conditional on DEBUG, so in other builds the calls are removed and their argument
        /// expressions are never evaluated.
        /// </summary>
        [Conditional("DEBUG")]
        public static void WriteLine(DebugLogSet set,
                                     string message, params object[] args)
        {
        }

        [Conditional("DEBUG")]
        internal static void SetupUnmanagedLogger()
        {
        }
    }
}
