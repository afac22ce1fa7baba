using System;
using System.Collections.Generic;
using Zennetia.Routing.Internal;
using System.Linq;
using System.Collections;

namespace Zennetia.Routing
{
    /// <summary>
    /// A request-oriented strategy for calculating routes.
    /// </summary>
    public class RoutingStrategy : IRoutingStrategy
    {
        /// <summary>
        /// Creates a route strategy with the specified values.
        /// </summary>
        /// <param name="sameSideRouting">If a '<c>true</c>' , the start and end points are assumed to be driveways exiting onto a street.
        /// When calculating the route, this prevents legal u-turns around the ends of the route.</param>
        /// <param name="allowUTurns">Whether illegal u-turns should be allowed.
        /// If your journey is stopping over at waypoints, leave this as is to
        /// have the best geometry, otherwise set it to true for the most
        /// efficient route possibilities.</param>
        /// <param name="allowFerries">Whether ferries are permitted along the route.</param>
        /// <param name="useTollRoads">If true, prefer toll roads.</param>
        /// <param name="allowEstimatedResult">If true, allow results that may not have complete or accurate geometry information. Used to return results faster or if the route is very long.</param>
        /// <param name="customRoutingAccessKeys"> The keys, as a string, that are used with custom routing (collectively). </param>
        /// <param name="navigoKey">The API key on behalf of the caller.</param>
        /// <param name="navigoUri">The Uri that the Navigo request is being made via.</param>
        /// <param name="navigoConfigId">The Navigo configuration Id specific to the caller.</param>
        public RoutingStrategy(IResolvable<bool> sameSideRouting = null, IResolvable<bool> allowUTurns = null,
            IResolvable<bool> allowFerries = null,
            IResolvable<bool> useTollRoads = null, IResolvable<bool> allowEstimatedResult = null,
            IResolvable<IEnumerable<string>> customRoutingAccessKeys = null, IResolvable<Uri> navigoUri = null,
            IResolvable<string> navigoConfigId = null, IResolvable<string> navigoKey = null)
        {
            // An option left null becomes an unresolved value, so no property of a strategy is
            // ever null.
            SameSideRouting = sameSideRouting ?? new Resolvable<bool>();
            // Same-side routing set to true overrides the caller: AllowUTurns is forced to a
            // resolved false whatever was passed. It applies only when same-side routing is
            // resolved and true. Unresolved or false leaves allowUTurns as given.
            if (SameSideRouting.IsResolved && SameSideRouting.ResolvedValue)
            {
                AllowUTurns = new Resolvable<bool>(false);
            }
            else
            {
                // When same-side routing is not forcing it, a null allowUTurns stays unresolved
                // and does not default to false.
                AllowUTurns = allowUTurns ?? new Resolvable<bool>();
            }
            UseTollRoads = useTollRoads ?? new Resolvable<bool>();
            AllowFerries = allowFerries ?? new Resolvable<bool>();
            AllowEstimatedResult = allowEstimatedResult ?? new Resolvable<bool>();
            CustomRoutingAccessKeys = customRoutingAccessKeys ?? new Resolvable<IEnumerable<string>>();
            NavigoUri = navigoUri ?? new Resolvable<Uri>();
            NavigoConfigId = navigoConfigId ?? new Resolvable<string>();
            // NavigoKey is the last parameter of this constructor but comes after navigoConfigId.
            // Named arguments avoid swapping the two strings.
            NavigoKey = navigoKey ?? new Resolvable<string>();
        }

