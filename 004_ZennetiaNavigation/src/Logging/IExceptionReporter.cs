/*
 * Reports an exception with a severity; the description and extra data default to null.
 */
using System;
using System.Collections.Generic;

namespace Zennetia.Navigation.Logging
{
    public interface IExceptionReporter
    {
        void Report(Exception exception, LogSeverity severity, string description = null, System.Collections.IDictionary extraData = null);
    }
}
