using UnityEngine;

public class ForwardToCamare : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Copies the main camera's rotation every frame and needs a camera tagged MainCamera.
        transform.eulerAngles = Camera.main.transform.eulerAngles;
    }
}
