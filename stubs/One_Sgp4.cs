// Stand-in for the One_Sgp4 library, which NuGet does not serve: only the members that src/ and the
// example call. A full SGP4 would outgrow its callers, so satellites move by two-body (Kepler)
// motion from their element sets, in km, Earth-centred inertial.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace One_Sgp4
{
    public class Tle
    {
        readonly string name;
        internal readonly DateTime epoch;
        // Angles in degrees, mean motion in revolutions a day.
        internal readonly double inclination, node, eccentricity, perigee, meanAnomaly, meanMotion;

        internal Tle(string name, string line1, string line2)
        {
            this.name = name;
            int year = int.Parse(line1.Substring(18, 2));
            epoch = new DateTime(year < 57 ? 2000 + year : 1900 + year, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddDays(Number(line1.Substring(20, 12)) - 1);
            inclination = Number(line2.Substring(8, 8));
            node = Number(line2.Substring(17, 8));
            eccentricity = Number("0." + line2.Substring(26, 7));
            perigee = Number(line2.Substring(34, 8));
            meanAnomaly = Number(line2.Substring(43, 8));
            meanMotion = Number(line2.Substring(52, 11));
        }

        static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);

        public string getName() => name;
    }

    public static class ParserTLE
    {
        // Groups of a name line, line 1 and line 2.
        public static List<Tle> ParseFile(string path)
        {
            var lines = File.ReadAllLines(path);
            var tles = new List<Tle>();
            for (int i = 0; i + 2 < lines.Length; i += 3)
                tles.Add(new Tle(lines[i].Trim(), lines[i + 1], lines[i + 2]));
            return tles;
        }
    }

    public class EpochTime
    {
        internal readonly DateTime time;

        public EpochTime(DateTime time) => this.time = time.ToUniversalTime();

        public override string ToString() => time.ToString("yyyy-MM-dd HH:mm:ss 'UTC'", CultureInfo.InvariantCulture);
    }

    public class Point3d
    {
        public double x, y, z;

        public Point3d(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public class Coordinate
    {
        // Degrees, and km above the WGS-84 ellipsoid.
        readonly double latitude, longitude, altitude;

        public Coordinate(double latitude, double longitude, double altitude)
        {
            this.latitude = latitude;
            this.longitude = longitude;
            this.altitude = altitude;
        }

        // The observer in the inertial frame, turned with the Earth by Greenwich sidereal time.
        internal Point3d Position(DateTime time, out double phi, out double theta)
        {
            double daysSinceJ2000 = (time - new DateTime(2000, 1, 1, 12, 0, 0, DateTimeKind.Utc)).TotalDays;
            phi = Sgp4.Radians(latitude);
            theta = Sgp4.Radians(280.46061837 + 360.98564736629 * daysSinceJ2000 + longitude);
            const double a = 6378.137, e2 = 0.00669437999014;
            double n = a / Math.Sqrt(1 - e2 * Math.Sin(phi) * Math.Sin(phi)), rho = (n + altitude) * Math.Cos(phi);
            return new Point3d(rho * Math.Cos(theta), rho * Math.Sin(theta), (n * (1 - e2) + altitude) * Math.Sin(phi));
        }
    }

    public class Sgp4Data
    {
        internal double x, y, z;

        public Sgp4Data(int satelliteNumber)
        {
        }

        public double getX() => x;
        public double getY() => y;
        public double getZ() => z;
    }

    public class Sgp4
    {
        public enum wgsConstant
        {
            WGS_72,
            WGS_84
        }

        public Tle TleData;
        readonly wgsConstant constant;
        readonly List<Sgp4Data> results = new List<Sgp4Data>();

        public Sgp4(Tle tle, wgsConstant constant)
        {
            TleData = tle;
            this.constant = constant;
        }

        // One result per step from start to stop; the first is written into the holder when one is given.
        public void runSgp4Cal(EpochTime start, EpochTime stop, double stepMinutes, Sgp4Data holder)
        {
            for (var time = start.time; time <= stop.time; time = time.AddMinutes(stepMinutes))
            {
                var data = holder ?? new Sgp4Data(0);
                holder = null;
                Propagate(TleData, constant, time, data);
                results.Add(data);
            }
        }

        public List<Sgp4Data> getResults() => results;

        internal static double Radians(double degrees) => degrees * Math.PI / 180;

        internal static Sgp4Data Propagate(Tle tle, wgsConstant constant, DateTime time, Sgp4Data data)
        {
            if (tle.eccentricity >= 1 || tle.meanMotion <= 0)
                throw new ArgumentException("Element set cannot be propagated: " + tle.getName());
            double mu = constant == wgsConstant.WGS_72 ? 398600.8 : 398600.5; // km^3/s^2
            double e = tle.eccentricity, n = tle.meanMotion * 2 * Math.PI / 86400, a = Math.Cbrt(mu / (n * n));
            double meanAnomaly = (Radians(tle.meanAnomaly) + n * (time - tle.epoch).TotalSeconds) % (2 * Math.PI);

            // Kepler's equation by Newton's method.
            double E = e < 0.8 ? meanAnomaly : Math.PI;
            for (int i = 0; i < 50; i++)
                E -= (E - e * Math.Sin(E) - meanAnomaly) / (1 - e * Math.Cos(E));
            double r = a * (1 - e * Math.Cos(E));
            double u = Radians(tle.perigee) + Math.Atan2(Math.Sqrt(1 - e * e) * Math.Sin(E), Math.Cos(E) - e);
            // Node and perigee stay fixed here, where SGP4 turns them with the Earth's oblateness.
            double node = Radians(tle.node), inclination = Radians(tle.inclination);

            data.x = r * (Math.Cos(node) * Math.Cos(u) - Math.Sin(node) * Math.Sin(u) * Math.Cos(inclination));
            data.y = r * (Math.Sin(node) * Math.Cos(u) + Math.Cos(node) * Math.Sin(u) * Math.Cos(inclination));
            data.z = r * Math.Sin(u) * Math.Sin(inclination);
            return data;
        }
    }

    public static class SatFunctions
    {
        public static Sgp4Data getSatPositionAtTime(Tle tle, EpochTime time, Sgp4.wgsConstant constant) =>
            Sgp4.Propagate(tle, constant, time.time, new Sgp4Data(0));

        // x is the range in km, y the azimuth and z the elevation in degrees.
        public static Point3d calcSphericalCoordinate(Coordinate observer, EpochTime time, Sgp4Data satellite)
        {
            var site = observer.Position(time.time, out double phi, out double theta);
            double rx = satellite.x - site.x, ry = satellite.y - site.y, rz = satellite.z - site.z;
            double south = Math.Sin(phi) * Math.Cos(theta) * rx + Math.Sin(phi) * Math.Sin(theta) * ry - Math.Cos(phi) * rz;
            double east = -Math.Sin(theta) * rx + Math.Cos(theta) * ry;
            double up = Math.Cos(phi) * Math.Cos(theta) * rx + Math.Cos(phi) * Math.Sin(theta) * ry + Math.Sin(phi) * rz;
            double range = Math.Sqrt(rx * rx + ry * ry + rz * rz);
            return new Point3d(range, (Math.Atan2(east, -south) * 180 / Math.PI + 360) % 360, Math.Asin(up / range) * 180 / Math.PI);
        }
    }
}
