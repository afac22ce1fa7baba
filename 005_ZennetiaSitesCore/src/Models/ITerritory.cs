/*
 * Territory identified by a Guid and carrying a name string.
 */
using System;

namespace Zennetia.Sites.Core.Models
{
    public interface ITerritory
    {
        Guid Id { get; }
        string Name { get; }
    }
}
