using UnityEngine;

public class PropellerManager : MonoBehaviour {
    public bool clockwise = true;

    [Range(0, 10000)]
    public int rateSpeed = 1000;

    Transform parent;
    // Start is called before the first frame update
    void Start() {
        parent = transform.parent.parent;
    }

    // Update is called once per frame
    void Update() {
        // Spins at rateSpeed degrees per second, but only while the grandparent's world height is
        // at least 0.01.
        if (parent.position.y < 0.01) {
            return;
        }

        if (clockwise) {
            transform.Rotate(Vector3.forward, rateSpeed * Time.deltaTime);
        } else {
            transform.Rotate(Vector3.back, rateSpeed * Time.deltaTime);
        }
    }
}
