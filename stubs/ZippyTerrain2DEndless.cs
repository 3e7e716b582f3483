// Replacement for the endless 2D terrain asset that the game was made with, not that asset: it lays
// the hills as the points of its object's EdgeCollider2D, ahead of the main camera, and drops what
// lies far behind. No mesh, no rendering.
using System.Collections.Generic;
using UnityEngine;

public class ZippyTerrain2DEndless : MonoBehaviour
{
    const float startX = -16f;
    const float step = 2f;

    EdgeCollider2D edge;

    void Awake()
    {
        edge = GetComponent<EdgeCollider2D>();
        initPlacesForStart();
    }

    void Update()
    {
        float cameraX = Camera.main.transform.position.x;
        lay(System.MathF.Max(startX, cameraX - 60f), cameraX + 400f);
    }

    /// <summary>
    /// Lays the ground as it stood at load; the hills depend on x alone, so they come back the same.
    /// </summary>
    public void initPlacesForStart()
    {
        lay(startX, startX + 460f);
    }

    void lay(float from, float to)
    {
        var points = new List<Vector2>();
        for (float x = System.MathF.Floor(from / step) * step; x <= to; x += step)
        {
            points.Add(new Vector2(x, heightAt(x)));
        }
        edge.points = points.ToArray();
    }

    /// <summary>
    /// A flat first stretch just under the rider's start, then hills that fall on the whole: uphill up
    /// to 14 degrees, downhill up to 37.
    /// </summary>
    static float heightAt(float x)
    {
        float u = System.MathF.Max(x - 40f, 0f);
        return 194f - 0.25f * u + 12.5f * (System.MathF.Cos(u / 25f) - 1f);
    }
}
