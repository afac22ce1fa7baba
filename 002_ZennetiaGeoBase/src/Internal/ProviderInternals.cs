/*
 * Pluggable text services: state and type abbreviation lookups in both directions, token equality
 * within a category, and a JSON serialization surrogate that declares a MinVersion, with two
 * deserialization stages.
 */
using System;
using Zennetia.GeoBase.Concurrency;
using System.Collections.Concurrent;

namespace Zennetia.GeoBase.Internal
{
    public interface IStateMapProvider
    {
        string GetLongState(string abbrev);
        string GetAbbrevState(string longT);
    }

    public interface ITypeMapProvider
    {
        string GetLong(string abbrev);
        string GetAbbrev(string longT);
    }
    
    public interface ITokenComparator
    {
        bool AreEqual(string category, string token1, string token2);
    }

    public interface IJSONSerializationSurrogate
    {
        void Serialize( object            obj,    System.Runtime.Serialization.SerializationInfo info);
        object Deserialize( System.Runtime.Serialization.SerializationInfo info, Type expectedType);

        System.Version MinVersion { get; }
    }

    public enum JSONDeserializeStage
    {
        Quick,
        Full
    }
}
