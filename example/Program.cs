// The start: plays the host's part for the scripts in src/. It builds in code the objects that the
// engine's scene would hold, sets their fields as the inspector would, runs the stand-in engine's
// frames, takes the steps given on the command line and prints what the scene shows.
// Usage: [--port PATH] [--min-elevation DEG] [T5|A|Y|One|Two|aim|touch]...
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using One_Sgp4;
using UnityEngine;
using UnityEngine.UI;
using Input = TiltFive.Input;

/// <summary>
/// Builds one scene, then steps it. BuildScene fills the static fields below, and after that only
/// the steps in Main and Show read them, so Show cannot run before BuildScene.
/// </summary>
static class Program
{
    /// <summary>
    /// This is the satellite prefab's layer. The wand's ray mask is 1 &lt;&lt; 8 = 256, which keeps
    /// only this layer, so the ray passes through the pointer and the hand, which stay on layer 0.
    /// </summary>
    const int SatelliteLayer = 8;

    static Canvas satsCanvas;
    static SatelliteManager manager;
    static BoardLook board;
    static GameObject sceneLight, wand, pointer, hand, antenna;
    static LerpPosition eased;

    static void Main(string[] args)
    {
        string port = null;
        double minElevation = 0;
        var steps = new List<string>();
        // Each --port or --min-elevation takes the next argument as its value. Any other word
        // becomes a step, and a step that is not aim, touch or a WandButton name such as T5 makes
        // Enum.Parse throw when it is reached.
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--port") port = args[++i];
            else if (args[i] == "--min-elevation") minElevation = double.Parse(args[++i], CultureInfo.InvariantCulture);
            else steps.Add(args[i]);
        }

