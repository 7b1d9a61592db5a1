/*
 * Moves the object along its local down axis at speed units per second and destroys it once it is
 * more than 500 units from its start point. For example, at speed 10 that takes 50 seconds. Start
 * takes intensity from the first child Light.
 */
using UnityEngine;

public class CarAutoGo : MonoBehaviour {

    [Range(0, 60)]
    public float speed = 10.0f;//定义角速度变量

    [Range(10, 100)]
    public float intensity = 10.0f;
    private float intensityOld = 10.0f;

    private Vector3 posOrigin;

    private Light light1;
    private Light light2;

    void Start() {
        posOrigin = this.transform.position;

        light1 = GetComponentsInChildren<Light>()[0];
        light2 = GetComponentsInChildren<Light>()[1];

        intensity = light1.intensity;
        intensityOld = intensity;
    }

    void Update() {
        this.transform.Translate(Vector3.down * speed * Time.deltaTime);

        if (Vector3.Distance(posOrigin, this.transform.position) > 500) {
            Destroy(this.gameObject);
        }
    }
}
