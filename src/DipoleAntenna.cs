using UnityEngine;

public class DipoleAntenna : MonoBehaviour
{
    [SerializeField] private float frequencyMHz = 100.0f; // in MHz
    [SerializeField] private float antennaLengthM = 1.0f; // in meters
    [SerializeField] private float wireDiameterM = 0.01f; // in meters
    [SerializeField] private int numberOfSegments = 20; // number of segments along each conductor

    [SerializeField] private Material radiationPatternMaterial; // assign in Inspector

    private Mesh mesh;
    private Vector3[] vertices;
    private int[] triangles;

    [SerializeField] private float groundPlaneDistanceM = 5f; // distance from antenna to ground plane

    private void Start()
    {
        // Create a new mesh and assign it to the antenna object
        mesh = new Mesh();
        // Requires a MeshFilter and a MeshRenderer on the same object.
        GetComponent<MeshFilter>().mesh = mesh;
        GetComponent<MeshRenderer>().material = radiationPatternMaterial;

        // Generate the segments of the wire and calculate the radiation pattern
        var segments = GenerateSegments(antennaLengthM, wireDiameterM, numberOfSegments);
        CalculateRadiationPattern(segments);
    }


    private void Update()
    {
        // Generate the segments of the wire and calculate the radiation pattern
        var segments = GenerateSegments(antennaLengthM, wireDiameterM, numberOfSegments);
        CalculateRadiationPattern(segments);
    }

    /// <summary>
    /// Generates a list of wire segments for a dipole antenna with a given length and wire diameter.
    /// The antenna is oriented along the x-axis, with its center at the origin.
    /// </summary>
    /// <param name="antennaLength">The length of the antenna in meters.</param>
    /// <param name="wireDiameter">The diameter of the wire in meters.</param>
    /// <param name="numberOfSegments">The number of segments to divide the antenna into.</param>
    /// <returns>A list of WireSegment objects representing the segments of the antenna.</returns>
    private System.Collections.Generic.List<WireSegment> GenerateSegments(float antennaLength, float wireDiameter, int numberOfSegments)
    {
        var segments = new System.Collections.Generic.List<WireSegment>();

        // A zero segment count divides by zero here; any count above zero tiles the full length
        // from -L/2 to +L/2 with no gaps.
        float segmentLength = antennaLength / numberOfSegments;
        float segmentRadius = wireDiameter / 2f;

        // Divide the antenna into segments along the x-axis
        for (int i = 0; i < numberOfSegments; i++)
        {
            Vector3 startPosition = new Vector3(-antennaLength / 2f + i * segmentLength, 0f, 0f);
            Vector3 endPosition = new Vector3(-antennaLength / 2f + (i + 1) * segmentLength, 0f, 0f);
            segments.Add(new WireSegment(startPosition, endPosition, segmentRadius));
        }

        return segments;
    }

