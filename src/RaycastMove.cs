using UnityEngine;

public class RaycastMove : MonoBehaviour
{
    public GameObject objectToMove;
    public float raycastDistance = 100f;
    public LayerMask layerMask;
    public Material lineMaterial; // material for the line renderer

    private LineRenderer lineRenderer; // line renderer for visualizing the raycast

    private void Start()
    {
        lineRenderer = GetComponent<LineRenderer>();
        lineRenderer.material = lineMaterial;
        // Both ends start at the origin, so no stray line shows before the first Update.
        lineRenderer.SetPosition(0, transform.position);
        lineRenderer.SetPosition(1, transform.position);
    }

    private void Update()
    {
        // cast a ray from the child's position and orientation
        Ray ray = new Ray(transform.position, transform.forward);

        // check if the ray hits anything
        RaycastHit hit;
        // Only layers in layerMask count. Layers left out are ignored, even when they lie between
        // the wand and its target.
        if (Physics.Raycast(ray, out hit, raycastDistance, layerMask))
        {
            // move the object to the hit point
            objectToMove.transform.position = hit.point;

            // update the line renderer to visualize the raycast
            lineRenderer.SetPosition(0, transform.position);
            lineRenderer.SetPosition(1, hit.point);
        }
        else
        {
            // the ray doesn't hit anything, so move the object to the raycast distance
            objectToMove.transform.position = transform.position + transform.forward * raycastDistance;

            // update the line renderer to visualize the raycast
            lineRenderer.SetPosition(0, transform.position);
            lineRenderer.SetPosition(1, transform.position + transform.forward * raycastDistance);
        }
    }
}
