/*
 * When spawned, plays hitSound at a random pitch, moves the object in a straight line from its
 * spawn point to Player1Wand over lerpDuration seconds, and then destroys it.
 */
using System.Collections;
using UnityEngine;

public class MoveToWand : MonoBehaviour
{
    public Transform startPosition;
    public GameObject endPosition;
    public AudioClip hitSound;
    public float lerpDuration = 1f;
    public float minPitch = 0.5f;
    public float maxPitch = 1.5f;

    private AudioSource audioSource;

    private void Start()
    {
        endPosition = GameObject.Find("Player1Wand");
        audioSource = GetComponent<AudioSource>();
        StartCoroutine(LerpObject());
    }

    private IEnumerator LerpObject()
    {
        endPosition = GameObject.Find("Player1Wand");
        float timeElapsed = 0f;
        Vector3 startPos = transform.position;
        // The wand position is read once here, so the object does not follow the wand if it moves
        // during the flight.
        Vector3 endPos = endPosition.transform.position;

        // play the hit sound with a random pitch
        audioSource.pitch = Random.Range(minPitch, maxPitch);
        audioSource.PlayOneShot(hitSound);

        // The last frame runs with t just below 1. For example, with lerpDuration 1 at 60 fps the
        // final t is about 0.98, so the object is destroyed close to endPos rather than exactly on
        // it.
        while (timeElapsed < lerpDuration)
        {
            float t = timeElapsed / lerpDuration;
            transform.position = Vector3.Lerp(startPos, endPos, t);
            timeElapsed += Time.deltaTime;
            yield return null;
        }

        Destroy(gameObject);
    }
}
