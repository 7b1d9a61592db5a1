/*
 * Spawns a pair of cars under this object, one at each fixed road end, with opposite facings. It
 * then waits a new random 3 to 10 seconds before the next pair; the first pair comes after 5
 * seconds.
 */
using UnityEngine;

public class CarsManager : MonoBehaviour {
    public GameObject CarPrefab;

    private float timeLast = 0;
    private float timeGate = 5;

    [Range(10, 100)]
    public float intensity = 10.0f;

    void Start() {
        timeLast = Time.realtimeSinceStartup;
    }

    void Update() {
        // realtimeSinceStartup ignores Time.timeScale, so spawning goes on even when timeScale is
        // 0.
        if (Time.realtimeSinceStartup - timeLast > timeGate) {
            timeLast = Time.realtimeSinceStartup;
            timeGate = Random.Range(3f, 10f);

            GameObject car_R = Instantiate(CarPrefab, this.transform);
            car_R.transform.position = new Vector3(227.0f, 0.545f, 74.13f);
            car_R.transform.rotation = Quaternion.Euler(new Vector3(-89.98f, -90.0f, 0.0f));

            GameObject car_L = Instantiate(CarPrefab, this.transform);
            car_L.transform.position = new Vector3(-223.88f, 0.545f, 79.2f);
            car_L.transform.rotation = Quaternion.Euler(new Vector3(-89.98f, 90.0f, 0.0f));
        }
    }
}
