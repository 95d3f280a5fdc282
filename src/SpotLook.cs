/*
 * Each frame turns this object part of the way toward lookTarget. With rotationDamp 1 at 60 fps,
 * each frame covers about 1/60 of the remaining angle.
 */
using UnityEngine;

public class SpotLook : MonoBehaviour
{
    [SerializeField]
    private Transform lookTarget = null;

    [SerializeField]
    private float rotationDamp = 1f;

    private void Update()
    {
        if (lookTarget != null)
        {
            var relPos = lookTarget.position - transform.position;
            var rot = Quaternion.LookRotation(relPos);

            transform.rotation = Quaternion.Slerp(transform.rotation, rot, Time.deltaTime * rotationDamp);
        }
    }
}
