/*
 * Holds an immutable rectangle of four doubles and gives it value semantics. ToString writes the
 * corners in invariant culture with round-trip formatting; Equals and GetHashCode both use all
 * four coordinates, so two instances with the same corners behave as the same key in a hash table.
 */
using System;
using System.Globalization;

namespace Almevex.Event.Parser
{
    /// <summary>
    /// A value of the Almevex location type: a rectangle given by two corners, written as (x1,y1,x2,y2).
    /// </summary>
    public class LocationType
    {
        private readonly double x1, y1, x2, y2;

        /// <summary>
        /// With no arguments, the location is the degenerate rectangle (0,0,0,0).
        /// </summary>
        public LocationType() : this(0, 0, 0, 0)
        {
        }

        public LocationType(double x1, double y1, double x2, double y2)
        {
            this.x1 = x1;
            this.y1 = y1;
            this.x2 = x2;
            this.y2 = y2;
        }

        public double X1 { get { return x1; } }
        public double Y1 { get { return y1; } }
        public double X2 { get { return x2; } }
        public double Y2 { get { return y2; } }

        public override string ToString()
        {
            // The R format keeps each double round-trippable, and the invariant culture keeps the
            // decimal point a '.' on every machine, so corners 0.5, 1, 2, 3 are written
            // (0.5,1,2,3).
            return string.Format(CultureInfo.InvariantCulture, "({0:R},{1:R},{2:R},{3:R})", x1, y1, x2, y2);
        }

        public override bool Equals(object obj)
        {
            LocationType o = obj as LocationType;
            return o != null && o.x1 == x1 && o.y1 == y1 && o.x2 == x2 && o.y2 == y2;
        }

        public override int GetHashCode()
        {
            return x1.GetHashCode() ^ y1.GetHashCode() ^ x2.GetHashCode() ^ y2.GetHashCode();
        }
    }
}
