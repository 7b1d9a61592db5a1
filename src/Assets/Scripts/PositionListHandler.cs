/*
 * Builds a scroll list with one row per sphere reported by ElrilorPlayer. While the status toggle
 * is on, each row shows its sphere's position for the current frame, and clicking a row toggles
 * that sphere's selection. Rows are named by their index, and that name is the only link from a
 * row or its button back to the sphere index.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PositionListHandler : MonoBehaviour {

    public GameObject PosListItemPrefab;
    public GameObject PosScrollList;

    public RectTransform scrollRect;
    public GameObject Handle;

    public Toggle PositionStatusToggle;

    public Text TotalText;

    bool[] sphereIsOn = new bool[0];
    bool isScrollRect;

    char spaceCode = ' ';

    // Start is called before the first frame update
    void Start() {
        StartCoroutine(CreatePosListPrefab());
    }

    System.Collections.IEnumerator CreatePosListPrefab() {
        // The body runs once per frame while ElrilorPlayer.load is false, clearing and rebuilding
        // the rows each time. Once load is true, the coroutine ends and the last build stays.
        while (!ElrilorPlayer.load) {
            yield return null; //等待下一帧

            foreach (Transform trans in PosScrollList.transform) {
                Destroy(trans.gameObject);
            }

            //组装列表
            for (int i = 0; i < ElrilorPlayer.totals; i++) {
                GameObject gameObject = Instantiate(PosListItemPrefab);
                gameObject.name = i.ToString();
                gameObject.transform.SetParent(PosScrollList.transform, false);
            }

            //初始事件
            BtnArr = PosScrollList.transform.GetComponentsInChildren<Button>(true);
            for (int i = 0; i < BtnArr.Length; i++) {
                // Copied into a per-iteration local so each listener keeps its own button's
                // transform.
                Transform target = BtnArr[i].transform;
                BtnArr[i].onClick.AddListener(() => { HandlerNotification(target); });
            }
        }
    }
    protected Button[] BtnArr;
    // Update is called once per frame
    void Update() {
        if (PositionStatusToggle.isOn) {
            int i = 0;
            foreach (Transform trans in PosScrollList.transform) {
                // Coordinates are scaled by 100 and truncated toward zero, so 1.239 shows as 123
                // and -0.456 as -45.
                int x = (int)(ElrilorPlayer.dancestep.x[i, ElrilorPlayer.frame] * 100);
                int y = (int)(ElrilorPlayer.dancestep.y[i, ElrilorPlayer.frame] * 100);
                int z = (int)(ElrilorPlayer.dancestep.z[i, ElrilorPlayer.frame] * 100);
                string x_str = x.ToString();
                string y_str = y.ToString();
                string z_str = z.ToString();
                if (ElrilorPlayer.sphereList[i].GetComponent<Toggle>().isOn) {
                    // Fields have fixed widths: index 7 with x 123, y -45, z 0 renders as "  7
                    // 123   -45     0". Selected spheres are wrapped in a TextMeshPro red color
                    // tag.
                    GameObject.Find(trans.name + "/Text").GetComponent<TMP_Text>().text = "<color=red>" + i.ToString("0").PadLeft(3, spaceCode) + spaceCode.ToString() + x_str.PadLeft(5, spaceCode) + spaceCode.ToString() + y_str.PadLeft(5, spaceCode) + spaceCode.ToString() + z_str.PadLeft(5, spaceCode) + "</color>";
                } else {
                    GameObject.Find(trans.name + "/Text").GetComponent<TMP_Text>().text = i.ToString("0").PadLeft(3, spaceCode) + spaceCode.ToString() + x_str.PadLeft(5, spaceCode) + spaceCode.ToString() + y_str.PadLeft(5, spaceCode) + spaceCode.ToString() + z_str.PadLeft(5, spaceCode);
                }
                i++;
            }

            // The scroll handle is shown only while the mouse is over scrollRect, and this is
            // updated only while the toggle is on.
            isScrollRect = RectTransformUtility.RectangleContainsScreenPoint(scrollRect, Input.mousePosition);
            if (isScrollRect) {
                Handle.SetActive(true);
            } else {
                Handle.SetActive(false);
            }
        }
    }

    private void HandlerNotification(Transform target) {
        Array.Resize(ref sphereIsOn, sphereIsOn.Length + ElrilorPlayer.totals);

        // The button's parent is the row, whose name is its index.
        int dim = int.Parse(target.parent.name);
        sphereIsOn[dim] = ElrilorPlayer.sphereList[dim].GetComponent<Toggle>().isOn;

        // The sphere's current toggle state is read and then inverted, so the list click and the
        // sphere toggle stay in step.
        sphereIsOn[dim] = !sphereIsOn[dim];
        Transform sphere = ElrilorPlayer.sphereList[dim].transform.Find("Sphere");

        if (sphereIsOn[dim]) {
            ElrilorPlayer.selected++;
            ElrilorPlayer.sphereList[dim].GetComponent<Toggle>().isOn = true;
            sphere.gameObject.SetActive(true);
        } else {
            ElrilorPlayer.selected--;
            ElrilorPlayer.sphereList[dim].GetComponent<Toggle>().isOn = false;
            sphere.gameObject.SetActive(false);
        }
        // With 50 spheres and 3 selected this shows 50[3].
        TotalText.text = ElrilorPlayer.totals + "[" + ElrilorPlayer.selected + "]";
    }
}
