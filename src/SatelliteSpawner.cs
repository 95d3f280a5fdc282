using UnityEngine;
using System;
using System.IO;
using System.Globalization;
public class SatelliteSpawner : MonoBehaviour
{
    public GameObject spherePrefab;
    public string tleFilePath;
    public float scaleFactor = 1000f; // distance scale factor for satellite positions

    void Start()
    {
        string[] lines = File.ReadAllLines(tleFilePath);

        // Expects strict three-line groups with no blank lines; a trailing partial group is left
        // out.
        for (int i = 0; i + 2 < lines.Length; i += 3)
        {
            // Data lines are checked for the standard 69-character length.
            if (lines[i].Length < 1 || lines[i + 1].Length < 69 || lines[i + 2].Length < 69)
            {
                Debug.LogError("Invalid TLE format: line " + (i + 1) + " or " + (i + 2) + " or " + (i + 3) + " does not contain enough characters");
                continue;
            }

            if (lines[i + 1].Substring(0, 1) != "1" || lines[i + 2].Substring(0, 1) != "2")
            {
                Debug.LogError("Invalid TLE format: first character of lines 1 and/or 2 in group " + (i / 3 + 1) + " is invalid");
                continue;
            }

            // parse orbital elements from TLE data
            string satelliteName = lines[i].Trim();
            // The substrings follow the fixed TLE line-2 columns: inclination, RAAN, eccentricity
            // with an implied leading decimal point, argument of perigee, mean anomaly and mean
            // motion in revolutions per day.
            double inclination = double.Parse(lines[i + 2].Substring(8, 8), CultureInfo.InvariantCulture);
            double raan = double.Parse(lines[i + 2].Substring(17, 8), CultureInfo.InvariantCulture);
            double eccentricity = double.Parse("0." + lines[i + 2].Substring(26, 7), CultureInfo.InvariantCulture);
            double argOfPerigee = double.Parse(lines[i + 2].Substring(34, 8), CultureInfo.InvariantCulture);
            double meanAnomaly = double.Parse(lines[i + 2].Substring(43, 8), CultureInfo.InvariantCulture);
            double meanMotion = double.Parse(lines[i + 2].Substring(52, 11), CultureInfo.InvariantCulture);

            // log the parsed data for debugging
            Debug.Log("Parsed TLE data for satellite " + satelliteName + ": inclination=" + inclination + ", raan=" + raan + ", eccentricity=" + eccentricity + ", argOfPerigee=" + argOfPerigee + ", meanAnomaly=" + meanAnomaly + ", meanMotion=" + meanMotion);

            // create a sphere for the satellite and position it using the orbital elements
            GameObject sphere = Instantiate(spherePrefab);
            // Placed once at Start; the position never updates afterwards.
            sphere.transform.position = CalculateSatellitePosition(inclination, raan, eccentricity, argOfPerigee, meanAnomaly, meanMotion);
            sphere.name = satelliteName;
        }
    }

    Vector3 CalculateSatellitePosition(double inclination, double raan, double eccentricity, double argOfPerigee, double meanAnomaly, double meanMotion)
    {
        // constants for Earth's gravitational constant and equatorial radius (in km)
        const double mu = 398600.4418;
        const double a_earth = 6378.137;

        // calculate semi-major axis (in km), with mean motion converted from revolutions per day to radians per second
        double n = meanMotion * 2 * Math.PI / 86400.0;
        // Kepler's third law in km and s: 15.5 revolutions per day gives n of about 0.001127 rad/s
        // and a of about 6790 km.
        double a = Math.Pow(mu / Math.Pow(n, 2), 1.0 / 3.0);

        // calculate orbital period (in seconds)
        double T = 2 * Math.PI * Math.Sqrt(Math.Pow(a, 3) / mu);

        // calculate true anomaly
        double t = (Time.time - (int)Time.time) * T;
        double M = meanAnomaly * Math.PI / 180.0 + n * t;
        M %= 2 * Math.PI;
        double E = M;
        double dE = 1;
        // Fixed-point iteration on Kepler's equation; it converges for eccentricity below 1.
        while (dE > 1e-8)
        {
            double E0 = E;
            E = M + eccentricity * Math.Sin(E0);
            dE = Math.Abs(E - E0);
        }
        double nu = 2 * Math.Atan(Math.Sqrt((1 + eccentricity) / (1 - eccentricity)) * Math.Tan(E / 2));
        nu %= 2 * Math.PI;

        // calculate position
        double r = a * (1 - eccentricity * Math.Cos(E));
        double x_p = r * (Math.Cos(raan * Math.PI / 180.0) * Math.Cos(argOfPerigee * Math.PI / 180.0 + nu) - Math.Sin(raan * Math.PI / 180.0) * Math.Sin(argOfPerigee * Math.PI / 180.0 + nu) * Math.Cos(inclination * Math.PI / 180.0));
        double y_p = r * (Math.Sin(raan * Math.PI / 180.0) * Math.Cos(argOfPerigee * Math.PI / 180.0 + nu) + Math.Cos(raan * Math.PI / 180.0) * Math.Sin(argOfPerigee * Math.PI / 180.0 + nu) * Math.Cos(inclination * Math.PI / 180.0));
        double z_p = r * Math.Sin(argOfPerigee * Math.PI / 180.0 + nu) * Math.Sin(inclination * Math.PI / 180.0);

        // scale the position to fit within the scene
        return new Vector3((float)(y_p / a_earth * scaleFactor), (float)(z_p / a_earth * scaleFactor), (float)(x_p / a_earth * scaleFactor));
    }
}
