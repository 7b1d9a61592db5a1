/*
 * Draws a line graph of dancer motion into a texture and shows it in a UI image, along with a
 * min~max range label. Start sizes the texture from the image and hooks up the info button and one
 * toggle per graph type; each of these starts the DrawGraph coroutine with its type. DrawGraph
 * reads positions from the static ElrilorPlayer data and derives velocities, accelerations or
 * per-frame minimum distances from them. It scales the values to pixels, plots one polyline per
 * selected sphere through DrawLine into a shared color buffer, and then uploads the buffer. Start
 * must set width and height before any draw, and every draw replaces the texture and sprite
 * fields.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class DancestepInfo : MonoBehaviour
{
    /// <summary>
    /// DancestepInfo 是三維舞蹈動作資料顯示的介面,包括:圖形顯示、球體選取、文字顯示。
    /// </summary>

    /// <summary>
    /// 顯示三種動作的資訊
    /// Vxy:投影在x-y平面上的錄體速度
    /// Vz:z方向的錄體速度
    /// MinDist:最小的距離
    /// </summary>
    public Button InfoButton;
    public Image image;
    /// <summary>
    /// These hold the texture and sprite from the last draw; DrawGraph destroys both before making
    /// new ones, so repeated redraws do not pile up textures.
    /// </summary>
    private Texture2D texture;
    private Sprite sprite;
    public Text SelectionText;//文字顯示的框
    public GameObject GraphPanel;//顯示圖形的介面
    /// <summary>
    /// 須要選要顯示哪些訊息
    /// Vxy:速度在x-y平面上的投影
    /// Vz:速度在z方向上的投影
    /// MinDist:最小間距
    /// </summary>
    public Toggle VxyToggle;
    public Toggle VzToggle;
    public Toggle MinDistToggle;
    public Toggle DmodeToggle;
    public Toggle PosxToggle;
    public Toggle PosyToggle;
    public Toggle PoszToggle;
    public Toggle AxToggle;
    public Toggle AyToggle;
    public Toggle AzToggle;
    public Toggle VxToggle;
    public Toggle VyToggle;
    public Text text;
    public Text InfoText;
    /// <summary>
    /// Texture size in pixels, set once in Start: the height matches the image rect, and the width
    /// is five times the rect width.
    /// </summary>
    private int height;
    private int width;
    void Start()
    {
        // The rect size is read only here, so resizing the image later does not change the texture
        // size.
        height = (int)image.rectTransform.rect.height;
        width = (int)image.rectTransform.rect.width * 5;
        // The panel starts hidden; the info button then toggles it.
        GraphPanel.SetActive(false);
        InfoButton.onClick.AddListener(() =>
        {
            // A second press closes the panel and does no redraw.
            if (GraphPanel.activeSelf)
            {
                GraphPanel.SetActive(false);
                return;
            }
            GraphPanel.SetActive(true);
            //資料數大於零才顯示
            if (ElrilorPlayer.totals > 0)
            {
                //預設  坐標軸xy space為體速度變化率
                VxyToggle.isOn = true;
                // Opening draws VXY as the default view, but only when rows exist; with no rows
                // the panel shows whatever image it last had.
                StartCoroutine(DrawGraph(GRAPH_TYPE.VXY));
            }
        });

        // Each toggle redraws its own graph type whenever its value changes; the bool is ignored,
        // so switching a toggle off also redraws that type.
        VxyToggle.onValueChanged.AddListener(b =>
        {
            StartCoroutine(DrawGraph(GRAPH_TYPE.VXY));
        });
        VzToggle.onValueChanged.AddListener(b =>
        {
            StartCoroutine(DrawGraph(GRAPH_TYPE.VZ));
        });
        MinDistToggle.onValueChanged.AddListener(b =>
        {
            StartCoroutine(DrawGraph(GRAPH_TYPE.MIN_DIST));
        });
        DmodeToggle.onValueChanged.AddListener(b =>
        {
            StartCoroutine(DrawGraph(GRAPH_TYPE.DMODE));
        });
        PosxToggle.onValueChanged.AddListener(b =>
        {
            StartCoroutine(DrawGraph(GRAPH_TYPE.POSX));
        });
        PosyToggle.onValueChanged.AddListener(b =>
        {
            StartCoroutine(DrawGraph(GRAPH_TYPE.POSY));
        });
        PoszToggle.onValueChanged.AddListener(b =>
        {
            StartCoroutine(DrawGraph(GRAPH_TYPE.POSZ));
        });
        AxToggle.onValueChanged.AddListener(b =>
        {
            StartCoroutine(DrawGraph(GRAPH_TYPE.AX));
        });
        AyToggle.onValueChanged.AddListener(b =>
        {
            StartCoroutine(DrawGraph(GRAPH_TYPE.AY));
        });
        AzToggle.onValueChanged.AddListener(b =>
        {
            StartCoroutine(DrawGraph(GRAPH_TYPE.AZ));
        });
        VxToggle.onValueChanged.AddListener(b =>
        {
            StartCoroutine(DrawGraph(GRAPH_TYPE.VX));
        });
        VyToggle.onValueChanged.AddListener(b =>
        {
            StartCoroutine(DrawGraph(GRAPH_TYPE.VY));
        });
    }

    void Update()
    {
    }

    /// <summary>
    /// Plots a line from (x0,y0) to (x1,y1) into the row-major buffer (index y * width + x) using
    /// Bresenham's error-term stepping, so no slope is computed. It plots the start pixel and stops
    /// one pixel short of the end point; in a graph the next segment starts at that point, so the
    /// polyline stays joined. Example from (0,0) to (4,2): dx=8 and dy=4 after doubling, fraction
    /// starts at 0, and the pixels set are (0,0), (1,1), (2,1) and (3,2).
    /// </summary>
    private void DrawLine(int x0, int y0, int x1, int y1, Color[] colors, Color color)
    {
        // Coordinates at or past the top or right edge are pulled back onto the last row or
        // column. A value equal to the range maximum maps to exactly height, so the highest point
        // lands on row height-1.
        if (y0 >= height) y0 = height - 1;
        if (y1 >= height) y1 = height - 1;
        if (x0 >= width) x0 = width - 1;
        if (x1 >= width) x1 = width - 1;
        int dy = y1 - y0;
        int dx = x1 - x0;
        int stepy;
        int stepx;
        if (dy < 0) { dy = -dy; stepy = -1; }
        else { stepy = 1; }
        if (dx < 0) { dx = -dx; stepx = -1; }
        else { stepx = 1; }
        // Doubling both deltas lets the starting error be dy - dx/2 using a shift, with no
        // half-step.
        dy *= 2;
        dx *= 2;
        float fraction = 0;
        colors[y0 * width + x0] = color;
        // For shallow lines x advances on every step and y only when the error is non-negative;
        // the else branch swaps the roles for steep lines, so each step fills one pixel with no
        // gaps.
        if (dx > dy)
        {
            fraction = dy - (dx >> 1);
            while (Mathf.Abs(x0 - x1) > 1)
            {
                if (fraction >= 0)
                {
                    y0 += stepy;
                    fraction -= dx;
                }
                x0 += stepx;
                fraction += dy;
                colors[y0 * width + x0] = color;
            }
        }
        else
        {
            fraction = dx - (dy >> 1);
            while (Mathf.Abs(y0 - y1) > 1)
            {
                if (fraction >= 0)
                {
                    x0 += stepx;
                    fraction -= dy;
                }
                y0 += stepy;
                fraction += dx;
                colors[y0 * width + x0] = color;
            }
        }
    }

    /// <summary>
    /// Rebuilds the whole graph for one type. It makes a fresh texture with a white background,
    /// computes the series from ElrilorPlayer.dancestep, and finds one min/max that scales every
    /// sphere's line to the same vertical range. It then uploads the pixels. All of this runs
    /// synchronously when the coroutine starts; the single yield only ends it on the next frame.
    /// </summary>
    IEnumerator DrawGraph(GRAPH_TYPE graphType)
    {
        //顯示資料訊息
        InfoText.text = LanguageManager.Instance.GetText("Totals") + ElrilorPlayer.totals + LanguageManager.Instance.GetText("Frames") + ElrilorPlayer.points;
        if (texture != null) Destroy(texture);
        if (sprite != null) Destroy(sprite);
        texture = new Texture2D(width, height);
        // SetPixels reads this buffer row by row from the bottom-left corner, so y=0 is the bottom
        // of the graph.
        Color[] colors = Enumerable.Repeat(Color.white, height * width).ToArray();
        // The sprite wraps the texture now; pixels written later through SetPixels and Apply still
        // show in it because it refers to the same texture.
        sprite = Sprite.Create(texture, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f), 100);
        //VXY
        float max = 0;
        float min = 0;
        // Each series array is sized [rows, frames]. A graph type fills only the arrays it needs,
        // and cells it never writes, such as frame 0 of each velocity, stay 0.
        float[,] vxy = new float[ElrilorPlayer.totals, ElrilorPlayer.points];
        //VZ
        float[,] vz = new float[ElrilorPlayer.totals, ElrilorPlayer.points];
        //VX
        float[,] vx = new float[ElrilorPlayer.totals, ElrilorPlayer.points];
        //VY
        float[,] vy = new float[ElrilorPlayer.totals, ElrilorPlayer.points];
        //AX
        float[,] ax = new float[ElrilorPlayer.totals, ElrilorPlayer.points];
        //AY
        float[,] ay = new float[ElrilorPlayer.totals, ElrilorPlayer.points];
        //AZ
        float[,] az = new float[ElrilorPlayer.totals, ElrilorPlayer.points];
        //MinDISTANCE
        float[] mindist = null;
        // Frame interval in seconds, about 1/30. Dividing a per-frame difference by it gives units
        // per second; for example, a move of 0.1 between frames becomes about 3.0.
        float deltaTime = 0.033333f;
        switch (graphType)
        {
            case GRAPH_TYPE.VXY:
                System.DateTime startTime0 = System.DateTime.Now;
                //加入速度計算
                Parallel.For(0, ElrilorPlayer.totals, qn =>
                {
                    Parallel.For(1, ElrilorPlayer.points, fr =>
                    {
                        // Velocity at frame fr is the backward difference from frame fr-1, so
                        // frame 0 has no velocity of its own. Each cell reads only positions and
                        // writes only its own [qn, fr] slot, so the nested parallel loops never
                        // write the same slot.
                        vx[qn, fr] = (ElrilorPlayer.dancestep.x[qn, fr] - ElrilorPlayer.dancestep.x[qn, fr - 1]) / deltaTime;
                        vy[qn, fr] = (ElrilorPlayer.dancestep.y[qn, fr] - ElrilorPlayer.dancestep.y[qn, fr - 1]) / deltaTime;
                        // Speed in the x-y plane: vx=3 and vy=4 give 5, so this series is never
                        // negative.
                        vxy[qn, fr] = Mathf.Sqrt(vx[qn, fr] * vx[qn, fr] + vy[qn, fr] * vy[qn, fr]);
                    });
                });
                // Wall time of the computation, logged for diagnosis only; it does not affect the
                // graph.
                double elapse0 = (System.DateTime.Now - startTime0).TotalSeconds;
                Debug.Log("elapse:" + elapse0.ToString("0.000"));

                // The whole array for all rows is passed here, not only the selected spheres'
                // rows, and these bounds scale every line drawn below.
                max = ElrilorPlayer.MaxArray(vxy);
                min = ElrilorPlayer.MinArray(vxy);
                // The label shows the range as min~max with two decimals, after the localized key
                // text.
                text.text = LanguageManager.Instance.GetText("Vxy") + min.ToString("0.00") + "~" + max.ToString("0.00");
                break;
            case GRAPH_TYPE.VX:
                System.DateTime startTimeVX = System.DateTime.Now;
                //加入速度計算
                Parallel.For(0, ElrilorPlayer.totals, qn =>
                {
                    vx[qn, 0] = 0;
                    Parallel.For(1, ElrilorPlayer.points, fr =>
                    {
                        vx[qn, fr] = (ElrilorPlayer.dancestep.x[qn, fr] - ElrilorPlayer.dancestep.x[qn, fr - 1]) / deltaTime;
                    });
                });
                double elapseVX = (System.DateTime.Now - startTimeVX).TotalSeconds;
                Debug.Log("elapse:" + elapseVX.ToString("0.000"));

                max = ElrilorPlayer.MaxArray(vx);
                min = ElrilorPlayer.MinArray(vx);
                text.text = LanguageManager.Instance.GetText("Vx") + min.ToString("0.00") + "~" + max.ToString("0.00");
                break;
            case GRAPH_TYPE.VY:
                System.DateTime startTimeVY = System.DateTime.Now;
                //加入速度計算
                Parallel.For(0, ElrilorPlayer.totals, qn =>
                {
                    vy[qn, 0] = 0;
                    Parallel.For(1, ElrilorPlayer.points, fr =>
                    {
                        vy[qn, fr] = (ElrilorPlayer.dancestep.y[qn, fr] - ElrilorPlayer.dancestep.y[qn, fr - 1]) / deltaTime;
                    });
                });
                double elapseVY = (System.DateTime.Now - startTimeVY).TotalSeconds;
                Debug.Log("elapse:" + elapseVY.ToString("0.000"));

                max = ElrilorPlayer.MaxArray(vy);
                min = ElrilorPlayer.MinArray(vy);
                text.text = LanguageManager.Instance.GetText("Vy") + min.ToString("0.00") + "~" + max.ToString("0.00");
                break;
            case GRAPH_TYPE.AX:
                System.DateTime startTimeAX = System.DateTime.Now;
                // Only rows run in parallel here. The frame loop is sequential because ax at fr
                // reads vx at fr-1, which the previous iteration writes.
                Parallel.For(0, ElrilorPlayer.totals, qn =>
                {
                    vx[qn, 0] = 0;
                    ax[qn, 0] = 0;
                    for (int fr = 1; fr < ElrilorPlayer.points; fr++)
                    {
                        vx[qn, fr] = (ElrilorPlayer.dancestep.x[qn, fr] - ElrilorPlayer.dancestep.x[qn, fr - 1]) / deltaTime;
                        // Acceleration at frame 1 is set to 0 because vx at frame 0 is a
                        // placeholder 0, not a measured velocity. From frame 2 on it is the
                        // backward difference of velocities; for example, vx going from 3.0 to 3.3
                        // gives about 9.0.
                        ax[qn, fr] = fr == 1 ? 0 : (vx[qn, fr] - vx[qn, fr - 1]) / deltaTime;
                    }
                });
                double elapseAX = (System.DateTime.Now - startTimeAX).TotalSeconds;
                Debug.Log("elapse:" + elapseAX.ToString("0.000"));

                max = ElrilorPlayer.MaxArray(ax);
                min = ElrilorPlayer.MinArray(ax);
                text.text = LanguageManager.Instance.GetText("Ax") + min.ToString("0.00") + "~" + max.ToString("0.00");
                break;
            case GRAPH_TYPE.AY:
                System.DateTime startTimeAY = System.DateTime.Now;
                Parallel.For(0, ElrilorPlayer.totals, qn =>
                {
                    // Frame 0 of vy and ay is never written and keeps the array default 0, the
                    // same result AX gets by setting it.
                    for (int fr = 1; fr < ElrilorPlayer.points; fr++)
                    {
                        vy[qn, fr] = (ElrilorPlayer.dancestep.y[qn, fr] - ElrilorPlayer.dancestep.y[qn, fr - 1]) / deltaTime;
                        ay[qn, fr] = fr == 1 ? 0 : (vy[qn, fr] - vy[qn, fr - 1]) / deltaTime;
                    }
                });
                double elapseAY = (System.DateTime.Now - startTimeAY).TotalSeconds;
                Debug.Log("elapse:" + elapseAY.ToString("0.000"));

                max = ElrilorPlayer.MaxArray(ay);
                min = ElrilorPlayer.MinArray(ay);
                text.text = LanguageManager.Instance.GetText("Ay") + min.ToString("0.00") + "~" + max.ToString("0.00");
                break;
            case GRAPH_TYPE.AZ:
                System.DateTime startTimeAZ = System.DateTime.Now;
                Parallel.For(0, ElrilorPlayer.totals, qn =>
                {
                    for (int fr = 1; fr < ElrilorPlayer.points; fr++)
                    {
                        vz[qn, fr] = (ElrilorPlayer.dancestep.z[qn, fr] - ElrilorPlayer.dancestep.z[qn, fr - 1]) / deltaTime;
                        az[qn, fr] = fr == 1 ? 0 : (vz[qn, fr] - vz[qn, fr - 1]) / deltaTime;
                    }
                });
                double elapseAZ = (System.DateTime.Now - startTimeAZ).TotalSeconds;
                Debug.Log("elapse:" + elapseAZ.ToString("0.000"));

                max = ElrilorPlayer.MaxArray(az);
                min = ElrilorPlayer.MinArray(az);
                text.text = LanguageManager.Instance.GetText("Az") + min.ToString("0.00") + "~" + max.ToString("0.00");
                break;
            case GRAPH_TYPE.VZ:
                System.DateTime startTime1 = System.DateTime.Now;
                Parallel.For(0, ElrilorPlayer.totals, qn =>
                {
                    Parallel.For(1, ElrilorPlayer.points, fr =>
                    {
                        vz[qn, fr] = (ElrilorPlayer.dancestep.z[qn, fr] - ElrilorPlayer.dancestep.z[qn, fr - 1]) / deltaTime;
                    });
                });
                double elapse1 = (System.DateTime.Now - startTime1).TotalSeconds;
                Debug.Log("elapse:" + elapse1.ToString("0.000"));

                max = ElrilorPlayer.MaxArray(vz);
                min = ElrilorPlayer.MinArray(vz);
                text.text = LanguageManager.Instance.GetText("Vz") + min.ToString("0.00") + "~" + max.ToString("0.00");
                break;
            case GRAPH_TYPE.MIN_DIST:
                // Minimum distance has one value per frame across all rows, so it ignores the
                // sphere selection and is drawn below as a single line.
                mindist = MinDistance();
                max = Mathf.Max(mindist);
                min = Mathf.Min(mindist);
                // This range is shown with three decimals, unlike the others.
                text.text = LanguageManager.Instance.GetText("MinDist") + min.ToString("0.000") + "~" + max.ToString("0.000");
                break;
            case GRAPH_TYPE.POSX:
                // Position graphs scale by the bounds of the raw coordinate array for that axis.
                max = ElrilorPlayer.MaxArray(ElrilorPlayer.dancestep.x);
                min = ElrilorPlayer.MinArray(ElrilorPlayer.dancestep.x);
                text.text = "x:" + min.ToString("0.00") + "-" + max.ToString("0.00");
                break;
            case GRAPH_TYPE.POSY:
                max = ElrilorPlayer.MaxArray(ElrilorPlayer.dancestep.y);
                min = ElrilorPlayer.MinArray(ElrilorPlayer.dancestep.y);
                text.text = "y:" + min.ToString("0.00") + "-" + max.ToString("0.00");
                break;
            case GRAPH_TYPE.POSZ:
                max = ElrilorPlayer.MaxArray(ElrilorPlayer.dancestep.z);
                min = ElrilorPlayer.MinArray(ElrilorPlayer.dancestep.z);
                text.text = "z:" + min.ToString("0.00") + "-" + max.ToString("0.00");
                break;
        }
        //數值不變時給出非零範圍,避免除以零
        if (max == min) max = min + Mathf.Max(Mathf.Abs(min), 1f);
        // Entries come from sphere toggles that are on, each made of the prefix plus the sphere
        // object's name. That name must be the integer row index, or int.Parse below throws.
        string[] _selectedSphere = ElrilorPlayer.sphereList.Where(go => go.GetComponent<Toggle>().isOn).Select(go => "Sphere" + go.name).ToArray();
        if (graphType != GRAPH_TYPE.MIN_DIST)
        {//目前複數被選取 
            foreach (var sp in _selectedSphere)
            {
                // Every entry carries the prefix added above, so this test always passes; Replace
                // then strips the prefix to leave the number.
                if (sp.Contains("Sphere"))
                {
                    int qn = int.Parse(sp.Replace("Sphere", ""));
                    //繪製 
                    Color color = graphColors[qn % graphColors.Length];
                    // Segments run from frame fr-1 to fr for fr = 1 through points-1, drawn in
                    // parallel into the one shared buffer.
                    Parallel.For(1, ElrilorPlayer.points, fr =>
                    {
                        switch (graphType)
                        {
                            case GRAPH_TYPE.VXY:
                                // x is the frame's share of the width and y the value's share of
                                // the range. With 300 frames, width 1000, height 200 and range
                                // 0~10, frame 150 with value 5 maps to (500, 100).
                                DrawLine((int)((fr - 1) / (float)ElrilorPlayer.points * width),
                                (int)((vxy[qn, fr - 1] - min) / (max - min) * height),
                                (int)(fr / (float)ElrilorPlayer.points * width),
                                (int)((vxy[qn, fr] - min) / (max - min) * height), colors, color);
                                break;
                            case GRAPH_TYPE.VZ:
                                DrawLine((int)((fr - 1) / (float)ElrilorPlayer.points * width),
                                (int)((vz[qn, fr - 1] - min) / (max - min) * height),
                                (int)(fr / (float)ElrilorPlayer.points * width),
                                (int)((vz[qn, fr] - min) / (max - min) * height), colors, color);
                                break;
                            case GRAPH_TYPE.POSX:
                                DrawLine((int)((fr - 1) / (float)ElrilorPlayer.points * width),
                                (int)((ElrilorPlayer.dancestep.x[qn, fr - 1] - min) / (max - min) * height),
                                (int)(fr / (float)ElrilorPlayer.points * width),
                                (int)((ElrilorPlayer.dancestep.x[qn, fr] - min) / (max - min) * height), colors, color);
                                break;
                            case GRAPH_TYPE.POSY:
                                DrawLine((int)((fr - 1) / (float)ElrilorPlayer.points * width),
                                (int)((ElrilorPlayer.dancestep.y[qn, fr - 1] - min) / (max - min) * height),
                                (int)(fr / (float)ElrilorPlayer.points * width),
                                (int)((ElrilorPlayer.dancestep.y[qn, fr] - min) / (max - min) * height), colors, color);
                                break;
                            case GRAPH_TYPE.POSZ:
                                DrawLine((int)((fr - 1) / (float)ElrilorPlayer.points * width),
                                (int)((ElrilorPlayer.dancestep.z[qn, fr - 1] - min) / (max - min) * height),
                                (int)(fr / (float)ElrilorPlayer.points * width),
                                (int)((ElrilorPlayer.dancestep.z[qn, fr] - min) / (max - min) * height), colors, color);
                                break;
                            case GRAPH_TYPE.VX:
                                DrawLine((int)((fr - 1) / (float)ElrilorPlayer.points * width),
                                (int)((vx[qn, fr - 1] - min) / (max - min) * height),
                                (int)(fr / (float)ElrilorPlayer.points * width),
                                (int)((vx[qn, fr] - min) / (max - min) * height), colors, color);
                                break;
                            case GRAPH_TYPE.VY:
                                DrawLine((int)((fr - 1) / (float)ElrilorPlayer.points * width),
                                (int)((vy[qn, fr - 1] - min) / (max - min) * height),
                                (int)(fr / (float)ElrilorPlayer.points * width),
                                (int)((vy[qn, fr] - min) / (max - min) * height), colors, color);
                                break;
                            case GRAPH_TYPE.AX:
                                DrawLine((int)((fr - 1) / (float)ElrilorPlayer.points * width),
                                (int)((ax[qn, fr - 1] - min) / (max - min) * height),
                                (int)(fr / (float)ElrilorPlayer.points * width),
                                (int)((ax[qn, fr] - min) / (max - min) * height), colors, color);
                                break;
                            case GRAPH_TYPE.AY:
                                DrawLine((int)((fr - 1) / (float)ElrilorPlayer.points * width),
                                (int)((ay[qn, fr - 1] - min) / (max - min) * height),
                                (int)(fr / (float)ElrilorPlayer.points * width),
                                (int)((ay[qn, fr] - min) / (max - min) * height), colors, color);
                                break;
                            case GRAPH_TYPE.AZ:
                                DrawLine((int)((fr - 1) / (float)ElrilorPlayer.points * width),
                                (int)((az[qn, fr - 1] - min) / (max - min) * height),
                                (int)(fr / (float)ElrilorPlayer.points * width),
                                (int)((az[qn, fr] - min) / (max - min) * height), colors, color);
                                break;
                            // Types with no case here draw nothing for this sphere.
                            default:
                                break;
                        }
                    });
                }
            }
        }
        else
        {//mindist繪製
            // Each segment takes its color from its later frame: red when that frame's minimum
            // distance is below SystemSetupHandler.distDynamicMin, and green otherwise.
            Parallel.For(1, ElrilorPlayer.points, fr =>
            {
                Color color;
                if (mindist[fr] < SystemSetupHandler.distDynamicMin)
                    color = Color.red;
                else
                    color = Color.green;
                DrawLine((int)((fr - 1) / (float)ElrilorPlayer.points * width),
                (int)((mindist[fr - 1] - min) / (max - min) * height),
                (int)(fr / (float)ElrilorPlayer.points * width),
                (int)((mindist[fr] - min) / (max - min) * height), colors, color);
            });
        }

        System.DateTime startTime = System.DateTime.Now;
        // Apply uploads the buffer to the GPU; SetPixels alone would not change what is on screen.
        texture.SetPixels(colors);
        texture.Apply();
        double elapse = (System.DateTime.Now - startTime).TotalSeconds;
        Debug.Log("SetPixels elapse:" + elapse.ToString("0.000"));
        // Assigning the new sprite swaps the displayed graph; the previous sprite was already
        // destroyed earlier in this call.
        image.sprite = sprite;
        yield return null;
    }

    /// <summary>
    /// For each frame, finds the smallest distance between the points of any two rows by checking
    /// every unordered pair qn &lt; qn2; 4 rows give 6 pairs per frame. Frames run in parallel, and
    /// each writes only its own slot. With fewer than two rows no pair exists, so every entry stays
    /// float.MaxValue.
    /// </summary>
    public static float[] MinDistance()
    {
        float[] mindist = new float[ElrilorPlayer.points];
        Parallel.For(0, ElrilorPlayer.points, fr =>
        {
            float minDis = float.MaxValue;
            for (int qn = 0; qn < ElrilorPlayer.totals - 1; qn++)
            {
                for (int qn2 = qn + 1; qn2 < ElrilorPlayer.totals; qn2++)
                {
                    // y and z are swapped when the vector is built, which leaves the Euclidean
                    // distance unchanged.
                    Vector3 p1 = new Vector3(ElrilorPlayer.dancestep.x[qn, fr], ElrilorPlayer.dancestep.z[qn, fr], ElrilorPlayer.dancestep.y[qn, fr]);
                    Vector3 p2 = new Vector3(ElrilorPlayer.dancestep.x[qn2, fr], ElrilorPlayer.dancestep.z[qn2, fr], ElrilorPlayer.dancestep.y[qn2, fr]);
                    // mindist[fr] holds each pair's distance for a moment and is overwritten with
                    // the running minimum after the loops.
                    mindist[fr] = Vector3.Distance(p1, p2);
                    if (mindist[fr] < minDis)
                        minDis = mindist[fr];
                }
            }
            mindist[fr] = minDis;
        });
        return mindist;
    }
    /// <summary>
    /// DrawGraph picks a line color from this list by row index modulo six.
    /// </summary>
    private Color[] graphColors = new Color[] { Color.cyan, Color.magenta,
        Color.red , Color.yellow, Color.green, Color.blue};
}
