using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps screen markers over world targets through the main camera, such as a grenade's marker
/// on the HUD. A marker is dropped when it or its target is gone, or when its time is up.
/// </summary>
public class MarkerManager : MonoBehaviour
{
    private class Marker
    {
        public RectTransform rt;
        public Transform target;
        public Vector3 offset;
        public float maxDistance;
        public float lifetime;
        public bool clampToEdge;
    }

    private List<Marker> markers = new List<Marker>();

    /// <summary>
    /// The marker shows only while the target is within maxDistance of the camera, for lifetime
    /// seconds; off screen it is held at the screen's edge when clampToEdge, else hidden.
    /// </summary>
    public void AddMarker(RectTransform marker, Transform target, Vector3 offset, float maxDistance, float lifetime, bool clampToEdge)
    {
        marker.SetParent(transform);
        markers.Add(new Marker { rt = marker, target = target, offset = offset, maxDistance = maxDistance, lifetime = lifetime, clampToEdge = clampToEdge });
    }

    private void LateUpdate()
    {
        if (markers.Count == 0)
        {
            return;
        }
        Camera cam = Camera.main;
        for (int i = markers.Count - 1; i >= 0; i--)
        {
            Marker m = markers[i];
            m.lifetime -= Time.deltaTime;
            if (!m.rt || !m.target || m.lifetime <= 0)
            {
                if (m.rt) Destroy(m.rt.gameObject);
                markers.RemoveAt(i);
                continue;
            }
            Vector3 world = m.target.position + m.offset;
            Vector3 p = cam.WorldToScreenPoint(world);
            bool onScreen = p.z > 0 && p.x >= 0 && p.x <= Screen.width && p.y >= 0 && p.y <= Screen.height;
            if (!onScreen && m.clampToEdge)
            {
                // Behind the camera the projection is mirrored, so it is flipped back first.
                if (p.z < 0) p = new Vector3(Screen.width - p.x, Screen.height - p.y, p.z);
                p = new Vector3(Mathf.Clamp(p.x, 0, Screen.width), Mathf.Clamp(p.y, 0, Screen.height), p.z);
            }
            m.rt.gameObject.SetActive((onScreen || m.clampToEdge) && Vector3.Distance(world, cam.transform.position) <= m.maxDistance);
            m.rt.anchoredPosition = new Vector2(p.x, p.y);
        }
    }
}
