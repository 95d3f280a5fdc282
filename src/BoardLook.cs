/*
 * Each frame, after every Update has run, turns this object gradually toward lookTarget and moves
 * it at a fixed speed toward followTarget. SatelliteManager sets followTarget to the selected
 * satellite, and movement stops once within stoppingDistance.
 */
using UnityEngine;

[DefaultExecutionOrder(-501)]
public class BoardLook : MonoBehaviour
{
    [SerializeField]
    private Transform lookTarget = null;

    [SerializeField]
    public GameObject followTarget;

    [SerializeField]
    private float speed = 5f;

    [SerializeField]
    private float stoppingDistance = .01f;

    [SerializeField]
    private float rotationDamp = .1f;

    private void LateUpdate()
    {
        if (lookTarget != null)
        {
            var relPos = lookTarget.position - transform.position;
            var rot = Quaternion.LookRotation(relPos);

            transform.rotation = Quaternion.Slerp(transform.rotation, rot, Time.deltaTime * rotationDamp);
        }

        if (followTarget != null)
        {
            var distance = (followTarget.transform.position - transform.position).magnitude;

            if (distance > stoppingDistance)
            {
                var movementStep = speed * Time.deltaTime;
                // MoveTowards never overshoots. With speed 5 at 60 fps each step is about 0.083
                // units, and the last step lands exactly on the target.
                transform.position = Vector3.MoveTowards(transform.position, followTarget.transform.position, movementStep);
            }
        }
    }
}
