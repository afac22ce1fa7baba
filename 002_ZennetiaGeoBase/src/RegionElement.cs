/*
 * Models one region node in a level hierarchy where higher Level values lie nearer the root and
 * the top level is NumRegionLevels - 1. Each node asks its owning geocoder for its parent and
 * bounding box on first use, then caches them. Equality, hashing and == rest on Id alone.
 */
using System;
using System.Collections.Generic;

namespace Zennetia.GeoBase
{
   internal abstract class RegionElement
    {
       private RegionElement parent;

       public int ParentID;
       public int Id;
       public int Level;
       public string Displayname;

       internal IndividualDrillDownGeoCoder Owner;
       BoundingBox _boundingBox;
       internal RegionElement(IndividualDrillDownGeoCoder owner)
        {
            Owner = owner;
        }

       public RegionElement Parent
       {
           get
           {
               // Top-level regions return null without asking the owner, and nothing is cached, so
               // each call repeats this check.
               if (parent == null)
               {
                   if (Owner.NumRegionLevels == Level + 1)
                       return null;
                   parent = Owner.ParentOf(this);
               }
               return parent;
           }
       }


       public BoundingBox BoundingBox
       {
           get
           {
               // Built once by merging every box the owner reports for this region.
               if (_boundingBox == null)
               {
                   _boundingBox = new BoundingBox();

                   var BBoxes = Owner.GetBoundingBoxesForRegion(this);

                   foreach (var BBox in BBoxes)
                       _boundingBox.Add(BBox);
               }
               return _boundingBox;
           }
       }

       public int UserVisibleLevel {

           get { return Owner.FlipRegionLevel(Level); }
       }

       public override bool Equals(object obj)
       {
           if (obj is RegionElement && (obj as RegionElement).Id == Id)
               return true;
           return false;
       }

       public List<string> GetRegionNames()
       {
           var Result = new List<string>();

           // Names run from this region up to the root; a level-0 region with two ancestors yields
           // three names.
           for (RegionElement current = this; current != null; current = current.Parent)
           {
               Result.Add(current.Displayname);
           }

           return Result;
       }

       internal bool HasParent(RegionElement parent)
       {
           if (parent == null)
               return true;

           // Climbs exactly the level difference: Level 0 against a candidate at Level 2 takes two
           // Parent steps, then compares by Id. A null candidate always matches.
           var count = parent.Level - Level;

           var current = this;
           for(int i = 0; i< count && current != null; current = current.Parent, i++)
           {
                
           }

           return current == parent;
       }

       public static bool operator ==(RegionElement lhs, RegionElement rhs)
       {
           // The object casts compare references, so this operator does not call itself.
           if ((object)lhs == (object)rhs)
               return true;
           if ((object)lhs == null || (object)rhs == null)
               return false;
           return lhs.Equals(rhs);
       }

       public static bool operator !=(RegionElement lhs, RegionElement rhs)
       {return !(lhs == rhs);}

       public override int GetHashCode()
       {
           return Id.GetHashCode();
       }


       public override string ToString()
       {
           return Displayname;
       }
    }
}
