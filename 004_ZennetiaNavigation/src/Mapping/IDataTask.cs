/*
 * Describes a tracked data task by its id, URL, completion flag, start time, error text, response
 * code and data size.
 */
using System;

namespace Zennetia.Navigation.Mapping
{
    public interface IDataTask
    {
        Guid Id { get; }

        string Url { get; }

        bool IsCompleted { get; }

        DateTime StartTime { get; }

        string Error { get; }

        int ResponseCode { get; }

        long DataSize { get; }
    }
}