    /// <summary>
    /// Calculates the radiation pattern of a dipole antenna given a set of wire segments.
    /// </summary>
    /// <param name="segments">The set of wire segments that make up the antenna.</param>
    private void CalculateRadiationPattern(System.Collections.Generic.List<WireSegment> segments)
    {
        // Define the resolution of the radiation pattern
        int numPhiSteps = 100;
        int numThetaSteps = 50;
        // At 100 by 50 steps, that is 3.6 degrees per phi step and 3.6 degrees per theta step.
        float phiStepSize = 360f / numPhiSteps;
        // Theta never reaches 180 degrees; the last ring sits at 176.4 degrees and no vertex caps
        // the far pole.
        float thetaStepSize = 180f / numThetaSteps;

        // Define the wavelength and wave number
        float wavelength = 300f / frequencyMHz;
        float waveNumber = 2f * Mathf.PI / wavelength;

        // Define the scaling factor
        float scaleFactor = wavelength * numberOfSegments;

        // Calculate the radiation pattern using the Hertzian dipole model
        vertices = new Vector3[1 + numPhiSteps * numThetaSteps];
        vertices[0] = Vector3.zero;
        int vertexIndex = 1;
        for (int i = 0; i < numThetaSteps; i++)
        {
            float theta = thetaStepSize * i * Mathf.Deg2Rad;
            for (int j = 0; j < numPhiSteps; j++)
            {
                float phi = phiStepSize * j * Mathf.Deg2Rad;
                float electricFieldStrength = 0f;

                // Sum up the electric field strength from all the segments
                foreach (var segment in segments)
                {
                    // Calculate the modified Hertzian dipole expression
                    // Only each segment's start point enters the phase term; its end point affects
                    // only the segment length.
                    float term1 = Mathf.Sin(waveNumber * Vector3.Dot(segment.StartPosition, new Vector3(Mathf.Cos(phi) * Mathf.Sin(theta), Mathf.Sin(phi) * Mathf.Sin(theta), Mathf.Cos(theta))));
                    electricFieldStrength += segment.Length * term1 * Mathf.Sin(phi);

                    // Calculate the image current for the same segment mirrored at the ground plane
                    var imageSegment = new WireSegment(
                        new Vector3(segment.StartPosition.x, -segment.StartPosition.y - 2 * groundPlaneDistanceM, 0f),
                        new Vector3(segment.EndPosition.x, -segment.EndPosition.y - 2 * groundPlaneDistanceM, 0f),
                        segment.Radius);

                    float term2 = Mathf.Sin(waveNumber * Vector3.Dot(imageSegment.StartPosition, new Vector3(Mathf.Cos(phi) * Mathf.Sin(theta), Mathf.Sin(phi) * Mathf.Sin(theta), Mathf.Cos(theta))));
                    electricFieldStrength += imageSegment.Length * term2 * Mathf.Sin(phi);

                }

                // Scale up the electric field strength
                float amplitude = scaleFactor * Mathf.Abs(electricFieldStrength);
                vertices[vertexIndex] = amplitude * new Vector3(Mathf.Cos(phi) * Mathf.Sin(theta), Mathf.Sin(phi) * Mathf.Sin(theta), Mathf.Cos(theta));
                vertexIndex++;
            }
        }

        // Define the triangles between the vertices
        // The fan from vertex 0 to row 0 comes first, then the quads between rows i and i+1.
        triangles = new int[3 * numPhiSteps + 6 * numPhiSteps * (numThetaSteps - 1)];
        for (int i = 0; i < numThetaSteps - 1; i++)
        {
            for (int j = 0; j < numPhiSteps; j++)
            {
                int p0 = i * numPhiSteps + j + 1;
                // The modulo wraps the last column back to the first, closing each ring.
                int p1 = i * numPhiSteps + (j + 1) % numPhiSteps + 1;
                if (i == 0)
                {
                    triangles[3 * j] = 0;
                    triangles[3 * j + 1] = p0;
                    triangles[3 * j + 2] = p1;
                }
                // Rows i and i+1 share the quad block at offset i, after the fan.
                int t = 3 * numPhiSteps + 6 * (numPhiSteps * i + j);
                triangles[t] = p0;
                triangles[t + 1] = p0 + numPhiSteps;
                triangles[t + 2] = p1;
                triangles[t + 3] = p1;
                triangles[t + 4] = p0 + numPhiSteps;
                triangles[t + 5] = p1 + numPhiSteps;
            }
        }

        // Assign the vertices and triangles to the mesh
        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.RecalculateNormals();
    }

    private class WireSegment
    {
        public Vector3 StartPosition { get; set; }
        public Vector3 EndPosition { get; set; }
        public float Length { get; set; }
        public float Radius { get; set; }

        public WireSegment(Vector3 startPosition, Vector3 endPosition, float radius)
        {
            StartPosition = startPosition;
            EndPosition = endPosition;
            // Length is fixed at construction; changing StartPosition or EndPosition later does
            // not update it.
            Length = Vector3.Distance(startPosition, endPosition);
            Radius = radius;
        }
    }
}