        BuildScene(port, minElevation);
        // One second of frames runs first, so every behaviour has had Start and some Updates
        // before the first step.
        Engine.Run(1);
        foreach (var step in steps)
        {
            // Turns the wand's forward axis toward the current selection. This reads
            // board.followTarget, which Show treats as possibly null, so it relies on an earlier
            // step having selected something.
            if (step == "aim") wand.transform.rotation = Quaternion.LookRotation(board.followTarget.transform.position - wand.transform.position);
            else if (step == "touch") hand.transform.position = board.followTarget.transform.position;
            else Input.Press(Enum.Parse<Input.WandButton>(step));
            // The half second before Show holds many frames, so the one-frame press and what it
            // sets going have run before the report.
            Engine.Run(0.5);
            Show(step);
            Engine.Run(0.5);
        }
        Engine.Run(3);
        Show("end");
        Engine.Quit();
    }

    static void BuildScene(string port, double minElevation)
    {
        var camera = Place("T5 Camera", new Vector3(0, 3, -3), null).AddComponent<Camera>();
        // Prefabs sit under an inactive holder, so they do not run themselves.
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);

        // Every frame skips prefabs under the inactive holder. Instantiate copies only the
        // prefab's own hierarchy and its own active flag, so a copy is active and runs. Show later
        // looks for an active Earth(Clone).
        var earth = Place("Earth", Vector3.zero, prefabs);
        Place("Earth Surface", Vector3.zero, earth);

        var satToWand = Place("SatToWand", Vector3.zero, prefabs);
        satToWand.AddComponent<MoveToWand>().hitSound = new AudioClip { name = "hit" };
        satToWand.AddComponent<AudioSource>();

        var satellite = Place("Satellite", Vector3.zero, prefabs);
        satellite.layer = SatelliteLayer;
        satellite.AddComponent<SphereCollider>().radius = 0.05f;
        satellite.AddComponent<MeshRenderer>();
        Place("Spot Light", Vector3.zero, satellite);
        // The label canvas lies inside the satellite prefab, so in each copy the fields set to it
        // below point at that copy's own label. SatToWand and the camera lie outside that
        // hierarchy, so every copy keeps pointing at those same objects.
        var label = Place("Label", Vector3.zero, satellite).AddComponent<Canvas>();
        var looker = label.gameObject.AddComponent<CanvasLookerAtter>();
        looker.t5camera = camera;
        looker.offset = new Vector3(0, 0.08f, 0);
        Place("Label Text", Vector3.zero, label.gameObject).AddComponent<Text>();
        satellite.AddComponent<CanvasInstantiator>().canvas = label;
        var hit = satellite.AddComponent<HitSoundAndDisabe>();
        hit.SatToWand = satToWand;
        hit.canvas = label;

        board = Place("Board", Vector3.zero, null).AddComponent<BoardLook>();
        Set(board, "lookTarget", camera.transform);
        sceneLight = Place("Scene Light", new Vector3(0, 5, 0), null);
        Set(sceneLight.AddComponent<SpotLook>(), "lookTarget", board.transform);
        satsCanvas = Place("Sats Canvas", Vector3.zero, null).AddComponent<Canvas>();
        Place("Names", Vector3.zero, satsCanvas.gameObject).AddComponent<Text>();
        Place("Time", Vector3.zero, satsCanvas.gameObject).AddComponent<Text>();
        var clickAudio = Place("Click", Vector3.zero, null).AddComponent<AudioSource>();
        clickAudio.clip = new AudioClip { name = "click" };

        var view = Place("Satellite View", Vector3.zero, null);
        view.AddComponent<Logger>();
        manager = view.AddComponent<SatelliteManager>();
        manager.satellitePrefab = satellite;
        manager.earthPrefab = earth;
        manager.boardOrgin = board.gameObject;
        manager.satsCanvas = satsCanvas;
        manager.clickAudio = clickAudio;
        manager.minElevation = minElevation;

        wand = Place("Player1Wand", new Vector3(0, 1, -2), null);
        wand.AddComponent<LineRenderer>();
        pointer = Place("Pointer", Vector3.zero, null);
        pointer.tag = "ExternalRaycast";
        pointer.AddComponent<SphereCollider>().radius = 0.01f;
        var raycast = wand.AddComponent<RaycastMove>();
        raycast.objectToMove = pointer;
        raycast.layerMask = 1 << SatelliteLayer;
        raycast.lineMaterial = new Material();
        // The hand starts three units below the origin, and only a touch step moves it onto the
        // selection.
        hand = Place("Hand", new Vector3(0, -3, 0), null);
        hand.tag = "Player";
        hand.AddComponent<SphereCollider>().radius = 0.05f;

        var iss = Place("ISS", Vector3.zero, null).AddComponent<ISSPosition>();
        // The path is relative to the working directory. The file must hold at least one name line
        // followed by its two element lines, or indexing [0] throws.
        iss.SatTLE = ParserTLE.ParseFile("TLE/amateur.txt")[0];
        iss.antiochCA = new Coordinate(38.0049, -121.8058, 0.0);
        iss.minElevation = minElevation;

        // The tag lets Show list spawned copies. The prefab itself sits in the inactive holder,
        // which FindObjectsOfType leaves out.
        var sphere = Place("Sphere", Vector3.zero, prefabs);
        sphere.tag = "Spawned";
        sphere.AddComponent<MeshRenderer>();
        var spawner = Place("Spawner", Vector3.zero, null).AddComponent<SatelliteSpawner>();
        spawner.spherePrefab = sphere;
        spawner.tleFilePath = "TLE/amateur.txt";

        antenna = Place("Antenna", Vector3.zero, null);
        antenna.AddComponent<MeshFilter>();
        antenna.AddComponent<MeshRenderer>();
        Set(antenna.AddComponent<DipoleAntenna>(), "radiationPatternMaterial", new Material());

        eased = Place("Eased", new Vector3(0, 0, 2), null).AddComponent<LerpPosition>();
        eased.targetPosition = new Vector3(0, 1, 2);

        if (port != null)
        {
            var rotator = Place("Rotator", Vector3.zero, null).AddComponent<RotatorController>();
            rotator.portName = port;
            rotator.satelliteManager = manager;
        }
    }

    /// <summary>
    /// SetParent keeps the world position, and the next line overwrites it, so the position given
    /// is relative to the parent. With no parent it is the world position, as for the camera at (0,
    /// 3, -3).
    /// </summary>
    static GameObject Place(string name, Vector3 position, GameObject parent)
    {
        var gameObject = new GameObject(name);
        gameObject.transform.SetParent(parent?.transform);
        gameObject.transform.localPosition = position;
        return gameObject;
    }

    // As the inspector sets a private [SerializeField] field.
    static void Set(object script, string field, object value) =>
        script.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(script, value);

    static string Names(IEnumerable<Component> parts) => string.Join(", ", parts.Select(p => p.name));

    /// <summary>
    /// Prints one report of the scene. It needs the Earth copy, the two texts and the antenna's
    /// mesh to exist, or it throws.
    /// </summary>
    static void Show(string step)
    {
        Console.WriteLine(FormattableString.Invariant($"--- {step} at {Time.time:F1} s"));
        // The canvas has no Text of its own, and its children were added as Names, then Time. So
        // index 0 is the names list and index 1 is the time.
        var texts = satsCanvas.GetComponentsInChildren<Text>();
        Console.WriteLine("Names: " + texts[0].text?.Replace("\n", " | "));
        Console.WriteLine(texts[1].text);
        var earth = GameObject.Find("Earth(Clone)");
        Console.WriteLine("Earth children: " + Names(Enumerable.Range(0, earth.transform.childCount).Select(earth.transform.GetChild)));
        var selected = board.followTarget;
        Console.WriteLine($"Selected: {selected?.name} at {selected?.transform.position}; Earth at {earth.transform.position}");
        Console.WriteLine(FormattableString.Invariant($"Azimuth {manager.Azimuth} Elevation {manager.Elevation}"));
        Console.WriteLine($"Board: {board.transform.position}");
        Console.WriteLine($"Light: at {sceneLight.transform.position} facing {sceneLight.transform.forward}");
        var line = wand.GetComponent<LineRenderer>();
        Console.WriteLine($"Pointer: {pointer.transform.position}; line {line.GetPosition(0)} -> {line.GetPosition(1)}");
        var satellites = earth.GetComponentsInChildren<HitSoundAndDisabe>();
        // A label counts only when its canvas is enabled and its object is active up through every
        // parent.
        Console.WriteLine("Labels visible: " + string.Join(", ", satellites.Select(s => s.GetComponent<CanvasInstantiator>().canvas)
            .Where(c => c.enabled && c.gameObject.activeInHierarchy).Select(c => c.GetComponentInChildren<Text>().text)));
        Console.WriteLine("Satellites shown: " + Names(satellites.Where(s => s.GetComponent<MeshRenderer>().enabled)));
        Console.WriteLine("Satellites hidden: " + Names(satellites.Where(s => !s.GetComponent<MeshRenderer>().enabled)));
        foreach (var audio in UnityEngine.Object.FindObjectsOfType<AudioSource>())
            Console.WriteLine($"Audio {audio.name}: {audio.played}");
        foreach (var sphere in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.CompareTag("Spawned")))
            Console.WriteLine($"Sphere {sphere.name}: {sphere.position}");
        var mesh = antenna.GetComponent<MeshFilter>().mesh;
        // Counting distinct indices shows vertices that no triangle uses, and the last figure
        // counts triangles that repeat a vertex. Min and Max throw on an empty triangle list.
        Console.WriteLine($"Antenna mesh: {mesh.vertices.Length} vertices, {mesh.triangles.Length / 3} triangles, indices {mesh.triangles.Min()} to {mesh.triangles.Max()}, "
            + $"{mesh.triangles.Distinct().Count()} vertices in a triangle, {mesh.triangles.Chunk(3).Count(t => t.Distinct().Count() < 3)} with a repeated vertex");
        Console.WriteLine($"Eased: {eased.transform.position} toward {eased.targetPosition}");
    }
}
