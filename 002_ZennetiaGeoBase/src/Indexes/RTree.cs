using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using Zennetia.GeoBase.Internal;
#if ANDROID
using Zennetia.GeoBase;
#elif __IOS__
using Zennetia.GeoBase;
#else
using System.Windows;
#endif

namespace Zennetia.GeoBase.Indexes
{
	/// <summary>
	/// An implementation of an R-Tree.  This is a purely in-memory representation
	/// of an R-Tree, with no nodes or parts being kept on disk (unless you put
	/// it there).  This is useful for queries which are fairly immediate, and can 
	/// be run several times for the same piece of data.
	/// </summary>
	/// <remarks>
	/// <para>
	/// You can use the RTree class to store anything which implements the IRTreeItem interface.
	/// </para>
	/// </remarks>
	public class RTree
	{
		internal RTreeNode root;
		internal int SplitDir = 0;

		/// <summary>
		/// Create an RTree.
		/// </summary>
		public RTree()
		{
			root = new RTreeNode(this);
		}

		/// <summary>
		/// Create an RTree loaded with items
		/// </summary>
		/// <param name="values">The items to insert.</param>
		public RTree(IEnumerable<IRTreeItem> values)
			: this()
		{
			InsertRange(values);
		}

		/// <summary>
		/// The bounding box of the top-level node.
		/// </summary>
		public RTreeRect Boundary
		{
			get { return root.BoundingBox; }
		}

		/// <summary>
		/// Insert an item.
		/// </summary>
		/// <param name="item">The item to insert.</param>
		public void Insert(IRTreeItem item)
		{
			root.ChooseLeaf(item.BoundingBox).AddChild(item);
		}

		/// <summary>
		/// Insert a list of items.
		/// </summary>
		/// <param name="items">The items to insert.</param>
		public void InsertRange(IEnumerable<IRTreeItem> items)
		{
			foreach (IRTreeItem item in items)
				Insert(item);
		}

		/// <summary>
		/// Insert an rtree rectangle along with an object.
		/// </summary>
		/// <param name="rect">The rectangle of the entry.</param>
		/// <param name="data">The object stored with the rectangle.</param>
		public void Insert(RTreeRect rect, Object data)
		{
			RTreeContainer org = new RTreeContainer();
			org.data = data;
			org.rect = rect;
			Insert(org);
		}

		/// <summary>
		/// Returns an enumeration of all items.
		/// </summary>
		public IEnumerable<IRTreeItem> Query()
		{
			return root.Query(new RTreeRect(BoundingBox.WorldBounds));
		}

		/// <summary>
		/// Returns an enumeration of items inside a certain rectangle.
		/// </summary>
		/// <param name="rect">The rectangle to search.</param>
		public IEnumerable<IRTreeItem> Query(RTreeRect rect)
		{
			return root.Query(rect);
		}

		public void Query(
			RTreeRect rect,
			RTreeResult result)
		{
			QueryAbortable(
							rect,
							delegate(IRTreeItem item, out bool abort)
							{
								result(item);
								abort = false;
							}
							);
		}

		public void Query(
			RTreeResult result)
		{
			QueryAbortable(
							delegate(IRTreeItem item, out bool abort)
							{
								result(item);
								abort = false;
							}
							);
		}

		public void QueryAbortable(
			RTreeRect rect,
			RTreeAbortableResult result)
		{
			bool aborted;
			root.Query(rect, result, out aborted);
		}

		public void QueryAbortable(
			RTreeAbortableResult result)
		{
			bool aborted;
			root.Query(new RTreeRect(BoundingBox.WorldBounds), result, out aborted);
		}

		/// <summary>
		/// Delete an item from the tree
		/// </summary>
		/// <param name="item">The item to delete.</param>
		public bool Delete(IRTreeItem item)
		{
			return root.Delete(item, false);
		}

		/// <summary>
		/// Dump the contents of the RTree for debugging purposes.
		/// </summary>
		public void Dump(int level, StreamWriter wr)
		{
			root.Dump(level, wr);
		}

	}

	/// <summary>
	/// A wrapper around a rectangle and an arbritrary object.
	/// </summary>
	public class RTreeContainer : IRTreeItem
	{
		public RTreeRect rect;
		public object data;

		/// <summary>
		/// The bounding box of this node.
		/// </summary>
		public RTreeRect BoundingBox
		{
			get { return rect; }
		}
	}

	/// <summary>
	/// A rectangle with edges defined in terms of latlons.
	/// </summary>
	public class RTreeRect
	{
		private const int NumDims = 2;

		private RTreeDimension[] dims = new RTreeDimension[2];

		private bool empty;

		/// <summary>
		/// The leftside (X) of this rectangle.
		/// </summary>
		public double X1
		{
			get { return LatLon.to_real(dims[0].l); }
		}

		/// <summary>
		/// The rightside (X) of the rectangle.
		/// </summary>
		public double X2
		{
			get { return LatLon.to_real(dims[0].h); }
		}

