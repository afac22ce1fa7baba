namespace Zennetia.GeoBase
{
	using System;
	using System.Collections;
	using System.Drawing;

	using Zennetia.GeoBase.Exceptions;

    /// <summary>
    /// A render context used for controlling the drawing of a <see cref="IMap"/>
    /// </summary>
	public abstract class RenderContext : IDisposable
	{
        /// <summary>
        /// The <see cref="IMap"/> being rendered to
        /// </summary>
		public abstract IMap Map { get; }

        /// <summary>
        /// The stage in the rendering pipeline.
        /// </summary>
		public abstract RenderMode Mode { get; set; }

        /// <summary>
        /// Test if a particular <see cref="RenderMask"/> is free to render a box of the given <see cref="Rectangle"/>.
        /// </summary>
        /// <param name="rect">Bounds you are rendering.</param>
        /// <param name="buffer">Reserved space around this box.</param>
        /// <param name="angle">Angle of the box (not currently supported)</param>
        /// <param name="which">Which mask to test against</param>
        /// <returns>True if available, false if already occupied.</returns>
		public abstract bool Test( System.Drawing.Rectangle rect, int buffer, double angle, RenderMask which );

        /// <summary>
        /// Test if <see cref="RenderMask.Primary"/> is free to render a box of the given <see cref="Rectangle"/>.
        /// </summary>
        /// <param name="rect">Bounds you are rendering.</param>
        /// <param name="buffer">Reserved space around this box.</param>
        /// <param name="angle">Angle of the box (not currently supported)</param>
        /// <returns>True if available, false if already occupied.</returns>
        public abstract bool Test( System.Drawing.Rectangle rect, int buffer, double angle );

        /// <summary>
        /// Test if a particular <see cref="RenderMask"/> is available to render a box with the given parameters.
        /// </summary>
        /// <param name="x">Bounds you are rendering.</param>
        /// <param name="y">Bounds you are rendering.</param>
        /// <param name="width">Bounds you are rendering.</param>
        /// <param name="height">Bounds you are rendering.</param>
        /// <param name="buffer">Reserved space around this box.</param>
        /// <param name="angle">Angle of the box (not currently supported)</param>
        /// <param name="which">Which mask to test against</param>
        /// <returns>True if available, false if already occupied.</returns>
        public abstract bool Test( int x, int y, int width, int height, int buffer, double angle, RenderMask which );

        /// <summary>
        /// Test if <see cref="RenderMask.Primary"/> is free to render a box of the given <see cref="Rectangle"/>.
        /// </summary>
        /// <param name="x">Bounds you are rendering.</param>
        /// <param name="y">Bounds you are rendering.</param>
        /// <param name="width">Bounds you are rendering.</param>
        /// <param name="height">Bounds you are rendering.</param>
        /// <param name="buffer">Reserved space around this box.</param>
        /// <param name="angle">Angle of the box (not currently supported)</param>
        /// <returns>True if available, false if already occupied.</returns>
        public abstract bool Test( int x, int y, int width, int height, int buffer, double angle );
        

		
		
        /// <summary>
        /// Place a particular <see cref="RenderMask"/> at the designated <see cref="Rectangle"/>.
        /// </summary>
        /// <param name="rect">Bounds you are placing.</param>
        /// <param name="buffer">Reserved space around this box.</param>
        /// <param name="angle">Angle of the box (not currently supported)</param>
        /// <param name="which">Which mask to place at</param>
        public abstract void Place( System.Drawing.Rectangle rect, int buffer, double angle, RenderMask which );

		/// <summary>
        /// Place <see cref="RenderMask.Primary"/> at the designated <see cref="Rectangle"/>.
        /// </summary>
        /// <param name="rect">Bounds you are placing.</param>
        /// <param name="buffer">Reserved space around this box.</param>
        /// <param name="angle">Angle of the box (not currently supported)</param>
        public abstract void Place( System.Drawing.Rectangle rect, int buffer, double angle );

        /// <summary>
        /// Place a particular <see cref="RenderMask"/> at the designated bounds.
        /// </summary>
        /// <param name="x">Bounds you are placing.</param>
        /// <param name="y">Bounds you are placing.</param>
        /// <param name="width">Bounds you are placing.</param>
        /// <param name="height">Bounds you are placing.</param>
        /// <param name="buffer">Reserved space around this box.</param>
        /// <param name="angle">Angle of the box (not currently supported)</param>
        /// <param name="which">Which mask to place at</param>
        public abstract void Place( int x, int y, int width, int height, int buffer, double angle, RenderMask which );

        /// <summary>
        /// Place <see cref="RenderMask.Primary"/> at the designated bounds.
        /// </summary>
        /// <param name="x">Bounds you are placing.</param>
        /// <param name="y">Bounds you are placing.</param>
        /// <param name="width">Bounds you are placing.</param>
        /// <param name="height">Bounds you are placing.</param>
        /// <param name="buffer">Reserved space around this box.</param>
        /// <param name="angle">Angle of the box (not currently supported)</param>
        public abstract void Place( int x, int y, int width, int height, int buffer, double angle );

        internal abstract bool Begin(IMap map);
        internal abstract void End();
        public abstract void Dispose();
    }

    /// <summary>
    /// A <see cref="RenderContext"/> that tracks occupied label space in coarse grid cells.
    /// </summary>
    internal class RemoteRenderContext : RenderContext
    {
        /// <summary>
        /// With 5-pixel cells, a 1024 x 768 map gives 205 x 154 cells in each mask.
        /// </summary>
        const int MaskPixelFraction = 5;

        #region Members
        private	RenderMode _mode;
        private IMap _map;
        private BitArray primary;
        private BitArray overlay;
        private int width;
        private Size _maskSize;
        /// <summary>
        /// A cell is free for a mask set only if it is free in every mask included in that set.
        /// </summary>
        private bool TestCell(int x, int y, RenderMask which)
        {
            return ((which & RenderMask.Overlay) == 0 || !overlay[y * width + x])
                && ((which & RenderMask.Primary) == 0 || !primary[y * width + x]);
        }
        private void PlaceCell(int x, int y, RenderMask which)
        {
            if ((which & RenderMask.Overlay) != 0)
            {
                overlay[y * width + x] = true;
            }
            if ((which & RenderMask.Primary) != 0)
            {
                primary[y * width + x] = true;
            }
        }
        #endregion

        #region Public interface members
        public override IMap Map { get { return _map; } }
        public override RenderMode Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }
        #endregion

        internal RemoteRenderContext(IMap map)
        {
            _map = map;
            width = (int)Math.Ceiling(map.Size.Width / (double)MaskPixelFraction);
            int height = (int)Math.Ceiling(map.Size.Height / (double)MaskPixelFraction);

            primary = new BitArray(width * height);
            overlay = new BitArray(width * height);
            _maskSize = map.Size;
        }

        public override bool Test( System.Drawing.Rectangle rect, int buffer, double angle, RenderMask which )
        {
            return Test(rect.X, rect.Y, rect.Width, rect.Height, buffer, angle, which);
        }
        public override bool Test( System.Drawing.Rectangle rect, int buffer, double angle )
	    {
            return Test(rect, buffer, angle, RenderMask.Primary);
        }
        public override bool Test( int x, int y, int width, int height, int buffer, double angle, RenderMask which )
        {
            if (Mode == RenderMode.PostLabelling)
                throw new MapLabelException("Cannot test label positions after labelling");

            // Rejects boxes that start off-screen or are as large as the map. The buffer and angle
            // arguments are not used in the cell check.
            if (x < 0 || y < 0 || width >= Map.Size.Width || height >= Map.Size.Height)
                return false;

            // Cells are covered up to the ceiling of the end divided by 5, so every cell the box
            // touches, including partly covered cells, is checked.
            for (int col = Math.Max(x, 0) / MaskPixelFraction; col < (Math.Min(x + width, Map.Size.Width) + MaskPixelFraction - 1) / MaskPixelFraction; col++)
            {
                for (int row = Math.Max(y, 0) / MaskPixelFraction; row < (Math.Min(y + height, Map.Size.Height) + MaskPixelFraction - 1) / MaskPixelFraction; row++)
                {
                    if (!TestCell(col, row, which)) return false;
                }
            }
            return true;
        }
        public override bool Test( int x, int y, int width, int height, int buffer, double angle )
	    {
            return Test(x, y, width, height, buffer, angle, RenderMask.Primary);
        }

        public override void Place( System.Drawing.Rectangle rect, int buffer, double angle, RenderMask which )
	    {
            Place(rect.X, rect.Y, rect.Width, rect.Height, buffer, angle, which);
        }
        public override void Place( System.Drawing.Rectangle rect, int buffer, double angle )
	    {
            Place(rect, buffer, angle, RenderMask.Primary);
        }
        public override void Place( int x, int y, int width, int height, int buffer, double angle, RenderMask which )
	    {
            if (Mode == RenderMode.PostLabelling)
                throw new MapLabelException("Cannot place labels after labelling");

            // Same cell range as Test, so a place always matches an earlier test of the same box.
            for (int col = Math.Max(x, 0) / MaskPixelFraction; col < (Math.Min(x + width, Map.Size.Width) + MaskPixelFraction - 1) / MaskPixelFraction; col++)
            {
                for (int row = Math.Max(y, 0) / MaskPixelFraction; row < (Math.Min(y + height, Map.Size.Height) + MaskPixelFraction - 1) / MaskPixelFraction; row++)
                {
                    PlaceCell(col, row, which);
                }
            }
        }
        public override void Place( int x, int y, int width, int height, int buffer, double angle )
	    {
            Place(x, y, width, height, buffer, angle, RenderMask.Primary);
        }

        /// <summary>
        /// Refuses to start when the map size differs from the size the masks were built for,
        /// because the cell indexing would be wrong.
        /// </summary>
        internal override bool Begin(IMap map)
	    {
			if ( !Repositories.Repository.IsCurrentRepositoryGeoStream )
				return false;

            // Don't begin if the map size has changed.
            if ( !_maskSize.Equals(map.Size) )
                return false;
            
            _map = map;
            return true;
	    }

        /// <summary>
        /// Clears both masks so the next frame starts with no space taken.
        /// </summary>
        internal override void End()
	    {
            primary.SetAll(false);
            overlay.SetAll(false);
        }

        public override void Dispose()
	    {
            
        }
	}
}
