/*
 * Extension methods that describe an exception chain: one builds a tag from the severity, the
 * calling member and every type in the InnerException chain, and the other returns the deepest
 * inner exception's message.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Zennetia.Navigation.Logging;

namespace Zennetia.Navigation.Util
{
    public static class ExceptionHelper
    {
        public static string GetExtendedName(this Exception ex, LogSeverity severity, [CallerMemberName] string caller = "")
        {
            string exceptionInfo = $"X:{severity}:{caller}(";
            var hierarchy = new List<string> { ex.GetType().Name };
            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
                hierarchy.Add(ex.GetType().Name);
            }

            // Names go innermost first, then outward, so an IOException wrapped in an
            // InvalidOperationException, logged as Warning from Load, gives
            // "X:Warning:Load(IOException:InvalidOperationException)".
            exceptionInfo += hierarchy[hierarchy.Count - 1];

            for (var i = hierarchy.Count -2;  i >= 0; i--)
            {
                exceptionInfo += ":" + hierarchy[i];
            }

            exceptionInfo += ")";

            return exceptionInfo;

        }

        public static string GetInnermostMessage(this Exception ex)
        {
            while (ex.InnerException != null)
                ex = ex.InnerException;

            return ex.Message;
        }
    }
}
