/*
 * Loads satellite TLEs from a text file and spawns a child object per satellite under an
 * instantiated Earth, a limited number per frame. A coroutine keeps their positions current with
 * SGP4 and spreads each pass over several frames. Wand buttons switch once to a larger TLE file,
 * speed up or reset simulated time, and move a selection index. The selected satellite is lit,
 * followed by the BoardLook on boardOrgin, and gets its azimuth and elevation stored in public
 * fields. Satellite i is handled as Earth's child at index i + 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using One_Sgp4;
using TiltFive;
using Input = TiltFive.Input;
using Debug = UnityEngine.Debug;

public class SatelliteManager : MonoBehaviour
{
    public GameObject satellitePrefab;
    public GameObject earthPrefab;
    public Vector3 earthOffset;
    private GameObject earth;
    private const float earthRadius = 6371f; // Earth's radius in kilometers
    /// <summary>
    /// With earthRadius this makes Earth one scene unit in radius.
    /// </summary>
    private const float scaleFactor = 1f / earthRadius; // Real life km vs this scene

    #region counters and timers 
    private int TLEcounter;
    public float timeMult;
    public float fastTimeConst;
    #endregion
    public GameObject boardOrgin;
    private BoardLook boardLook;
    private int satelliteIndex;
    public Canvas satsCanvas;
    public AudioSource clickAudio;
    private bool loadOnce = true;
    public int maxSatelliteUpdatesPerFrame = 400;

    private string satelliteName1 = " ";
    private string satelliteName2 = " ";
    private string satelliteName3 = " ";

    #region az el
    Coordinate observer = new Coordinate(38.0049, -121.8058, 0.0);
    public double minElevation;
    public double Azimuth;
    public double Elevation;
    #endregion


    private List<Tle> tleList = new();
    private List<Sgp4> sgp4PropagatorList = new List<Sgp4>();
    private string filePath;

    private Logger logger;

    void Start()
    {
        Application.targetFrameRate = 60;
        // targetFrameRate only applies with vSync off, and the per-frame rates in Update are
        // counted against this frame rate.
        QualitySettings.vSyncCount = 0;
        logger = GetComponent<Logger>(); // Get the Logger component
        if (logger == null)
        {
            Debug.LogError("Logger component not found");
            // Without a Logger the rest of Start is skipped, so no Earth is created and no
            // positions are ever updated.
            return;
        }
        logger.Log("SampleUsage script started");

        boardLook = boardOrgin.GetComponent<BoardLook>();

        earth = Instantiate(earthPrefab, Vector3.zero, Quaternion.identity);// Instantiate an Earth sphere prefab at the origin
        // scaleFactor times earthRadius is 1, so the prefab keeps its own size.
        earth.transform.localScale = Vector3.one * scaleFactor * earthRadius;// Set its scale based on the scale factor and Earth's radius
        // This overrides the zero passed to Instantiate. Satellites use local positions, so they
        // move with Earth.
        earth.transform.position = Vector3.one;
        filePath = "TLE/amateur.txt";
        PopulateTLEList();
        satsCanvas.gameObject.SetActive(true);
        StartCoroutine(UpdateSatellitePositions());
    }
    /// <summary>
    /// Replaces tleList outright. Satellites already spawned from the old list are destroyed, and
    /// InstantiateSats spawns the new list from its start.
    /// </summary>
    private void PopulateTLEList()
    {
        if (File.Exists(filePath))
        {
            // Satellites occupy child indexes 1 to TLEcounter and index 0 is left alone. Destroy
            // takes effect at the end of the frame, so indexes do not shift while this loop runs.
            for (int i = 1; i <= TLEcounter; i++)
            {
                Destroy(earth.transform.GetChild(i).gameObject);
            }
            TLEcounter = 0;
            tleList = ParserTLE.ParseFile(filePath);
        }
        else
        {
            Debug.LogError("TLE data file not found: " + filePath);
        }
    }
    //go through the tleList and instiate the sateliites one at a time until all are spawned
    private void InstantiateSats()
    {
        //get the element from the list
        Tle satelliteTLE = tleList[TLEcounter];
        //Instantiate the object
        GameObject satelliteObject = Instantiate(satellitePrefab, Vector3.zero, Quaternion.identity);
        //Set its the satellite  object's parent
        satelliteObject.transform.SetParent(earth.transform);
        //Set the name to match the name from the TLE
        satelliteObject.name = satelliteTLE.getName();
        //Move onto the next TLE element
        TLEcounter++;
    }

    //this will load all at once, causung a freeze
    private void LoadSats()
    {
        if (File.Exists(filePath))
        {
            tleList = ParserTLE.ParseFile(filePath);
        }
        else
        {
            Debug.LogError("TLE data file not found: " + filePath);
            return;
        }

        // Create a Satellite object for each satellite and set its position based on its altitude and speed
        foreach (Tle satelliteTLE in tleList)
        {
            GameObject satelliteObject = Instantiate(satellitePrefab, Vector3.zero, Quaternion.identity);
            satelliteObject.transform.SetParent(earth.transform);
            satelliteObject.name = satelliteTLE.getName();// Set the name of the prefab to the name of the satellite
        }
    }

    private void Update()
    {
        // Spreads the spawning cost over frames. For example, 95 TLEs are all spawned by the
        // fourth frame (30, 30, 30, 5).
        for (int i = 0; i < 30; i++)
        {
            if (TLEcounter < tleList.Count)
            {
                InstantiateSats();
            }
        }

        #region controls
        //T5 button loads all the satellites at once, possibly a freeze
        Input.TryGetButtonDown(Input.WandButton.T5, out bool t5ButtonDown, ControllerIndex.Right, PlayerIndex.One);
        // loadOnce allows the switch to active.txt to happen only once.
        if (t5ButtonDown && loadOnce == true)
        {
            loadOnce = false;
            filePath = "TLE/active.txt";
            PopulateTLEList();
        }
        Input.TryGetButtonDown(Input.WandButton.A, out bool aButtonDown, ControllerIndex.Right, PlayerIndex.One);
        Input.TryGetButtonDown(Input.WandButton.Y, out bool yButtonDown, ControllerIndex.Right, PlayerIndex.One);
        if (aButtonDown)
        {
            // A toggles fast time. While it is on, timeMult grows by 0.1 minute per frame, so at
            // 60 fps simulated time gains 6 minutes per real second.
            if (fastTimeConst == 0)
            {   
                fastTimeConst = .1f;
            }
            else
            {
                fastTimeConst = 0;
            }    
        
            clickAudio.Play();
        }
        if (yButtonDown)
        {
            // Y returns to real time but leaves fast mode as it is.
            timeMult = 0;
            clickAudio.Play();
        }
        timeMult += fastTimeConst;


        Input.TryGetButtonDown(Input.WandButton.One, out bool rightButtonDown, ControllerIndex.Right, PlayerIndex.One);
        Input.TryGetButtonDown(Input.WandButton.Two, out bool leftButtonDown, ControllerIndex.Right, PlayerIndex.One);
        // One steps the selection back and Two steps it forward, within 0 to tleList.Count - 1.
        if (rightButtonDown && satelliteIndex > 0)
        {
            satelliteIndex--;
            clickAudio.Play();
        }
        if (leftButtonDown && satelliteIndex < tleList.Count - 1)
        {
            satelliteIndex++;
            clickAudio.Play();
        }
        #endregion
    }

    private Vector3 ComputeSatellitePosition(int i, Tle tle, EpochTime currentTime, Sgp4Data reusableData)
    {
        Sgp4 propagator;
        // Propagators are cached by tleList index and rebuilt only when the TLE at that index
        // changes, for example after a reload.
        if (i < sgp4PropagatorList.Count)
        {
            propagator = sgp4PropagatorList[i];
            if (propagator.TleData != tle)
            {
                propagator = new Sgp4(tle, Sgp4.wgsConstant.WGS_84);
                sgp4PropagatorList[i] = propagator;
            }
        }
        else
        {
            propagator = new Sgp4(tle, Sgp4.wgsConstant.WGS_84);
            sgp4PropagatorList.Add(propagator);
        }

        // Start and end times are equal, so only the first result is used. Clearing the list
        // leaves it empty for this propagator's next call.
        propagator.runSgp4Cal(currentTime, currentTime, 1.0 / 30.0, reusableData);

        Sgp4Data satelliteData = propagator.getResults().FirstOrDefault();
        propagator.getResults().Clear();

        // Dividing km by 6371 puts Earth's surface at one unit; a satellite 7000 km from the
        // center lands about 1.10 units away.
        return new Vector3((float)satelliteData.getX(), (float)satelliteData.getY(), (float)satelliteData.getZ()) * scaleFactor;
    }

    private IEnumerator UpdateSatellitePositions()
    {
        Sgp4Data reusableData = new Sgp4Data(-1);

        while (true)
        {
            EpochTime currentTime = new EpochTime(DateTime.UtcNow.AddMinutes(timeMult));

            #region UI update string
            satelliteName1 = " ";
            satelliteName2 = " ";
            satelliteName3 = " ";
            #endregion

            int remainingSatellitesPerFrame = maxSatelliteUpdatesPerFrame;

            for (int i = 0; i < tleList.Count; i++)
            {
                Tle tle = tleList[i];
                Vector3 satellitePosition;

                try
                {
                    satellitePosition = ComputeSatellitePosition(i, tle, currentTime, reusableData);
                }
                catch (ArgumentException)
                {
                    // A failed satellite keeps its previous position. Skipping here also leaves it
                    // out of the per-frame count.
                    continue;
                }

                // Satellites that Update has not spawned yet have no child and are skipped.
                if (i + 1 < earth.transform.childCount)
                {
                    GameObject child = earth.transform.GetChild(i + 1).gameObject;
                    if (child != null)
                    {
                        child.transform.localPosition = satellitePosition;

                        // Only the neighbors at ±1 have their light turned off, so stepping one
                        // place at a time switches off the previously lit satellite.
                        if (satelliteIndex - 1 == i) //index -1
                        {
                            child.transform.Find("Spot Light").gameObject.SetActive(false);
                            satelliteName1 = child.name;
                        }
                        if (satelliteIndex == i) //index
                        {
                            boardLook.followTarget = child;
                            // This also refreshes Azimuth and Elevation, which RotatorController
                            // reads.
                            CalcAzEl(currentTime, tle);
                            child.transform.Find("Spot Light").gameObject.SetActive(true);
                            satelliteName2 = child.name;
                        }
                        if (satelliteIndex + 1 == i) //index + 1
                        {
                            child.transform.Find("Spot Light").gameObject.SetActive(false);
                            satelliteName3 = child.name;
                        }
                    }
                }

                // Yields a frame after every maxSatelliteUpdatesPerFrame positions. For example,
                // 1000 TLEs at 400 take three frames per pass (400, 400, 200).
                if (--remainingSatellitesPerFrame == 0)
                {
                    remainingSatellitesPerFrame = maxSatelliteUpdatesPerFrame;

                    // Before yielding, the selected satellite is moved again, so the followed
                    // object advances every frame rather than once per pass. The bounds checks
                    // cover a shorter list after a reload or a child not yet spawned.
                    if (satelliteIndex < tleList.Count && satelliteIndex + 1 < earth.transform.childCount)
                    {
                        try
                        {
                            satellitePosition = ComputeSatellitePosition(satelliteIndex, tleList[satelliteIndex], currentTime, reusableData);
                            earth.transform.GetChild(satelliteIndex + 1).localPosition = satellitePosition;
                        }
                        catch (ArgumentException)
                        {
                        }
                    }

                    yield return null;
                    // Satellites later in the same pass use this refreshed time, so one pass mixes
                    // several timestamps.
                    currentTime = new EpochTime(DateTime.UtcNow.AddMinutes(timeMult));
                }
            }

            // Needs at least two Text components under satsCanvas: the first shows the three names
            // and the second shows the time.
            Text[] texts = satsCanvas.GetComponentsInChildren<Text>();
            Text timeText = texts[1];
            texts[0].text = satelliteName1 + "\n" + satelliteName2 + "\n" + satelliteName3 + "\n";
            timeText.text = "Time: " + currentTime;

            yield return null;
        }
    }


    /// <summary>
    /// Uses WGS-72 through SatFunctions, separately from the cached WGS-84 propagators. Azimuth is
    /// taken from y and elevation from z as seen from the fixed observer.
    /// </summary>
    private void CalcAzEl(EpochTime now, Tle SatTLE)
    {
        
        Sgp4Data satInfo = SatFunctions.getSatPositionAtTime(SatTLE, now, Sgp4.wgsConstant.WGS_72);
        Point3d topoCoordTuple = SatFunctions.calcSphericalCoordinate(observer, now, satInfo);
        Azimuth = topoCoordTuple.y;
        Elevation = topoCoordTuple.z;

        if (Elevation >= minElevation)
        {
            Debug.Log(SatTLE.getName() + " Azimuth: " + Azimuth + " Elevation: " + Elevation);
        }
    }
}
