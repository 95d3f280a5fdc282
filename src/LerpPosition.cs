using UnityEngine;

public class LerpPosition : MonoBehaviour
{
    public Vector3 targetPosition;
    public float lerpSpeed = 0.5f;

    // Update is called once per frame
    void Update()
    {
        // A fixed fraction of the remaining distance per frame, so the object slows as it nears
        // the target and only approaches it in the limit.
        transform.position = Vector3.Lerp(transform.position, targetPosition, lerpSpeed * Time.deltaTime);
    }
}
