/*
 * Bundles a computed route: the Path travelled, the driving instructions, any constraint
 * violations and the culture used, with value equality over all four. The public constructor
 * builds a Path from stop-to-stop segments and a start time, then hands off to the internal
 * constructor, which takes an already built path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zennetia.Routing.Constraints;
using Zennetia.Routing.Internal;

namespace Zennetia.Routing
{
    public class Directions : IDirections
    {
        /// <summary>
        /// Note the argument order: this constructor takes instructions before violations, while
        /// the internal one it chains to takes violations first.
        /// </summary>
        public Directions(IEnumerable<PathSegment> stopToStopSegments, DateTimeOffset startTimestamp, IEnumerable<IDrivingAction> instructions, IEnumerable<IConstraint> violations, CultureInfo culture)
            : this(new Path(stopToStopSegments, startTimestamp), violations, instructions, culture)
        {
        }

        internal Directions(IPath path, IEnumerable<IConstraint> violations, IEnumerable<IDrivingAction> instructions, CultureInfo culture)
        {
            Path = path;
            // Null collections become empty sequences so Equals and GetHashCode can enumerate them
            // without null checks; Culture and Path are stored as given.
            Violations = violations ?? Enumerable.Empty<IConstraint>();
            Instructions = instructions ?? Enumerable.Empty<IDrivingAction>();
            Culture = culture;
        }

        public CultureInfo Culture { get; private set; }
        public IEnumerable<IConstraint> Violations { get; private set; }
        public IEnumerable<IDrivingAction> Instructions { get; private set; }

        public IPath Path { get; private set; }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;
            return Equals((Directions)obj);
        }

        public bool Equals(Directions obj)
        {
            if (obj == null)
                return false;
            return Equals(Culture, obj.Culture) &&
                Violations.SequenceEqual(obj.Violations) &&
                Instructions.SequenceEqual(obj.Instructions) &&
                Equals(Path, obj.Path);
        }

        public override int GetHashCode()
        {
            return HashUtils.CombineHashCodes(HashUtils.GetHashCode(Culture),
                new int?[] { HashUtils.GetHashCode(Violations), HashUtils.GetHashCode(Instructions), HashUtils.GetHashCode(Path) });
        }
    }
}
