/*
 * Parses messages of the form "StopIdx:<n> AppIdx:<n> <text>" or with "DepIdx" instead of
 * "AppIdx", setting the stop and path indices and the approach or departure flag. Only the
 * trailing text becomes the exception's Message. A null or non-matching message leaves both
 * indices at -1 and both flags false, and a non-matching message is kept whole.
 */
namespace Zennetia.GeoBase.InternalAPI.Routing.AccessPath
{
    using System;
    using System.Text.RegularExpressions;


    public abstract class AccessPathException : Exception
    {
        private static readonly Regex _regex = new Regex(@"(StopIdx:\d+) ((App|Dep)Idx:\d+) ([\s\S]*)");

        internal AccessPathException(string errorMessage) : base(GetTail(errorMessage))
        {
            StopIndex = -1;
            PathIndex = -1;
            IsApproach = false;
            IsDeparture = false;

            if (errorMessage == null)
                return;

            var match = _regex.Match(errorMessage);

            if (!match.Success)
                return;

            // Substring(8) skips "StopIdx:"; for example, "StopIdx:3 DepIdx:12 bad link" gives
            // StopIndex 3, PathIndex 12, IsDeparture true and Message "bad link".
            StopIndex = Convert.ToInt32(match.Groups[1].Value.Substring(8));
            // Substring(7) skips "AppIdx:" or "DepIdx:", which are the same length.
            PathIndex = Convert.ToInt32(match.Groups[2].Value.Substring(7));
            IsApproach = match.Groups[3].Value == "App";
            IsDeparture = match.Groups[3].Value == "Dep";
        }


        private static string GetTail(string errorMessage)
        {
            if (errorMessage == null)
                return null;

            var match = _regex.Match(errorMessage);
            // Group 4 uses [\s\S] so multi-line tails are kept whole.
            return match.Success ? match.Groups[4].Value : errorMessage;
        }
        

        public int StopIndex     { get; private set; }
        public int PathIndex     { get; private set; }
        public bool IsApproach   { get; private set; }
        public bool IsDeparture  { get; private set; }


        protected AccessPathException(System.Runtime.Serialization.SerializationInfo info,
                                      System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