        /// <summary>
        /// Creates a routing strategy using the other strategy as reference. Any option that isn't provided will be the same as the option in the other strategy.
        /// Useful if you want a strategy that should be very similar to a previous but want to tweak some option or two. Options set here (and not in the other
        /// strategy) will not be applied. If you want to conditionally tweak something in a strategy and still be insensitive as to what other options are set
        /// you should only pass the other strategy to this constructor (e.g. (routeStrategy, allowUTurns: true)).
        /// </summary>
        /// <param name="otherStrategy">Another strategy to use to copy any unprovided options from.</param>
        /// <param name="sameSideRouting">If a '<c>true</c>' , the start and end points are assumed to be driveways exiting onto a street.
        /// When calculating the route, this prevents legal u-turns around the ends of the route.</param>
        /// <param name="allowUTurns">Whether illegal u-turns should be allowed.
        /// If your journey is stopping over at waypoints, leave this as is to
        /// have the best geometry, otherwise set it to true for the most
        /// efficient route possibilities.</param>
        /// <param name="allowFerries">Whether ferries are permitted along the route.</param>
        /// <param name="useTollRoads">If true, prefer toll roads.</param>
        /// <param name="allowEstimatedResult">If true, allow results that may not have complete or accurate geometry information. Used to return results faster or if the route is very long.</param>
        /// <param name="customRoutingAccessKeys"> The keys, as a string, that are used with custom routing (collectively). </param>
        /// <param name="navigoKey">The API key on behalf of the caller.</param>
        /// <param name="navigoUri">The Uri that the Navigo request is being made via.</param>
        /// <param name="navigoConfigId">The Navigo configuration Id specific to the caller.</param>
        public RoutingStrategy(IRoutingStrategy otherStrategy, IResolvable<bool> sameSideRouting = null,
            IResolvable<bool> allowUTurns = null, IResolvable<bool> allowFerries = null,
            IResolvable<bool> useTollRoads = null, IResolvable<bool> allowEstimatedResult = null,
            IResolvable<IEnumerable<string>> customRoutingAccessKeys = null, IResolvable<Uri> navigoUri = null,
            IResolvable<string> navigoConfigId = null, IResolvable<string> navigoKey = null)
            : this(
                sameSideRouting ?? otherStrategy.SameSideRouting, allowUTurns ?? otherStrategy.AllowUTurns,
                allowFerries ?? otherStrategy.AllowFerries, useTollRoads ?? otherStrategy.UseTollRoads,
                allowEstimatedResult ?? otherStrategy.AllowEstimatedResult,
                customRoutingAccessKeys ?? otherStrategy.CustomRoutingAccessKeys, navigoUri ?? otherStrategy.NavigoUri,
                navigoConfigId ?? otherStrategy.NavigoConfigId, navigoKey ?? otherStrategy.NavigoKey) {}

