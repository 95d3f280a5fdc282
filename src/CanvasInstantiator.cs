/*
 * Hides the canvas at start, after setting a Text found under it to this object's name, and then
 * shows it only while a collider tagged ExternalRaycast is inside this object's trigger.
 */
using UnityEngine;
using UnityEngine.UI;

public class CanvasInstantiator : MonoBehaviour
{
    public Canvas canvas;
    private bool isTriggered = false;

    private void Start()
    {
        if(canvas != null)
        {
            canvas.gameObject.SetActive(false);

            Text textComponent = canvas.GetComponentInChildren<Text>();

            if (textComponent != null)
            {
                textComponent.text = gameObject.name;
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Other tags are ignored on both enter and exit, so unrelated colliders neither show nor
        // hide the label.
        if(other.CompareTag("ExternalRaycast"))
        {
            isTriggered = true;
            canvas.gameObject.SetActive(true);
        }
    }
    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("ExternalRaycast"))
        {
            isTriggered = false;
            canvas.gameObject.SetActive(false);
        }
    }
}
