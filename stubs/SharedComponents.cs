// Stand-in for the host's shared geometry helpers (LANNOLOR.Amelia.SharedComponents) and the
// GeoAPI line string they return. NetTopologySuite's WKBReader does the WKB work.
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;

namespace GeoAPI.Geometries
{
    public interface ILineString
    {
        double Length { get; }
    }
}

namespace LANNOLOR.Amelia.SharedComponents
{
    public static class GeoAPIHelper
    {
        /// <summary>
        /// Map coordinates to the user's length unit. The host's map here is in metres, the
        /// user's unit too, so a length stays as it is.
        /// </summary>
        public static double ConvertGeoCoordicateToUserUnit(double value)
        {
            return value;
        }

        /// <summary>The line string in the WKB bytes; reversed reverses its points.</summary>
        public static ILineString GetILineStringFromWKB(this byte[] wkb, bool reversed)
        {
            var lineString = (LineString)new WKBReader().Read(wkb);
            return new LineStringAdapter(reversed ? (LineString)lineString.Reverse() : lineString);
        }

        private class LineStringAdapter : ILineString
        {
            private readonly LineString _lineString;

            public LineStringAdapter(LineString lineString)
            {
                _lineString = lineString;
            }

            public double Length
            {
                get { return _lineString.Length; }
            }
        }
    }
}