        /// <summary>
        /// If a '<c>true</c>' , the start and end points are assumed to be driveways exiting onto a street.
        /// When calculating the route, this prevents legal u-turns around the ends of the route.
        /// </summary>
        /// <value> The same side routing. </value>
        public IResolvable<bool> SameSideRouting { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether illegal u-turns should be allowed.
        /// If your journey is stopping over at waypoints, leave this as is to
        /// have the best geometry, otherwise set it to true for the most
        /// efficient route possibilities.
        /// </summary>
        /// <value> The allow U turns. </value>
        public IResolvable<bool> AllowUTurns { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether ferries are permitted along the route.
        /// </summary>
        /// <value><c>true</c> if ferries are permitted along the route; otherwise, <c>false</c> .</value>
        public IResolvable<bool> AllowFerries { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not toll roads should be preferred or not.
        /// </summary>
        /// <value><c>true</c> if toll roads are preferred; otherwise, <c>false</c> .</value>
        public IResolvable<bool> UseTollRoads { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not the results of this routing strategy should be allowed to return an estimated result.
        /// A estimated result will contain an approximated geometry result and will not be 100% accurate.
        /// </summary>
        public IResolvable<bool> AllowEstimatedResult { get; private set; }

        /// <summary>
        /// The keys, as a string, that are used with custom routing (collectively).
        /// </summary>
        public IResolvable<IEnumerable<string>> CustomRoutingAccessKeys { get; private set; }

        /// <summary>
        /// The Navigo configuration Id specific to the caller.
        /// </summary>
        public IResolvable<string> NavigoConfigId { get; private set; }

        /// <summary>
        /// The API key on behalf of the caller.
        /// </summary>
        public IResolvable<string> NavigoKey { get; private set; }

        /// <summary>
        /// The Uri that the Navigo request is being made via.
        /// </summary>
        public IResolvable<Uri> NavigoUri { get; private set; }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" /> is equal to this instance.
        /// </summary>
        /// <param name="obj"> The <see cref="System.Object" /> to compare with this instance. </param>
        /// <returns>
        /// <c> true </c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c> false </c> .
        /// </returns>
        public override bool Equals(object obj)
        {
            // Exact type match is required, so a derived strategy never equals a base one with the
            // same options.
            return obj != null && GetType() == obj.GetType() && Equals((RoutingStrategy) obj);
        }

        /// <summary>
        /// Determines whether the specified <see cref="RoutingStrategy" /> is equal to this instance.
        /// </summary>
        /// <param name="obj"> The <see cref="RoutingStrategy" /> to compare with this instance. </param>
        /// <returns>
        /// <c> true </c> if the specified <see cref="RoutingStrategy" /> is equal to this instance; otherwise, <c> false </c> .
        /// </returns>
        public bool Equals(RoutingStrategy obj)
        {
            if (obj == null)
                return false;

            // Used as the result when either side's key list is unresolved or null.
            var equals = Equals(CustomRoutingAccessKeys, obj.CustomRoutingAccessKeys);

			// When both key lists are present, the keys are compared element by element, in order.
			// For example ["a","b"] and ["b","a"] are not equal.
			if (CustomRoutingAccessKeys.IsResolved && obj.CustomRoutingAccessKeys.IsResolved
				&& CustomRoutingAccessKeys.ResolvedValue != null && obj.CustomRoutingAccessKeys.ResolvedValue != null)
			{
				equals = CustomRoutingAccessKeys.ResolvedValue.SequenceEqual(obj.CustomRoutingAccessKeys.ResolvedValue);
			}

            // AllowFerries is compared here but is not part of the hash. That is still consistent,
            // since equal strategies share every hashed option.
            return Equals(SameSideRouting, obj.SameSideRouting) &&
                Equals(AllowUTurns, obj.AllowUTurns) &&
                Equals(AllowFerries, obj.AllowFerries) &&
                Equals(UseTollRoads, obj.UseTollRoads) &&
                Equals(AllowEstimatedResult, obj.AllowEstimatedResult) &&
                Equals(NavigoConfigId, obj.NavigoConfigId) &&
                Equals(NavigoUri, obj.NavigoUri) &&
                Equals(NavigoKey, obj.NavigoKey) &&
                equals;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // The order of entries affects the combined hash. Keep Equals and this list in step
            // when adding an option.
            var intHashes = new List<int?>
            {
                HashUtils.GetHashCode(SameSideRouting),
                HashUtils.GetHashCode(AllowUTurns),
                HashUtils.GetHashCode(UseTollRoads),
                HashUtils.GetHashCode(AllowEstimatedResult),
                HashUtils.GetHashCode(NavigoConfigId),
                HashUtils.GetHashCode(NavigoUri),
                HashUtils.GetHashCode(NavigoKey),
            };

			// A resolved key list is hashed by its contents rather than by its wrapper.
			if (CustomRoutingAccessKeys.IsResolved)
			{
				intHashes.Add(HashUtils.GetHashCode(CustomRoutingAccessKeys.ResolvedValue));
			}
			else
			{
				// An unresolved key list is hashed by its wrapper.
				intHashes.Add(HashUtils.GetHashCode(CustomRoutingAccessKeys));
			}

            // CombineHashCodes takes the first hash separately from the rest.
            return HashUtils.CombineHashCodes(intHashes.First(), intHashes.Skip(1).ToArray());
        }
    }
}
