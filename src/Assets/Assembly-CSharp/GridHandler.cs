/*
 * Draws a reference grid in immediate-mode GL after the camera renders, then calls
 * ElrilorPlayer.OnPostRender every frame whether or not the grid is shown. Start builds the
 * material and an empty Grid object whose transform only supplies the matrix for GL, so it must
 * run before the first OnPostRender. The grid lies flat, or stands upright when the camera faces
 * exactly forward.
 */
using UnityEngine;
using UnityEngine.UI;

public class GridHandler : MonoBehaviour
{
    public Shader shader; //used for drawing lines onscreen (GL)
    private Material material;
    private GameObject gridObject;
    public Camera camera;
    public Toggle GridToggle;

    /// <summary>
    /// Line spacing in world units along each axis.
    /// </summary>
    private int xGridGate = 1;
    private int yGridGate = 1;

    // Start is called before the first frame update
    private void Start()
    {
        material = new Material(shader);
        gridObject = new GameObject("Grid");
    }

    private void OnPostRender()
    {
        if(GridToggle.isOn)
        {
            // Only exact all-zero angles, as the F view sets, turn the grid 90 degrees about x to
            // face the camera.
            if (camera.transform.eulerAngles.x == 0 && camera.transform.eulerAngles.y == 0 && camera.transform.eulerAngles.z == 0)
            {
                gridObject.transform.eulerAngles = new Vector3(90, 0, 0);
            }
            else
            {
                gridObject.transform.eulerAngles = new Vector3(0, 0, 0);
            }

            // A 1000 by 1000 square centred on the origin; with spacing 1 each loop draws 1001
            // lines.
            Vector3 gridMin = new Vector3(-500, 0, -500);
            Vector3 gridMax = new Vector3(500, 0, 500);

            // The material pass must be set before GL calls; PushMatrix and PopMatrix keep the
            // grid's matrix out of later drawing.
            material.SetPass(0);
            GL.PushMatrix();
            GL.MultMatrix(gridObject.transform.localToWorldMatrix);
            
            //draw background
            GL.Begin(GL.QUADS);
            GL.Color(new Color(1, 1, 1, 0.1f));
            GL.Vertex3(gridMin.x, 0, gridMin.z);
            GL.Vertex3(gridMax.x, 0, gridMin.z);
            GL.Vertex3(gridMax.x, 0, gridMax.z);
            GL.Vertex3(gridMin.x, 0, gridMax.z);
            GL.End();
            //draw grid
            for (float i = gridMin.x; i <= gridMax.x; i += xGridGate)
            {
                GL.Begin(GL.LINES);
                // i steps by whole numbers from -500, which floats hold exactly, so this equality
                // hits and the axis line at 0 is drawn red.
                if (i == 0)
                {
                    GL.Color(new Color(1.0f, 0.0f, 0.0f, 0.3f));
                }
                else
                {
                    GL.Color(new Color(0.3f, 0.3f, 0.3f, 0.5f));
                }
                GL.Vertex3(i, 0, gridMin.z);
                GL.Vertex3(i, 0, gridMax.z);
                GL.End();
            }

            for (float i = gridMin.z; i <= gridMax.z; i += yGridGate)
            {
                GL.Begin(GL.LINES);
                if (i == 0)
                {
                    GL.Color(new Color(1.0f, 0.0f, 0.0f, 0.3f));
                }
                else
                {
                    GL.Color(new Color(0.3f, 0.3f, 0.3f, 0.5f));
                }
                GL.Vertex3(gridMin.x, 0, i);
                GL.Vertex3(gridMax.x, 0, i);
                GL.End();
            }

            GL.PopMatrix();
        }
        ElrilorPlayer.OnPostRender();
    }
}
