/*
 * Declares the contract for an announcer of navigation instructions: it speaks movement pairs,
 * notes and arrivals, sounds a bell or click, and holds volume, units and a flag for a pending
 * announcement. It extends IDisposable, so whoever holds one must dispose it.
 * GetAnnouncementDelegate maps a phrase and an object to a LazyString.
 */
using System;

namespace Zennetia.GeoBase.Navigation.Announcements
{
    public delegate LazyString GetAnnouncementDelegate(string phrase, object obj);

    /// <summary>
    /// Announces navigation instructions to the user.
    /// </summary>
    public interface IAnnouncer : IDisposable
    {
        UnitSystem Units { get; set; }

        void SayMovement(NavigationEvent firstEvent, NavigationEvent secondEvent);

        void SayMovement(NavigationEvent firstEvent, NavigationEvent secondEvent, bool force);

        /// <summary>
        /// The limits default to 300 and 500 when omitted; C# compiles optional defaults into each
        /// call site, so changing them here reaches callers only once they are rebuilt.
        /// </summary>
        string GetMovementInstuctions(NavigationEvent firstEvent, NavigationEvent secondEvent,
            double maxDistanceMovement1 = 300d, double maxDistanceMovement2 = 500d);

        void SayMovementNote(NavigationEvent navEvent);

        void SetAnnouncementExecutionContext(IExecutionContext executionContext);

        void SayArrival(NavigationEvent arrivalEvent);

        void Bell();

        bool BellEnabled { get; set; }

        void Click();

        ushort Volume { get; set; }

        bool IsAnnouncementScheduled { get; }
    }

    /// <summary>
    /// Members have no explicit values, so they count from 0 in order (None is 0,
    /// TurnSlightlyRightDist is 21); inserting one shifts every later value.
    /// </summary>
    public enum InstructionType
    {
        None,
        ReachedDest,
        ContinueDist,
        Departing,
        DepartingAP,
        DestInDist,
        DestDirDist,
        Turn,
        TurnAP,
        KeepLane,
        ContinueDir,
        RoundaboutNthExit,
        TakeNthExit,
        TakeExitN,
        TakeTheFreeway,
        TakeTheExit,
        TakeTheRamp,
        UTurn,
        TakeTheFerry,
        DisembarkTheFerry,
        TurnSlightlyLeftDist,
        TurnSlightlyRightDist,
    }
}
