/*
 * Each frame propagates SatTLE to the current UTC time with WGS-72 constants, converts the result
 * to azimuth and elevation as seen from antiochCA, and logs them while elevation is at least
 * minElevation.
 */
using UnityEngine;
using One_Sgp4;

public class ISSPosition : MonoBehaviour
{
    public Tle SatTLE;
    public Coordinate antiochCA;
    public double minElevation;
    void Update() { 
            EpochTime now = new EpochTime(System.DateTime.UtcNow);
            Sgp4Data satInfo = SatFunctions.getSatPositionAtTime(SatTLE, now, Sgp4.wgsConstant.WGS_72);
            Point3d topoCoordTuple = SatFunctions.calcSphericalCoordinate(antiochCA, now, satInfo);
            double azimuth = topoCoordTuple.y;
            double elevation = topoCoordTuple.z;

            if (elevation >= minElevation)
            {
                Debug.Log("ISS Azimuth: " + azimuth + " Elevation: " + elevation);
            }
        }
    }
