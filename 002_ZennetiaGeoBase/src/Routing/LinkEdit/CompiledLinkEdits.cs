/*
 * Compiles the "linkedits" table of a transactional repository into a native link-edit object and
 * answers per-link speed lookups against it. Create runs inside an EnsureTransaction scope,
 * constructs the native handle, then Build passes two callbacks to the native builder. One
 * callback records per-row warnings. The other turns a polygon WKT into link IDs through a street
 * query and hands native code a pinned array. Warnings collected during the build are exposed
 * afterwards, and Dispose or the finalizer releases the native object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Zennetia.GeoBase.Transactional;
using Zennetia.GeoBase.Geometry;
using Zennetia.GeoBase.Traffic;

namespace Zennetia.GeoBase.Routing.LinkEdit
{
  using Polygon = Zennetia.GeoBase.Geometry.Polygon;

  public class CompiledLinkEdits : IDisposable
  {
    private bool m_disposed;
    /// <summary>
    /// Native link-edit handle, created in the constructor and released in Dispose(bool).
    /// </summary>
    internal IntPtr m_native;

    public LinkEditWarning[] Warnings { get; internal set; }
      
    private CompiledLinkEdits()
    {
      m_native = RoutingInterop.LinkEditCreate();
    }
    ~CompiledLinkEdits()
    {
      Dispose(false);
    }

    /// <summary>
    /// Returns a link's speed, if present, converted to the given units.
    /// </summary>
    public bool Lookup(ulong linkid, TrafficDirectionType direction, SpeedUnit units, out double speed)
    {
      int mph;
      // The native lookup returns nonzero on a hit and reports the speed as whole miles per hour,
      // which is then converted to the requested units.
      bool found = (RoutingInterop.LinkEditLookup(m_native, linkid, direction, out mph) != 0);
      if (found)
      {
        speed = MathUtil.ConvertUnits(mph, SpeedUnit.MilesPerHour, units);
      }
      else
      {
        // -1.0 marks a missing link, but callers should rely on the returned bool.
        speed = -1.0;
      }
      return found;
    }

    internal delegate void PolygonQueryDelegate(int rowId, string polygonWKT, out IntPtr linkId, out int numLinks);
    internal delegate void WarningDelegate(int rowId, string reason);

    private void Build(TransactionalRepository repo)
    {
      Table table = repo.Tables["linkedits"];
      List<LinkEditWarning> warnings = new List<LinkEditWarning>();
      // Shared with the polygon callback so each call frees the previously pinned array before
      // pinning a new one; only the latest result stays pinned.
      GCHandle handle = new GCHandle();

      try
      {
        // Build warning handler.
        WarningDelegate warningHandler = (rowId, message) => AddWarning(table, warnings, rowId, message);

        // Build polygon query handler.
        PolygonQueryDelegate polyQueryHandler = delegate(int rowId, string wkt, out IntPtr linkId, out int numLinks)
        {
          try
          {
            // Query links.
            List<ulong> linkIds = PolygonQuery(wkt);

            // Create pinned handle.
            if (handle.IsAllocated)
            {
              handle.Free();
            }
            handle = GCHandle.Alloc(linkIds.ToArray(), GCHandleType.Pinned);

            linkId = handle.AddrOfPinnedObject();
            numLinks = linkIds.Count;
          }
          catch (Exception e)
          {
            AddWarning(table, warnings, rowId, e.Message);
            linkId = IntPtr.Zero;
            // A zero pointer with a count of -1 signals a failed query to native code, and the
            // exception message becomes that row's warning.
            numLinks = -1;
          }
        };
        // Build native layer. 
        RoutingInterop.LinkEditBuild(m_native, repo.Native, warningHandler, polyQueryHandler);
        // Keeps both delegates reachable until the native build returns, so the garbage collector
        // cannot reclaim them while native code may still call them.
        GC.KeepAlive(warningHandler);
        GC.KeepAlive(polyQueryHandler);
      }
      finally
      {
        if (handle.IsAllocated) handle.Free();
        // Runs in finally, so warnings gathered before a failure are still published.
        Warnings = warnings.ToArray();
      }
    }

    private static void AddWarning(Table table, List<LinkEditWarning> warnings, int rowId, string message)
    {
      // Maps the native row ID back to its record so the warning carries the offending edit.
      Record record = table.GetRecord(rowId);
      LinkEdit edit = new LinkEdit(table, record);
      warnings.Add(new LinkEditWarning(edit, message));
    }

    public static CompiledLinkEdits Create(string filename)
    {
      using (TransactionalRepository repo = new TransactionalRepository(filename))
      {
        return Create(repo);
      }
    }

    internal static CompiledLinkEdits Create(TransactionalRepository repo)
    {
      using (new EnsureTransaction(repo))
      {
        CompiledLinkEdits editor = new CompiledLinkEdits();
        editor.Build(repo);
        return editor;
      }
    }

    internal List<ulong> PolygonQuery(string wkt)
    {
      List<ulong> linkIds = new List<ulong>();
      Polygon polygon = new Polygon(wkt);
      // The bounding box only prefilters streets; each link is then tested against the exact
      // polygon, so a link near the polygon but outside it is dropped.
      Street[] streets = DataQuery.QueryStreets(polygon.BoundingBox, StreetType.ALL);
      foreach (Street street in streets)
      {
        foreach (StreetLink link in street.Links)
        {
          if (polygon.Intersects(link.Points))
          {
            linkIds.Add(link.LinkId);
          }
        }
      }
      return linkIds;
    }

    #region IDisposable

    /// <summary>
    /// Dispose of this object.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      // The flag means repeated Dispose calls, or Dispose followed by the finalizer, delete the
      // native object only once.
      if (m_disposed)
        return;
      RoutingInterop.LinkEditDelete(m_native);
      m_disposed = true;
    }
    #endregion

  }
}
