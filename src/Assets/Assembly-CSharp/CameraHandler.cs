/*
 * Drives the scene camera every frame from mouse, keyboard and touch input, orbiting, panning and
 * dollying it around the data bounds that ElrilorPlayer publishes as static fields. Update copies
 * those bounds and derives one scale length from them. It then runs each input block in a fixed
 * order, and every block changes camera.transform directly. The height clamp and the stored
 * left-button state come last so they see the frame's finished position and input. The static move
 * flag, flipped by MoveButton, decides whether a one-finger drag pans. After a zoom or preset view
 * the code calls UpdatePosRgb on the ElrilorPlayer object when it has points.
 */
using UnityEngine;
using UnityEngine.UI;

public class CameraHandler : MonoBehaviour
{
    public Camera camera;

    public Button MoveButton;

    //渲染范围变量
    private float gMaxX, gMinX, gMaxY, gMinY, gMaxZ, gMinZ;

    private const int key_num = 2;

    /// <summary>
    /// Static, so the touch pan below and any other script share one flag; in this class only
    /// MoveButton's listener changes it.
    /// </summary>
    public static bool move = false;


    /// <summary>
    /// Finger positions from the previous two-finger frame, used as the baseline for pinch
    /// detection.
    /// </summary>
    private Vector2 oldPosition1 = new Vector2();
    private Vector2 oldPosition2 = new Vector2();
    /// <summary>
    /// Largest extent of the bounds on any axis, never below 2, so speeds scale with data size and
    /// stay non-zero for flat or single-point data.
    /// </summary>
    private float maxWidth;

    public GameObject SystemSetupPanel;

    /// <summary>
    /// canRotate latches a left-button drag that began in a valid area; leftMouseButtonLast holds
    /// last frame's button so a press is caught only on its first frame.
    /// </summary>
    private bool canRotate;
    private bool leftMouseButtonLast;

    public bool rotate = true;
    [Range(0f, 1f)]
    public float rotateSpeed = 0.001f;
    [Range(0f, 1f)]
    public float moveSpeed = 0.001f;
    [Range(0f, 1f)]
    public float scaleSpeed = 0.001f;
    private float keyMoveSpeed = 1f;

    // Start is called before the first frame update
    private void Start()
    {
        // The sprite is picked from the state before the flip, so it shows the new mode: turning
        // move on loads UI/move, and turning it off loads UI/scale.
        MoveButton.onClick.AddListener(delegate ()
        {
            if (move)
            {
                MoveButton.image.sprite = Resources.Load<Sprite>("UI/scale");
            }
            else
            {
                MoveButton.image.sprite = Resources.Load<Sprite>("UI/move");
            }
            move = !move;
        });
    }

