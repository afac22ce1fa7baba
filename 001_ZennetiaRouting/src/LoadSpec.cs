/*
 * Immutable pairing of a load type with its Weight; ToString prints them as type, colon and
 * weight, the weight in kilograms.
 */
using System;

namespace Zennetia.Routing
{
    public struct LoadSpec : ILoadSpec
    {
        public LoadSpec(LoadType type, Weight weight) : this()
        {
            Type = type;
            Weight = weight;
        }

        public LoadType Type { get; }
        public Weight Weight { get; }

        public override string ToString()
        {
            return string.Format("{0}: {1}", Type, Weight);
        }
    }
}
