/*
 * On trigger contact with a Player-tagged collider, hides this object and its canvas, turns off
 * its sphere collider, and spawns SatToWand at its position.
 */
using UnityEngine;

public class HitSoundAndDisabe : MonoBehaviour
{
    private MeshRenderer meshRenderer;
    private SphereCollider sphereCollider;
    private bool isHit;
    public GameObject SatToWand;
    public Canvas canvas;

    private void Start()
    {
        meshRenderer = GetComponent<MeshRenderer>();
        sphereCollider = GetComponent<SphereCollider>();
    }

    private void OnTriggerEnter(Collider other)
    {
        // isHit limits the spawn to one, even if further enter events arrive.
        if (!isHit && other.CompareTag("Player"))
        {
            isHit = true;
            meshRenderer.enabled = false;
            sphereCollider.enabled = false;
            canvas.enabled = false;
            Instantiate(SatToWand, transform.position, Quaternion.identity);
        }
    }
}