    // Update is called once per frame
    private void Update()
    {
        // Bounds are re-read every frame; data X and Y map to Unity x and z, and data Z to Unity
        // y, as the centre points below show.
        gMaxX = ElrilorPlayer.gMaxX;
        gMinX = ElrilorPlayer.gMinX;
        gMaxY = ElrilorPlayer.gMaxY;
        gMinY = ElrilorPlayer.gMinY;
        gMaxZ = ElrilorPlayer.gMaxZ;
        gMinZ = ElrilorPlayer.gMinZ;

        // Example: extents 10, 4 and 3 give maxWidth 10; a single point with all extents 0 gives
        // 2.
        maxWidth = Mathf.Max(new float[]{gMaxX - gMinX,gMaxY - gMinY,gMaxZ - gMinZ,2});
        //自由旋转视图
        if(!leftMouseButtonLast && Input.GetMouseButton(0) && !Input.GetKey(KeyCode.LeftControl) 
            && !Input.GetKey(KeyCode.RightControl) && MouseAreaHandler.mouseAreaValid && !canRotate){
            // Rotation starts only on the frame the left button goes down, with no Control held
            // and MouseAreaHandler reporting a valid area; a drag that starts elsewhere never
            // rotates, even if it moves into the area.
            canRotate = true;
        }
        // Releasing the button ends the drag wherever the pointer is.
        if(!Input.GetMouseButton(0) && canRotate) {
            canRotate = false;
        }
        if (canRotate)
        {
            float mouseX = Input.GetAxis("Mouse X");
            float mouseY = Input.GetAxis("Mouse Y");
            // The weaker axis is halved so a mostly horizontal drag spins mainly about the
            // vertical axis, and the reverse. Example: X 4, Y 1 becomes X 4, Y 0.5.
            if (Mathf.Abs(mouseX) > Mathf.Abs(mouseY))
            {
                mouseY *= 0.5f;
            }
            else
            {
                mouseX *= 0.5f;
            }
            // Centre of the bounds in Unity space, with data Z as height.
            Vector3 point = new Vector3((gMaxX + gMinX) / 2, (gMaxZ + gMinZ) / 2, (gMaxY + gMinY) / 2);
            // Pitch about world right, then yaw about world up, each by the raw axis value in
            // degrees; LookAt then re-aims at the centre with world up as the view's up direction.
            camera.transform.RotateAround(point, Vector3.right, -mouseY);
            camera.transform.RotateAround(point, Vector3.up, mouseX);
            camera.transform.LookAt(point);
        }
        // Middle drag pans when Left Alt is not held; both moves use camera-local axes and are
        // negated so the scene follows the pointer.
        if (Input.GetMouseButton(2) && !Input.GetKey(KeyCode.LeftAlt))
        {
            float mouseX = Input.GetAxis("Mouse X");
            float mouseY = Input.GetAxis("Mouse Y");
            camera.transform.Translate(Vector3.right * mouseX * maxWidth * Time.deltaTime * -1);
            camera.transform.Translate(Vector3.up * mouseY * maxWidth * Time.deltaTime * -1);
        }
        // Wheel zoom needs a valid area and loaded data (totals above zero); the step is the wheel
        // value times maxWidth, deltaTime and 10.
        if (MouseAreaHandler.mouseAreaValid && (ElrilorPlayer.totals > 0))
        {
            float value = Input.GetAxis("Mouse ScrollWheel");
            camera.transform.Translate(Vector3.forward * value * maxWidth * Time.deltaTime * 10);
            if(ElrilorPlayer.points > 0)
            {
                // GameObject.Find runs on every call, so this depends on an object named
                // ElrilorPlayer carrying that component.
                GameObject.Find("ElrilorPlayer").GetComponent<ElrilorPlayer>().UpdatePosRgb();
            }
        }
        //重置视角到空间中心
        if (Input.GetKeyDown(KeyCode.T))
        {
            // With no data the camera is first placed at height 100, and the next line reads that
            // height as one of its candidates.
            if (ElrilorPlayer.totals == 0)
            {
                camera.transform.position = new Vector3(0f, 100f, 0f);
            }
            // Top view: centred over the bounds at the largest of current height, data max Z and
            // the two horizontal extents. Example: x 0..10, y 0..4, z 0..3, camera height 5 gives
            // position (5, 10, 2).
            camera.transform.position = new Vector3((gMaxX + gMinX) / 2, Mathf.Abs(Mathf.Max(new[]{camera.transform.position.y,gMaxZ,gMaxX-gMinX,gMaxY-gMinY})), (gMaxY + gMinY) / 2);
            // Pitch 90 looks straight down.
            camera.transform.eulerAngles = new Vector3(90f, 0, 0);

            if(ElrilorPlayer.points > 0)
            {
                GameObject.Find("ElrilorPlayer").GetComponent<ElrilorPlayer>().UpdatePosRgb();
            }
        }
        //从前面观察
        if (Input.GetKeyDown(KeyCode.F))
        {
            // As with T, the empty case seeds a distant z for the next line to compare.
            if (ElrilorPlayer.totals == 0)
            {
                camera.transform.position = new Vector3(0f, 0f, -100f);
            }
            // Front view: z is the negated absolute of the smallest of current z, data min Y and
            // the X and Z extents, so the camera ends at or behind z 0 facing +z. Example: z -20,
            // min Y 0, extents 10 and 3 give min -20, so z stays -20.
            camera.transform.position = new Vector3((gMaxX + gMinX) / 2, (gMaxZ + gMinZ) / 2, -Mathf.Abs(Mathf.Min(new[] { camera.transform.position.z, gMinY, gMaxX - gMinX, gMaxZ - gMinZ })));
            camera.transform.eulerAngles = new Vector3(0f, 0, 0);

            if(ElrilorPlayer.points > 0)
            {
                GameObject.Find("ElrilorPlayer").GetComponent<ElrilorPlayer>().UpdatePosRgb();
            }
        }
        //从后面观察
        if (Input.GetKeyDown(KeyCode.B))
        {
            if (ElrilorPlayer.totals == 0)
            {
                camera.transform.position = new Vector3(0f, 0f, 100f);
            }
            // Back view mirrors the front using the largest value, placing the camera at or beyond
            // z 0; yaw 180 faces -z.
            camera.transform.position = new Vector3((gMaxX + gMinX) / 2, (gMaxZ + gMinZ) / 2, Mathf.Abs(Mathf.Max(new[] { camera.transform.position.z, gMinY, gMaxX - gMinX, gMaxZ - gMinZ })));
            camera.transform.eulerAngles = new Vector3(0f, 180f, 0);

            if(ElrilorPlayer.points > 0)
            {
                GameObject.Find("ElrilorPlayer").GetComponent<ElrilorPlayer>().UpdatePosRgb();
            }
        }
        //从左方观察
        if (Input.GetKeyDown(KeyCode.L))
        {
            if (ElrilorPlayer.totals == 0)
            {
                camera.transform.position = new Vector3(-100f, 0f, 0f);
            }
            // Left view: x is the negated absolute of the smallest of current x, data min X and
            // the Y and Z extents; yaw 90 faces +x.
            camera.transform.position = new Vector3(-Mathf.Abs(Mathf.Min(new[] { camera.transform.position.x, gMinX, gMaxY - gMinY, gMaxZ - gMinZ })), (gMaxZ + gMinZ) / 2, (gMaxY + gMinY) / 2);
            camera.transform.eulerAngles = new Vector3(0f, 90f, 0);

            if(ElrilorPlayer.points > 0)
            {
                GameObject.Find("ElrilorPlayer").GetComponent<ElrilorPlayer>().UpdatePosRgb();
            }
        }
        //从右方观察
        if (Input.GetKeyDown(KeyCode.R))
        {
            if (ElrilorPlayer.totals == 0)
            {
                camera.transform.position = new Vector3(100f, 0f, 0f);
            }
            // Right view: x is the absolute of the largest of current x, data max X and the Y and
            // Z extents; yaw -90 faces -x.
            camera.transform.position = new Vector3(Mathf.Abs(Mathf.Max(new[] 
            { camera.transform.position.x, gMaxX, gMaxY - gMinY ,gMaxZ - gMinZ })), (gMaxZ + gMinZ) / 2, (gMaxY + gMinY) / 2);
            camera.transform.eulerAngles = new Vector3(0f, -90f, 0);

            if(ElrilorPlayer.points > 0)
            {
                GameObject.Find("ElrilorPlayer").GetComponent<ElrilorPlayer>().UpdatePosRgb();
            }
        }

        // 快捷键上下移动
        if (Input.GetKey(KeyCode.DownArrow))
        {
            // Arrow keys nudge the camera in local space by maxWidth times moveSpeed per second,
            // opposite to the key: Down moves up, Left moves right.
            camera.transform.Translate(Vector3.up * maxWidth * Time.deltaTime * moveSpeed);
        }
        if (Input.GetKey(KeyCode.UpArrow))
        {
            camera.transform.Translate(Vector3.down * maxWidth * Time.deltaTime * moveSpeed);
        }
        // 快捷键移动
        if (Input.GetKey(KeyCode.LeftArrow))
        {
            camera.transform.Translate(Vector3.right  * maxWidth * Time.deltaTime * moveSpeed);
        }
        if (Input.GetKey(KeyCode.RightArrow))
        {
            camera.transform.Translate(Vector3.left * maxWidth * Time.deltaTime * moveSpeed);
        }
        // 快捷键旋转
        if (Input.GetKey(KeyCode.Keypad8) || Input.GetKey(KeyCode.UpArrow) && Input.GetKey(KeyCode.LeftControl))
        {
            // Because && binds tighter than ||, this fires on Keypad8 alone or on Up with Left
            // Control; the turn is rotateSpeed times deltaTime degrees about the bounds centre.
            Vector3 point = new Vector3((gMaxX + gMinX) / 2, (gMaxZ + gMinZ) / 2, (gMaxY + gMinY) / 2);
            camera.transform.RotateAround(point, Vector3.left, rotateSpeed * Time.deltaTime);
            camera.transform.LookAt(point);

        }
        // Keypad2 or Control+Down pitches the other way; holding Left Control also stops the WASD
        // block below from translating.
        if (Input.GetKey(KeyCode.Keypad2) || Input.GetKey(KeyCode.DownArrow) && Input.GetKey(KeyCode.LeftControl))
        {
            Vector3 point = new Vector3((gMaxX + gMinX) / 2, (gMaxZ + gMinZ) / 2, (gMaxY + gMinY) / 2);
            camera.transform.RotateAround(point, Vector3.right, rotateSpeed * Time.deltaTime);
            camera.transform.LookAt(point);

        }

        // Keypad4 or Control+Left yaws about world up; Keypad6 or Control+Right yaws about world
        // down.
        if (Input.GetKey(KeyCode.Keypad4) || Input.GetKey(KeyCode.LeftArrow) && Input.GetKey(KeyCode.LeftControl))
        {
            Vector3 point = new Vector3((gMaxX + gMinX) / 2, (gMaxZ + gMinZ) / 2, (gMaxY + gMinY) / 2);
            camera.transform.RotateAround(point, Vector3.up, rotateSpeed * Time.deltaTime);
            camera.transform.LookAt(point);

        }
        if (Input.GetKey(KeyCode.Keypad6) || Input.GetKey(KeyCode.RightArrow) && Input.GetKey(KeyCode.LeftControl))
        {
            Vector3 point = new Vector3((gMaxX + gMinX) / 2, (gMaxZ + gMinZ) / 2, (gMaxY + gMinY) / 2);
            camera.transform.RotateAround(point, Vector3.down, rotateSpeed * Time.deltaTime);
            camera.transform.LookAt(point);

        }
        // 快捷键放大缩小
        if (Input.GetKey(KeyCode.KeypadPlus) || Input.GetKey(KeyCode.Equals) || Input.GetKey(KeyCode.UpArrow) && Input.GetKey(KeyCode.LeftAlt))
        {
            // Keypad plus, = or Alt+Up dolly forward by maxWidth times scaleSpeed per second; the
            // minus keys and Alt+Down below dolly back.
            camera.transform.Translate(Vector3.forward * maxWidth * Time.deltaTime * scaleSpeed);
            if(ElrilorPlayer.points > 0)
            {
                GameObject.Find("ElrilorPlayer").GetComponent<ElrilorPlayer>().UpdatePosRgb();
            }
        }
        if (Input.GetKey(KeyCode.KeypadMinus) || Input.GetKey(KeyCode.Minus) || Input.GetKey(KeyCode.DownArrow) && Input.GetKey(KeyCode.LeftAlt))
        {
            camera.transform.Translate(Vector3.back * maxWidth * Time.deltaTime * scaleSpeed);
            if(ElrilorPlayer.points > 0)
            {
                GameObject.Find("ElrilorPlayer").GetComponent<ElrilorPlayer>().UpdatePosRgb();
            }
        }

        /*touch*/

        if (Input.touchCount == 1)
        {
            //获取到手指滑动    
            if (Input.GetTouch(0).phase == TouchPhase.Moved && move && MouseAreaHandler.mouseAreaValid)
            {
                // One-finger pan runs only in move mode over a valid area, reading the Mouse X/Y
                // axes and negating them like the middle-button pan.
                float mouseX = Input.GetAxis("Mouse X");
                float mouseY = Input.GetAxis("Mouse Y");
                camera.transform.Translate(Vector3.right * mouseX * maxWidth * Time.deltaTime * -1);
                camera.transform.Translate(Vector3.up * mouseY * maxWidth * Time.deltaTime * -1);
            }
        }

        // A Began phase on either finger resets the baseline, so a new pinch is never compared
        // with an old one.
        if (Input.touchCount == 2)
        {
            //新的两指手势: 记下起始位置
            if (Input.GetTouch(0).phase == TouchPhase.Began || Input.GetTouch(1).phase == TouchPhase.Began)
            {
                oldPosition1 = Input.GetTouch(0).position;
                oldPosition2 = Input.GetTouch(1).position;
            }
            if (Input.GetTouch(0).phase == TouchPhase.Moved || Input.GetTouch(1).phase == TouchPhase.Moved)
            {
                Vector3 newPosition1 = Input.GetTouch(0).position;
                Vector3 newPosition2 = Input.GetTouch(1).position;

                // Each moved frame dollies a fixed maxWidth times deltaTime, not in proportion to
                // how far the fingers travelled.
                int result = IsEnlarge(oldPosition1, oldPosition2, newPosition1, newPosition2);

                if (result > 0)
                {
                    camera.transform.Translate(Vector3.forward * maxWidth * Time.deltaTime);
                }
                else if (result < 0)
                {
                    camera.transform.Translate(Vector3.back * maxWidth * Time.deltaTime);

                }

                // The baseline advances on every moved frame, so each comparison is against the
                // previous frame.
                oldPosition1 = newPosition1;
                oldPosition2 = newPosition2;
            }
        }

        /*WASD/方向键*/
        if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
        {
            // Left Control suppresses translation so Control+arrow only rotates; Shift doubles the
            // step. Arrow keys reach here as well as the moveSpeed shortcuts above, so both moves
            // add up in one frame.
            if (!Input.GetKey(KeyCode.LeftControl))
            {
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                {
                    camera.transform.Translate(Vector3.left * keyMoveSpeed * maxWidth * Time.deltaTime * 2);
                }
                else
                {
                    camera.transform.Translate(Vector3.left * keyMoveSpeed * maxWidth * Time.deltaTime);
                }
            }

        }
        if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow) )
        {
            if (!Input.GetKey(KeyCode.LeftControl))
            {
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                {
                    camera.transform.Translate(Vector3.right * keyMoveSpeed * maxWidth * Time.deltaTime * 2);
                }
                else
                {
                    camera.transform.Translate(Vector3.right * keyMoveSpeed * maxWidth * Time.deltaTime);
                }
            }

        }
        // W/Up and S/Down move along the view direction, so they also dolly the camera.
        if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
        {
            if (!Input.GetKey(KeyCode.LeftControl))
            {
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                {
                    camera.transform.Translate(Vector3.forward * keyMoveSpeed * maxWidth * Time.deltaTime * 2);
                }
                else
                {
                    camera.transform.Translate(Vector3.forward * keyMoveSpeed * maxWidth * Time.deltaTime);
                }

            }
        }
        if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
        {
            if (!Input.GetKey(KeyCode.LeftControl))
            {
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                {
                    camera.transform.Translate(Vector3.back * keyMoveSpeed * maxWidth * Time.deltaTime * 2);
                }
                else
                {
                    camera.transform.Translate(Vector3.back * keyMoveSpeed * maxWidth * Time.deltaTime);
                }

            }
        }
        //避免相机进入下网格
        if(camera.transform.position.y <= 0.1f)
        {
            // Runs after every movement so nothing in this frame leaves the camera below height
            // 0.1, just above the horizontal grid plane at 0.
            camera.transform.position = new Vector3(camera.transform.position.x,0.1f,camera.transform.position.z);
        }
        // Stored last so next frame's press check compares against this frame's button state.
        leftMouseButtonLast = Input.GetMouseButton(0);
    }
    /// <summary>
    /// Returns 1 if the finger gap grew by more than 0.1 screen pixels, -1 if it shrank by more,
    /// else 0. Example: gap 100 then 100.05 returns 0; 100 then 104 returns 1.
    /// </summary>
    private int IsEnlarge(Vector2 oldPos1, Vector2 oldPos2, Vector2 newPos1, Vector2 newPos2)
    {
        float tempDistance = Vector2.Distance(oldPos1, oldPos2);
        float currentDistance = Vector2.Distance(newPos1, newPos2);
        if (currentDistance - tempDistance > 0.1)
        {
            return 1;
        }
        else if (tempDistance - currentDistance > 0.1)
        {
            return -1;
        }
        else
        {
            return 0;
        }
    }
}
