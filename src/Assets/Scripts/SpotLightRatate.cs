using UnityEngine;

public class SpotLightRatate : MonoBehaviour
{
    float speed = 5;
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Spins about minus Z at 5 degrees per second, independent of frame rate.
        transform.Rotate(Vector3.back, Time.deltaTime * speed);
    }
}
