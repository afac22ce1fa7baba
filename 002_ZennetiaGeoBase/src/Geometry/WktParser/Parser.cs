/*
 * A recursive-descent parser that turns WKT text read from a Scanner into LatLon, LineString and
 * Polygon objects, appended to Objects in input order. It keeps t as the last consumed token and
 * la as the lookahead, and Parse seeds la and runs the rules through to the end of input. The
 * rules build bottom-up through shared scratch lists: Point adds to Points, a line rule moves
 * Points into a LineString in Lines, and a polygon rule moves Lines into a Polygon. Each top-level
 * rule then moves its result to Objects and clears its list. Syntax errors are reported through
 * errors.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Zennetia.GeoBase.Geometry.WktParser
{
    internal class Parser
    {
        public const int _EOF = 0;
        public const int _float = 1;
        public const int maxT = 12;
        private const bool T = true;
        private const bool x = false;
        private const int minErrDist = 2;

        public Scanner scanner;
        public Errors errors;

        public Token t; // last recognized token
        public Token la; // lookahead token
        /// <summary>
        /// An error is reported only when at least minErrDist tokens have been consumed since the
        /// last one, so a single mistake does not produce a cascade of reports.
        /// </summary>
        private int errDist = minErrDist;

        public List<object> Objects = new List<object>();
        public List<Polygon> Polygons = new List<Polygon>();
        public List<LineString> Lines = new List<LineString>();
        public List<LatLon> Points = new List<LatLon>();

        public Parser(Scanner scanner)
        {
            this.scanner = scanner;
            errors = new Errors();
        }

        private void SynErr(int n)
        {
            if (errDist >= minErrDist) errors.SynErr(la.line, la.col, n);
            errDist = 0;
        }

        public void SemErr(string msg)
        {
            if (errDist >= minErrDist) errors.SemErr(t.line, t.col, msg);
            errDist = 0;
        }

        private void Get()
        {
            for(;;)
            {
                t = la;
                la = scanner.Scan();
                // Tokens with a kind above maxT are not grammar tokens; la is reset to t and the
                // scanner is read again, so those tokens are skipped.
                if (la.kind <= maxT)
                {
                    ++errDist;
                    break;
                }
                la = t;
            }
        }

        private void Expect(int n)
        {
            if (la.kind == n)
                Get();
            else
                SynErr(n);
        }

        /// <summary>
        /// Row 0 holds only end of input. Row 1 holds the kinds that can start a top-level object
        /// (2, 6, 7, 8, 9 and 10), which WktParser uses to decide whether another object follows.
        /// </summary>
        private static readonly bool[,] set = {
		    {T,x,x,x, x,x,x,x, x,x,x,x, x,x},
		    {x,x,T,x, x,x,T,T, T,T,T,x, x,x}
	    };

        private bool StartOf(int s)
        {
            return set[s, la.kind];
        }

        private void ExpectWeak(int n, int follow)
        {
            if (la.kind == n) Get();
            else
            {
                SynErr(n);
                while (!StartOf(follow)) Get();
            }
        }

        private bool WeakSeparator(int n, int syFol, int repFol)
        {
            if (la.kind == n)
            {
                Get();
                return true;
            }
            if (StartOf(repFol))
                return false;

            SynErr(n);
            while (!set[syFol, la.kind] && !set[repFol, la.kind] && !set[0, la.kind])
            {
                Get();
            }
            return StartOf(syFol);
        }

        private void WktParser() {
		    WktObject();
		    while (StartOf(1)) {
			    WktObject();
		    }
	    }

	    private void WktObject() {
		    switch (la.kind) {
		    case 7: {
			    WktLineString();
			    break;
		    }
		    case 9: {
			    WktPolygon();
			    break;
		    }
		    case 2: {
			    WktPoint();
			    break;
		    }
		    case 8: {
			    WktLineStringZ();
			    break;
		    }
		    case 10: {
			    WktPolygonZ();
			    break;
		    }
		    case 6: {
			    WktPointZ();
			    break;
		    }
		    default: SynErr(13); break;
		    }
	    }

	    private void WktLineString() {
		    Expect(7);
		    // Kind 3 after the keyword selects the three-number point form; otherwise kind 4 opens
		    // the point list directly. Throughout the grammar, kinds 4, 11 and 5 open, separate
		    // and close lists.
		    if (la.kind == 3 || la.kind == 4) {
			    if (la.kind == 3) {
				    Get();
				    LineStringZ();
			    } else {
				    LineString();
			    }
		    }
		    // Reports an error if no list followed the keyword.
		    if (Lines.Count > 0) Objects.Add(Lines[0]); else SynErr(4);
		    Lines.Clear();
	    }

	    private void WktPolygon() {
		    Expect(9);
		    if (la.kind == 3 || la.kind == 4) {
			    if (la.kind == 3) {
				    Get();
				    PolygonZ();
			    } else {
				    Polygon();
			    }
		    }
		    if (Polygons.Count > 0) Objects.Add(Polygons[0]); else SynErr(4);
		    Polygons.Clear();
	    }

	    private void WktPoint() {
		    Expect(2);
		    if (la.kind == 3 || la.kind == 4) {
			    if (la.kind == 3) {
				    Get();
				    Expect(4);
				    PointZ();
				    Expect(5);
			    } else {
				    Get();
				    Point();
				    Expect(5);
			    }
		    }
		    if (Points.Count > 0) Objects.Add(Points[0]); else SynErr(4);
		    Points.Clear();
	    }

	    private void WktLineStringZ() {
		    Expect(8);
		    LineStringZ();
		    Objects.Add(Lines[0]); Lines.Clear();
	    }

	    private void WktPolygonZ() {
		    Expect(10);
		    PolygonZ();
		    Objects.Add(Polygons[0]); Polygons.Clear();
	    }

	    private void WktPointZ() {
		    Expect(6);
		    Expect(4);
		    PointZ();
		    Expect(5);
		    Objects.Add(Points[0]); Points.Clear();
	    }

	    private void PointZ() {
		    Expect(1);
		    // Coordinates are written longitude first, but LatLon takes latitude first, and
		    // invariant culture keeps '.' as the decimal mark in any locale. For 10.5 20.25 7, the
		    // point gets lon 10.5, lat 20.25 and id 7.
		    var lon = double.Parse(t.val, NumberFormatInfo.InvariantInfo);
		    Expect(1);
		    var lat = double.Parse(t.val, NumberFormatInfo.InvariantInfo);
		    Expect(1);
		    // The Z form always requires the third number, which is read as an unsigned id.
		    var uid = uint.Parse(t.val);
		    Points.Add(new LatLon(lat, lon, uid));
	    }

	    private void Point() {
		    Expect(1);
		    var lon = double.Parse(t.val, NumberFormatInfo.InvariantInfo);
		    Expect(1);
		    var lat = double.Parse(t.val, NumberFormatInfo.InvariantInfo);
	        // The third number is optional here; without it, the next token must close or separate
	        // the list, or else error 14 is reported.
	        if (la.kind == 1) {
		        Get();
		        var uid = uint.Parse(t.val);
                Points.Add(new LatLon(lat, lon, uid));
	        } else if (la.kind == 5 || la.kind == 11) {
                Points.Add(new LatLon(lat, lon));
	        } else SynErr(14);
	    }

	    private void LineStringZ() {
		    Expect(4);
		    PointZ();
		    // A line needs at least two points: one point, a separator and another point, then any
		    // further points each after a separator.
		    Expect(11);
		    PointZ();
		    while (la.kind == 11) {
			    Get();
			    PointZ();
		    }
		    Expect(5);
		    // The collected points become one LineString, and the scratch list is emptied for the
		    // next line.
		    Lines.Add(new LineString(Points.ToArray()));Points.Clear();
	    }

	    private void LineString() {
		    Expect(4);
		    Point();
		    Expect(11);
		    Point();
		    while (la.kind == 11) {
			    Get();
			    Point();
		    }
		    Expect(5);
		    Lines.Add(new LineString(Points.ToArray()));Points.Clear();
	    }

	    private void PolygonZ() {
		    Expect(4);
		    LineStringZ();
		    while (la.kind == 11) {
			    Get();
			    LineStringZ();
		    }
		    Expect(5);
		    // Each parsed ring added one LineString to Lines, and the Polygon constructor makes
		    // the first of them the outer ring.
		    Polygons.Add(new Polygon(Lines.ToArray()));Lines.Clear();
	    }

	    private void Polygon() {
		    Expect(4);
		    LineString();
		    while (la.kind == 11) {
			    Get();
			    LineString();
		    }
		    Expect(5);
		    Polygons.Add(new Polygon(Lines.ToArray()));Lines.Clear();
	    }

	    public void Parse() {
		    // A blank token is placed in la so that the first Get moves it into t and reads the
		    // first real token. After all objects, end of input (kind 0) must follow.
		    la = new Token();
		    la.val = "";		
		    Get();
		    WktParser();
		    Expect(0);
	    }
    }
}
