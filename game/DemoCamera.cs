/*
 * Follows a tagged object with a smoothed chase camera and, in demo mode, draws queued lines over
 * the rendered frame. A coroutine polls once a frame until a target exists. LateUpdate then moves
 * and turns the camera toward an offset chosen by Setting.isDebug, and AddLine fills a list that
 * OnPostRender draws and clears.
 */
using System.Collections.Generic;
using UnityEngine;

public class DemoCamera : MonoBehaviour
{
    private Transform target;
    private Transform tf;

    private Camera cam;

    public GameObject txtMexh;
    public Material lineMaterial;
    private List<Vector3[]> verts = new List<Vector3[]>();
    // Use this for initialization
    private void Start()
    {
        StartCoroutine(GetTarget());
    }

    private System.Collections.IEnumerator GetTarget()
    {
        while (!target)
        {
            // Waiting before each search gives newly spawned objects a frame to appear.
            yield return 0;
            // The second object carrying the tag is followed, or the only one when there is one.
            GameObject[] targetGos = GameObject.FindGameObjectsWithTag("A");
            if (targetGos.Length > 0)
            {
                target = targetGos[Mathf.Clamp(1, 0, targetGos.Length - 1)].GetComponent<Transform>();
            }
        }
        tf = transform;
    }

    private void LateUpdate()
    {
        if (Setting.isDemo)
        {
            txtMexh.SetActive(Setting.isDebug);
        }

        if (!target)
            return;

        Vector3 pos = Vector3.zero;
        if (!Setting.isDebug)
        {
            // The normal view sits 1.6 up, one unit behind and half a unit to the right of the
            // target; the debug view sits 8 up and 6 behind.
            pos = target.position + Vector3.up * 1.6f - target.forward + target.right * 0.5f;
        }
        else
        {
            pos = target.position + Vector3.up * 8f - target.forward * 6;
        }
        // The factor deltaTime*8 is about 0.13 at 60 frames per second, so each frame closes
        // roughly an eighth of the remaining gap.
        tf.position = Vector3.Lerp(tf.position, pos, Time.deltaTime * 8);

        if (!Setting.isDebug)
        {
            tf.eulerAngles = new Vector3(15, Mathf.LerpAngle(tf.eulerAngles.y, target.eulerAngles.y, Time.deltaTime * 8), 0);
        }
        else
        {
            tf.eulerAngles = new Vector3(35, Mathf.LerpAngle(tf.eulerAngles.y, target.eulerAngles.y, Time.deltaTime * 5), 0);
        }
    }

    public void AddLine(Vector3 start, Vector3 end, Vector3 rgb)
    {
        // The third vector carries the line's colour as red, green and blue components.
        verts.Add(new Vector3[] { start, end, rgb });
    }

    private void OnPostRender()
    {
        if (Setting.isDemo && verts != null)
        {
            for (int i = 0; i < verts.Count; i++)
            {
                Vector3 start = camera.WorldToScreenPoint(verts[i][0]);
                Vector3 end = camera.WorldToScreenPoint(verts[i][1]);
                Color color = new Color(verts[i][2].x, verts[i][2].y, verts[i][2].z);
                lineMaterial.SetPass(0);
                GL.PushMatrix();
                GL.LoadOrtho();
                GL.LoadPixelMatrix();
                GL.Begin(GL.LINES);
                GL.Color(color);
                // WorldToScreenPoint gives a negative z for a point behind the camera; multiplying
                // by the sign of z negates that end's x and y.
                GL.Vertex3(Mathf.Sign(start.z) * start.x, Mathf.Sign(start.z) * start.y, 0f);
                GL.Vertex3(Mathf.Sign(end.z) * end.x, Mathf.Sign(end.z) * end.y, 0f);
                GL.End();
                GL.PopMatrix();
            }
            // Every queued line is drawn once in this frame, and the queue is left empty.
            verts.Clear();
        }   
    }
}
