/*
 * Each frame pins this object at its parent's position plus offset and turns it to face t5camera.
 */
using UnityEngine;

public class CanvasLookerAtter : MonoBehaviour
{
    public Camera t5camera;
    public Vector3 offset = Vector3.zero;

    private void Update()
    {
        transform.position = transform.parent.position + offset;
        transform.LookAt(t5camera.transform);
    }
}
