/*
 * Base for note events pinned to one location: subclasses report a NoteType and build a Note,
 * while the serialized Loc and noteDistance drive map zooming, point geometry and distance text.
 */
using System;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
    [Unobfuscated, JSONSerializable, JSONSerializeVersionSpecific(VersionLessThan = "3.5", RemoveSuffix = "Event")]
    public abstract class DrivingNoteEvent : DrivingEvent
    {
        [Serialize]
        protected LatLon Loc;

        [Serialize]
        private double noteDistance;

        public abstract NoteType GetNoteType();
        public abstract Note CreateNote();

        #region Constructors

        public DrivingNoteEvent(IntersectionDescription intr, Directions directions) : base(intr, directions) {}
        
        protected DrivingNoteEvent() {}
            
        #endregion //Constructors

        #region Properties
        
        
        public double NoteDistance { get { return noteDistance; } set { noteDistance = value; } }

        public string GetNoteDistanceString()
        {
            // Uses the base GetDistanceString, so notes format distances the same way as other
            // driving events.
            return GetDistanceString(NoteDistance);
        }


        #endregion //Properties

        #region Methods

        public override void ZoomTo(IMap aMap, bool force) {
            // A forced zoom fits a small box around the note; otherwise the map is only
            // re-centered when it does not contain Loc.
            if (force) {
                // A box with both corners at Loc has no area, so it is inflated by 0.002 before
                // zooming.
                var bounds = new BoundingBox(new[] {Loc, Loc});
                bounds.Inflate(0.002);
                aMap.ZoomToBoundingBox(bounds, 10);
            }
            else if(!aMap.Contains(Loc))
                aMap.Center = Loc;
        }

        /// <summary>
        /// Builds a new one-element array on each read.
        /// </summary>
        public override LatLon[] Points { get { return new[] { new LatLon(Loc) }; } }

        #endregion //Methods
    }
}
