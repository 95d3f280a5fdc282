// Each test starts the example, the scene that joins every script of src/, in its own process, as
// the README does, and reads what it prints.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Xunit builds this fixture once and hands the same instance to every test in SceneTests, so the
/// example runs with no arguments only once for all the tests that read End and Log.
/// </summary>
public class DefaultScene
{
    /// <summary>
    /// The log lands next to the test binaries. It is deleted before the run, so the log check in
    /// the first test sees only this run's entries.
    /// </summary>
    public readonly string Log = Path.Combine(AppContext.BaseDirectory, "log.txt");
    public readonly string End;

    public DefaultScene()
    {
        File.Delete(Log);
        // A null working directory makes Run use Root(), the checkout's own TLE folder. End is the
        // last block, the state the example prints when it finishes.
        End = SceneTests.Blocks(SceneTests.Run(null).output).Last();
    }
}

public class SceneTests : IClassFixture<DefaultScene>
{
    readonly DefaultScene scene;

    public SceneTests(DefaultScene scene) => this.scene = scene;

    /// <summary>
    /// Climbs from the build output through parent folders until one holds a TLE directory. The
    /// example reads its satellite lists from there.
    /// </summary>
    static string Root()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir.FullName, "TLE"))) dir = dir.Parent;
        return dir.FullName;
    }

    /// <summary>
    /// The working directory decides which TLE folder the example reads, which is how tests feed it
    /// edited lists from temporary folders. The result joins stdout and stderr, so error messages
    /// can be matched in output.
    /// </summary>
    public static (int code, string output) Run(string workingDirectory, params string[] args)
    {
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = workingDirectory ?? Root(), RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
        // A locale that writes 1,5 for 1.5: TLE files and the rotator's commands keep the point in any locale.
        start.Environment["LC_ALL"] = "de_DE.UTF-8";
        // Each argument becomes one input step for the example, and each step prints one block.
        args.ToList().ForEach(start.ArgumentList.Add);
        using var process = Process.Start(start);
        // Stderr is drained asynchronously while stdout is read to the end, so a full pipe on
        // either stream cannot stall the child.
        var errors = process.StandardError.ReadToEndAsync();
        string output = process.StandardOutput.ReadToEnd();
        // Gives the process two minutes. If it has not exited by then, the test fails instead of
        // hanging.
        Assert.True(process.WaitForExit(120000));
        return (process.ExitCode, output + errors.Result);
    }

    // What the example prints after each step, then at the end.
    public static string[] Blocks(string output) => output.Split("\n--- ").Skip(1).ToArray();

    /// <summary>
    /// Returns the first line with the prefix. First throws when no line matches, which fails the
    /// calling test.
    /// </summary>
    static string Line(string block, string prefix) => block.Split('\n').First(l => l.StartsWith(prefix));

    /// <summary>
    /// Parses every "(x, y, z)" triple with the invariant culture, so "(1.5, -2, 0.25)" gives [1.5,
    /// -2, 0.25]. The pattern admits no comma inside a number, so a value printed as 1,5 would not
    /// match at all.
    /// </summary>
    static double[][] Vectors(string line) => Regex.Matches(line, @"\(([-\d.]+), ([-\d.]+), ([-\d.]+)\)")
        .Select(m => m.Groups.Values.Skip(1).Select(g => double.Parse(g.Value, CultureInfo.InvariantCulture)).ToArray()).ToArray();

    /// <summary>
    /// Euclidean distance. Against new double[3] it gives a vector's length, for example 5 for (3,
    /// 4, 0).
    /// </summary>
    static double Distance(double[] a, double[] b) => Math.Sqrt(a.Zip(b, (p, q) => (p - q) * (p - q)).Sum());

    /// <summary>
    /// The selected name is the field after the first " | " on the Names line.
    /// </summary>
    static string Selected(string block) => Line(block, "Names").Split(" | ")[1];

    /// <summary>
    /// The quoted parts of the format are literals, so only the date and time vary.
    /// </summary>
    static DateTime Shown(string block) => DateTime.ParseExact(Line(block, "Time: "), "'Time: 'yyyy-MM-dd HH:mm:ss' UTC'", CultureInfo.InvariantCulture);

    [Fact]
    public void SatelliteViewPlacesTheSatellitesAndFollowsTheSelectedOne()
    {
        Assert.Equal("Earth children: Earth Surface, ISS (ZARYA), AO-27, FO-29, SO-50, VO-52", Line(scene.End, "Earth children"));
        Assert.Equal("ISS (ZARYA)", Selected(scene.End));
        Assert.Contains("AO-27", Line(scene.End, "Names"));
        Assert.Matches(@"^Time: \d{4}-\d\d-\d\d \d\d:\d\d:\d\d UTC$", Line(scene.End, "Time: "));
        // The first triple is the satellite's position and the second is the Earth's.
        var satelliteAndEarth = Vectors(Line(scene.End, "Selected: ISS (ZARYA)"));
        // (6371 + about 420 km) / 6371 Earth units.
        Assert.InRange(Distance(satelliteAndEarth[0], satelliteAndEarth[1]), 1.06, 1.075);
        // The board must sit within 0.02 units of the selected satellite.
        Assert.InRange(Distance(Vectors(Line(scene.End, "Board"))[0], satelliteAndEarth[0]), 0, 0.02);
        Assert.Matches(@"\d{4}-\d\d-\d\d \d\d:\d\d:\d\d: SampleUsage script started", File.ReadAllText(scene.Log));
    }

    [Fact]
    public void WandButtonsMoveTheSelectionChangeTheTimeAndLoadMoreSatellites()
    {
        // A fresh folder with its own TLE directory, so this run sees only the files copied below.
        var dir = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(dir, "TLE"));
        File.Copy(Path.Combine(Root(), "TLE/amateur.txt"), Path.Combine(dir, "TLE/amateur.txt"));
        // The larger list in reverse order, so it does not start with the satellites already spawned.
        File.WriteAllLines(Path.Combine(dir, "TLE/active.txt"), File.ReadAllLines(Path.Combine(Root(), "TLE/active.txt")).Chunk(3).Reverse().SelectMany(g => g));
        // Ten steps give ten blocks plus the closing one, so blocks[10] is the end.
        var blocks = Blocks(Run(dir, "Two", "Two", "Two", "Two", "Two", "One", "A", "A", "Y", "T5").output);
        // The fifth Two is at the last satellite and changes nothing.
        Assert.Equal(new[] { "AO-27", "FO-29", "SO-50", "VO-52", "VO-52", "SO-50" }, blocks.Take(6).Select(Selected));
        // Step six ("One") moves the shown time by more than 30 seconds. After "A", "A", "Y" the
        // time is back within 30 seconds of what step five showed.
        Assert.True(Shown(blocks[6]) - Shown(blocks[5]) > TimeSpan.FromSeconds(30));
        Assert.InRange((Shown(blocks[8]) - Shown(blocks[5])).TotalSeconds, 0, 30);
        // The final "T5" step loaded more satellites from the reversed active list, and they show
        // up after the original ones.
        Assert.Equal("Earth children: Earth Surface, GOES 16, TERRA, VO-52, SO-50, FO-29, AO-27, ISS (ZARYA)", Line(blocks.Last(), "Earth children"));
        Assert.Equal(8, Regex.Matches(Line(blocks.Last(), "Audio Click"), "click@").Count);
    }

    [Fact]
    public void RotatorReceivesAzimuthAndElevationAndTheRunEndsCleanly()
    {
        // A unique path per run, so runs cannot collide on the pseudo-terminal link.
        string port = Path.Combine(Path.GetTempPath(), "rotator-" + Guid.NewGuid().ToString("N"));
        // socat creates a pseudo-terminal, links it at port, and copies everything written to it
        // onto its own stdout. wait-slave holds off until the example opens the port.
        var socat = Process.Start(new ProcessStartInfo("socat", $"-u pty,raw,echo=0,link={port},wait-slave -") { RedirectStandardOutput = true });
        var received = socat.StandardOutput.ReadToEndAsync();
        while (!File.Exists(port)) System.Threading.Thread.Sleep(50);

        // A zero exit code below means the run with the rotator attached ended without error.
        var (code, output) = Run(null, "--port", port);
        Assert.Equal(0, code);
        // socat ends once the example has closed the port. Received then holds every command that
        // was sent.
        Assert.True(socat.WaitForExit(10000));
        // Takes the last command, shaped like "123.4;-005.0" followed by a carriage return, with
        // three digits before the point.
        var last = Regex.Matches(received.Result, @"(\d{3}\.\d);(-?\d{3}\.\d)\r").Last().Groups;
        var printed = Regex.Match(Blocks(output).Last(), @"Azimuth (\S+) Elevation (\S+)").Groups;
        // The sent and printed azimuth and elevation must each agree within 2 degrees.
        for (int i = 1; i <= 2; i++)
            Assert.InRange(double.Parse(last[i].Value, CultureInfo.InvariantCulture) - double.Parse(printed[i].Value, CultureInfo.InvariantCulture), -2, 2);
    }

    [Fact]
    public void IssPositionIsLoggedOnlyAboveTheMinimumElevation()
    {
        // At -90 degrees every position qualifies, so the line must appear. At 90 none does.
        Assert.Matches(@"(?m)^ISS Azimuth: \S+ Elevation: \S+$", Run(null, "--min-elevation", "-90").output);
        Assert.DoesNotContain("ISS Azimuth", Run(null, "--min-elevation", "90").output);
    }

    [Fact]
    public void SpawnerPlacesOneSpherePerGoodGroupAndSkipsAMalformedOne()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(dir, "TLE"));
        var lines = File.ReadAllLines(Path.Combine(Root(), "TLE/amateur.txt"));
        File.WriteAllLines(Path.Combine(dir, "TLE/amateur.txt"), lines.Append("BROKEN").Append("3" + lines[1].Substring(1)).Append(lines[2]));

        var (_, output) = Run(dir);
        Assert.Contains("Error: Invalid TLE format: first character of lines 1 and/or 2 in group 6 is invalid", output);
        var end = Blocks(output).Last();
        // Takes the text between "Sphere " and the colon on each sphere line. The broken group
        // adds no sphere.
        Assert.Equal(new[] { "ISS (ZARYA)", "AO-27", "FO-29", "SO-50", "VO-52" }, end.Split('\n').Where(l => l.StartsWith("Sphere ")).Select(l => l[7..l.IndexOf(':')]));

        // The ISS at its epoch's mean anomaly, in the spawner's axes (y, z, x of the orbit's frame).
        double Rad(double degrees) => degrees * Math.PI / 180;
        // u adds a fixed angle, the mean anomaly m, and the first-order correction 2·0.0004838·sin
        // m.
        double i = Rad(51.6307), node = Rad(206.4210), m = Rad(212.8820), u = Rad(147.2470) + m + 2 * 0.0004838 * Math.Sin(m);
        // This is the standard rotation of an in-plane angle u by node and inclination i, with the
        // components reordered to the spawner's y, z, x.
        var expected = new[] { Math.Sin(node) * Math.Cos(u) + Math.Cos(node) * Math.Sin(u) * Math.Cos(i), Math.Sin(u) * Math.Sin(i), Math.Cos(node) * Math.Cos(u) - Math.Sin(node) * Math.Sin(u) * Math.Cos(i) };
        var placed = Vectors(Line(end, "Sphere ISS (ZARYA)"))[0];
        // Scaling placed to unit length compares only its direction with expected, not its
        // distance.
        Assert.InRange(Distance(placed.Select(c => c / Distance(placed, new double[3])).ToArray(), expected), 0, 0.005);
    }

    [Fact]
    public void AntennaMeshUsesEveryVertexAndNoIndexBeyondThem()
    {
        // Every vertex index from 0 to 5000 is used, none lies outside that range, and no triangle
        // repeats a vertex.
        Assert.Equal("Antenna mesh: 5001 vertices, 9900 triangles, indices 0 to 5000, 5001 vertices in a triangle, 0 with a repeated vertex", Line(scene.End, "Antenna mesh"));
    }

    [Fact]
    public void AimingShowsTheLabelAndTouchingCatchesTheSatellite()
    {
        // Steps aim, Two, aim and touch fill blocks 0 to 3, and block 4 is the end.
        var blocks = Blocks(Run(null, "aim", "Two", "aim", "touch").output);
        var pointer = Vectors(Line(blocks[0], "Pointer"));
        // Aiming puts the pointer 0.045 to 0.055 units from the ISS.
        Assert.InRange(Distance(pointer[0], Vectors(Line(blocks[0], "Selected: ISS (ZARYA)"))[0]), 0.045, 0.055);
        Assert.Equal(new[] { 0, 1, -2.0 }, pointer[1]);
        // The third triple must equal the first exactly.
        Assert.Equal(pointer[0], pointer[2]);
        Assert.Equal("Labels visible: ISS (ZARYA)", Line(blocks[0], "Labels"));
        Assert.Equal("Labels visible: AO-27", Line(blocks[2], "Labels"));

        Assert.Equal("Satellites hidden: AO-27", Line(blocks[3], "Satellites hidden"));
        // Touching plays the hit sound on the cloned object and hides the selected satellite.
        Assert.Matches(@"^Audio SatToWand\(Clone\): hit@\d\.\d\d $", Line(blocks[3], "Audio SatToWand"));
        // By the end block the cloned sound object is gone.
        Assert.DoesNotContain("SatToWand", blocks[4]);
    }

    [Fact]
    public void SceneLightTurnsTowardTheBoardAndTheEasedObjectNearsItsTarget()
    {
        // light[0] is the light's position and light[1] its forward vector. With a unit forward,
        // the quotient below is the cosine of the angle to the board, so at least 0.98 means
        // within about 11.5 degrees.
        var light = Vectors(Line(scene.End, "Light"));
        var toBoard = Vectors(Line(scene.End, "Board"))[0].Zip(light[0], (b, l) => b - l).ToArray();
        Assert.InRange(light[1].Zip(toBoard, (f, d) => f * d).Sum() / Distance(toBoard, new double[3]), 0.98, 1);
        // The eased object's position, eased[0], must lie within 0.5 units of its target,
        // eased[1].
        var eased = Vectors(Line(scene.End, "Eased"));
        Assert.InRange(Distance(eased[0], eased[1]), 0, 0.5);
    }
}