		/// <summary>
		/// The bottom (Y) of the rectangle.
		/// </summary>
		public double Y1
		{
			get { return LatLon.to_real(dims[1].l); }
		}

		/// <summary>
		/// The top (Y) of the rectangle.
		/// </summary>
		public double Y2
		{
			get { return LatLon.to_real(dims[1].h); }
		}

		/// <summary>
		/// The lowest point (X, Y) of the rectangle, represented
		/// as a LatLon (with an X of point.Lon, and a Y of point.Lat).
		/// </summary>
		public LatLon P1
		{
			get { return new LatLon(Y1, X1); }
		}

		/// <summary>
		/// The highest point (X, Y) of the rectangle, represented
		/// as a LatLon (with an X of point.Lon, and a Y of point.Lat).
		/// </summary>
		public LatLon P2
		{
			get { return new LatLon(Y2, X2); }
		}

		/// <summary>
		/// Create an empty rectangle.
		/// </summary>
		public RTreeRect()
		{
			empty = true;
		}

		/// <summary>
		/// Create a rectangle where the upper and lower bounds are in latlons
		/// </summary>
		/// <param name="lat">The latitude of the point.</param>
		/// <param name="lon">The longitude of the point.</param>
		public RTreeRect(double lat, double lon)
		{
			dims[0].l = dims[0].h = LatLon.from_real(lon);
			dims[1].l = dims[1].h = LatLon.from_real(lat);
		}

		/// <summary>
		/// Create a rectangle one unit wide and high at the given raw coordinates.
		/// </summary>
		/// <param name="x">The raw X coordinate.</param>
		/// <param name="y">The raw Y coordinate.</param>
		public RTreeRect(uint x, uint y)
		{
			dims[0].l = x;
			dims[0].h = x + 1;
			dims[1].l = y;
			dims[1].h = y + 1;
		}

		/// <summary>
		/// Create a rectangle from a bounding box object
		/// </summary>
		/// <param name="bb">The bounding box.</param>
		public RTreeRect(BoundingBox bb)
		{
			dims[0].l = bb.P1._x;
			dims[0].h = bb.P2._x;
			dims[1].l = bb.P1._y;
			dims[1].h = bb.P2._y;
		}

		/// <summary>
		/// Create a rectangle from a geobase system Rectangle.
		/// </summary>
		/// <param name="rect">The rectangle.</param>
		public RTreeRect(Rectangle rect)
		{
			dims[0].l = rect.x1;
			dims[0].h = rect.x2;
			dims[1].l = rect.y1;
			dims[1].h = rect.y2;
		}

		/// <summary>
		/// Add a point to this rectangle (expanding the bounds to have it contain this
		/// point).
		/// </summary>
		/// <param name="lat">The latitude of the point.</param>
		/// <param name="lon">The longitude of the point.</param>
		public void AddPoint(double lat, double lon)
		{
			if (empty)
			{
				dims[0].l = dims[0].h = LatLon.from_real(lon);
				dims[1].l = dims[1].h = LatLon.from_real(lat);
				empty = false;
				return;
			}
			if (LatLon.from_real(lon) > dims[0].h)
				dims[0].h = LatLon.from_real(lon);
			if (LatLon.from_real(lon) < dims[0].l)
				dims[0].l = LatLon.from_real(lon);

			if (LatLon.from_real(lat) > dims[1].h)
				dims[1].h = LatLon.from_real(lat);
			if (LatLon.from_real(lat) < dims[1].l)
				dims[1].l = LatLon.from_real(lat);
		}

		/// <summary>
		/// Add a point to this rectangle (expanding the bounds to have it contain this
		/// point).
		/// </summary>
		/// <param name="latlon">The point to add.</param>
		public void AddPoint(LatLon latlon)
		{
			AddPoint(latlon.Lat, latlon.Lon);
		}

		/// <summary>
		/// Returns true if this rectangle intersects with the other 
		/// rectangle -- i.e., if the rectangles overlap, or if one is contained
		/// by another.
		/// </summary>
		/// <param name="other">The rectangle to test.</param>
		public bool Intersects(
			RTreeRect other)
		{
			if (other.dims[1].h < dims[1].l || other.dims[1].l > dims[1].h)
				return false;

			// {3} x -> x
			if (dims[0].l <= dims[0].h && other.dims[0].l <= other.dims[0].h)
			{
				if (other.dims[0].h < dims[0].l || other.dims[0].l > dims[0].h)
					return false;
			}
			// {1} x<- x
			else if (dims[0].l > dims[0].h && other.dims[0].l <= other.dims[0].h)
			{
				if (other.dims[0].h < dims[0].l && other.dims[0].l > dims[0].h)
					return false;
			}
			// {4} <- x <-
			else if (dims[0].l <= dims[0].h && other.dims[0].l > other.dims[0].h)
			{
				if (other.dims[0].h < dims[0].l && other.dims[0].l > dims[0].h)
					return false;
			}

			return true;
		}

		public bool Contains(
			RTreeRect other)
		{
			for (int i = 0; i != NumDims; ++i)
			{
				if (dims[i].l > other.dims[i].l || dims[i].h < other.dims[i].h)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Expand this rectangle by adding in another rectangle
		/// </summary>
		/// <param name="other">The rectangle to add.</param>
		public RTreeRect AddBox(RTreeRect other)
		{
			if (empty)
			{
				dims[0] = other.dims[0];
				dims[1] = other.dims[1];
				empty = other.empty;
				return this;
			}
			for (int i = 0; i != NumDims; ++i)
			{
				dims[i].l = Math.Min(dims[i].l, other.dims[i].l);
				dims[i].h = Math.Max(dims[i].h, other.dims[i].h);
			}
			return this;
		}

		/// <summary>
		/// Modify this rectangle to the minimum bounds of both rectangles.
		/// </summary>
		/// <param name="other">The rectangle to intersect with.</param>
		public RTreeRect Intersection(RTreeRect other)
		{
			for (int i = 0; i != NumDims; ++i)
			{
				dims[i].l = Math.Max(dims[i].l, other.dims[i].l);
				dims[i].h = Math.Min(dims[i].h, other.dims[i].h);
			}
			return this;
		}

		/// <summary>
		/// Create a copy of this rectangle.
		/// </summary>
		public RTreeRect Copy()
		{
			RTreeRect ret = new RTreeRect();
			ret.dims[0] = dims[0];
			ret.dims[1] = dims[1];
			ret.empty = empty;
			return ret;
		}

		/// <summary>
		/// Set the bounds of this rectangle to those of a geobase Rectangle.
		/// </summary>
		/// <param name="rect">The rectangle.</param>
		public void AddBox(Rectangle rect)
		{
			empty = false;
			dims[0].l = rect.x1;
			dims[0].h = rect.x2;
			dims[1].l = rect.y1;
			dims[1].h = rect.y2;
		}

		/// <summary>
		/// Set the bounds of this rectangle to those of a regular bounding box.
		/// </summary>
		/// <param name="bb">The bounding box.</param>
		public void AddBox(BoundingBox bb)
		{
			empty = false;
			dims[0].l = bb.P1._x;
			dims[0].h = bb.P2._x;
			dims[1].l = bb.P1._y;
			dims[1].h = bb.P2._y;
		}

		/// <summary>
		/// Compare this rectangle with another rectangle for equality.
		/// </summary>
		/// <param name="other">The rectangle to compare with.</param>
		public bool Equals(RTreeRect other)
		{
			for (int i = 0; i != NumDims; ++i)
			{
				if (dims[i].l != other.dims[i].l || dims[i].h != other.dims[i].h)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Calculate the area of this rectangle
		/// </summary>
		public Int64 Area
		{
			get { return (dims[0].h - (Int64)dims[0].l) * (dims[1].h - (Int64)dims[1].l); }
		}

		/// <summary>
		/// Calculate the area of the union of this rectangle with another rectangle.
		/// </summary>
		/// <param name="other">The other rectangle.</param>
		public Int64 AreaOfUnion(RTreeRect other)
		{
			return Copy().AddBox(other).Area;
		}

		/// <summary>
		/// How much area are we adding to this rectangle if we add the given 
		/// rectangle to this one.
		/// </summary>
		/// <param name="add">The rectangle to add.</param>
		public Int64 AreaIncrease(RTreeRect add)
		{
			return AreaOfUnion(add) - Area;
		}

		/// <summary>
		/// Write the bounds of this rectangle to a stream as WKT (POLYGON).
		/// </summary>
		/// <param name="wr">The writer to write to.</param>
		public void WriteWKT(StreamWriter wr)
		{
			wr.Write("POLYGON((");

			wr.Write(string.Format(CultureInfo.InvariantCulture, "{0} {1},", LatLon.to_real(dims[0].l), LatLon.to_real(dims[1].l)));
			wr.Write(string.Format(CultureInfo.InvariantCulture, "{0} {1},", LatLon.to_real(dims[0].h), LatLon.to_real(dims[1].l)));
			wr.Write(string.Format(CultureInfo.InvariantCulture, "{0} {1},", LatLon.to_real(dims[0].h), LatLon.to_real(dims[1].h)));
			wr.Write(string.Format(CultureInfo.InvariantCulture, "{0} {1},", LatLon.to_real(dims[0].l), LatLon.to_real(dims[1].h)));

			wr.Write(string.Format(CultureInfo.InvariantCulture, "{0} {1}", LatLon.to_real(dims[0].l), LatLon.to_real(dims[1].l)));

			wr.WriteLine("))");
		}

		/// <summary>
		/// Return the middle of this rectangle in the given dimension
		/// </summary>
		/// <param name="dim">The dimension (0 for X, 1 for Y).</param>
		public uint Mid(int dim)
		{
			return dims[dim].l + ((dims[dim].h - dims[dim].l) / 2);
		}
	}
}
