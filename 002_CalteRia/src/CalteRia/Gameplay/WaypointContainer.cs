/*
 * Holds an ordered polyline of waypoints. On Init it precomputes each segment's length, direction
 * and the share of total length it covers, which lets GetPosAtRatio map a 0–1 ratio to a point.
 * The closest-point queries project a position onto each segment and keep the nearest result.
 * GetClosestPos also returns that point's ratio along the path. Init must run again after
 * Waypoints change, because the ratio code reads the cached segment list and Length.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using CalteRia.Graphics;
using CalteRia.GameObject;
using CalteRia.System.Attributes;
using Paris;
using System;

namespace CalteRia.Gameplay;

[DirectInstance]
public class WaypointContainer : GameObject2d
{
    /// <summary>
    /// One entry per consecutive waypoint pair after Init, so Waypoints.Count - 1 entries.
    /// </summary>
    private List<WaypointSegmentInfo> _segmentInfo = new();

    /// <summary>
    /// StartRatio and EndRatio are fractions of the total path length; segment i runs from
    /// Waypoints[i] along Direction for Length units.
    /// </summary>
    public class WaypointSegmentInfo
    {
        public float StartRatio;
        public float EndRatio;
        public float Length;
        public Vector2 Direction;
    }

    [Category("Instance"), Description("Waypoint list"), GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance,GameObjectAttributes.CopyPastePolicies.Excluded)]
    public List<WaypointInfo> Waypoints { get; set; } = new();

    public float Length { get; private set; } = 0.0f;

    public List<WaypointSegmentInfo> SegmentInfo => _segmentInfo;

    public override string GetEditorTexture()
    {
        return "Editor\\Objects\\WaypointContainer";
    }

    public override void Init()
    {
        base.Init();
        _segmentInfo.Clear();
        Length = 0.0f;
        // First pass: length and unit direction of each segment, summing the total path Length.
        for (int i = 1; i < Waypoints.Count; i++)
        {
            var prev = Waypoints[i - 1].Position;
            var cur = Waypoints[i].Position;
            var diff = cur - prev;
            Length += diff.Length();
            var info = new WaypointSegmentInfo();
            info.Length = diff.Length();
            info.Direction = ParisMath.NormalizedOrZero(diff);
            _segmentInfo.Add(info);
        }
        // Second pass chains the ranges: waypoints (0,0),(30,0),(30,10) give lengths 30 and 10,
        // Length 40, ranges 0–0.75 and 0.75–1.
        for (int i = 0; i < Waypoints.Count - 1; i++)
        {
            if (i == 0)
            {
                _segmentInfo[i].StartRatio = 0.0f;
            }
            else
            {
                var prevInfo = _segmentInfo[i - 1];
                _segmentInfo[i].StartRatio = prevInfo.EndRatio;
            }
            _segmentInfo[i].EndRatio = _segmentInfo[i].StartRatio + _segmentInfo[i].Length / Length;
            // The last segment is pinned to 1 so float rounding cannot leave ratio 1 outside every
            // range.
            if (i == Waypoints.Count - 2)
                _segmentInfo[i].EndRatio = 1.0f;
        }
    }

    /// <summary>
    /// Scans segments backwards from the path's end and returns the closest point; newWpt is the
    /// start waypoint of the winning segment, and with fewer than two waypoints the result is
    /// Vector2.Zero with newWpt null.
    /// </summary>
    public Vector2 GetClosestPosWithBackupLimit(Vector2 pos, WaypointInfo currentWpt, out WaypointInfo newWpt)
    {
        Vector2 result = Vector2.Zero;
        float dist = float.MaxValue;
        var foundCurrentWpt = false;
        newWpt = null;
        for (int i = Waypoints.Count - 1; i > 0 && !foundCurrentWpt; i--)
        {
            var a = Waypoints[i - 1].Position;
            var b = Waypoints[i].Position;
            var ab = b - a;
            var ap = pos - a;

            // Projection parameter along the segment: 0 at a, 1 at b, outside that range beyond
            // the ends.
            var proj = Vector2.Dot(ap, ab) / Vector2.Dot(ab, ab);
            // Once pos lies past the start of currentWpt's segment, that segment is still measured
            // but the loop then stops, so segments before the current waypoint are not considered.
            if (Waypoints[i - 1] == currentWpt && proj > 0.0f) foundCurrentWpt = true;
            proj = ParisMath.Clamp(proj, 0.0f, 1.0f);
            var proj_p = proj * ab;
            var closest_p = a + proj_p;
            var l = (pos - closest_p).LengthSquared();
            if (l < dist)
            {
                newWpt = Waypoints[i - 1];
                result = closest_p;
                dist = l;
            }
        }
        return result;
    }

    public Vector2 GetPosAtRatio(float ratio)
    {
        // Example with the path above: ratio 0.875 falls in 0.75–1, (0.125/0.25)·10 = 5 units up
        // from (30,0), giving (30,5); with no segments the result is Vector2.Zero.
        var r_clamped = ParisMath.Clamp(ratio, 0.0f, 1.0f);
        for (int i = 0; i < Waypoints.Count - 1; i++)
        {
            var segment = _segmentInfo[i];
            if (r_clamped >= segment.StartRatio && r_clamped <= segment.EndRatio)
            {
                var offsetInRange = r_clamped - segment.StartRatio;
                var rangeLength = segment.EndRatio - segment.StartRatio;
                var posOffset = (offsetInRange / rangeLength) * segment.Length;
                return (segment.Direction * posOffset) + Waypoints[i].Position;
            }
        }
        return Vector2.Zero;
    }

    public Vector2 GetClosestPos(Vector2 pos)
    {
        float dummy = 0.0f;
        // Perpendicular projection with the ratio discarded.
        return GetClosestPos(pos, false, out dummy);
    }

    public Vector2 GetClosestPos(Vector2 pos,bool flatProjection, out float ratio)
    {
        ratio = 0.0f;
        var foundPos = false;
        Vector2 result = Vector2.Zero;
        float dist = float.MaxValue;
        float offsetFromStart = 0.0f;
        float totalLength = 0.0f;
        for (int i = 1; i < Waypoints.Count; i++)
        {
            var a = Waypoints[i - 1].Position;
            var b = Waypoints[i].Position;
            var ab = b - a;
            var abLength = ab.Length();
            // Perpendicular mode accepts a segment only when the projection lies between its start
            // and 5% past its end, then clamps; without any accepted segment the ratio becomes
            // float.MinValue.
            if (!flatProjection)
            {
                var ap = pos - a;

                var proj = Vector2.Dot(ap, ab) / Vector2.Dot(ab, ab);
                if (proj >= 0.0f && proj <= 1.05f)
                {
                    proj = ParisMath.Clamp(proj, 0.0f, 1.0f);
                    var proj_p = proj * ab;
                    var closest_p = a + proj_p;
                    var l = (pos - closest_p).LengthSquared();
                    if (l < dist)
                    {
                        result = closest_p;
                        dist = l;
                        offsetFromStart = totalLength + abLength * proj;
                        foundPos = true;
                    }
                }
            }
            else
            {
                Vector2 norm = ab;
                norm.Normalize();
                float t = 0.0f;
                // Flat mode solves along the segment's dominant axis only: for (0,0)–(30,10) and
                // pos (15,100), t = 15/30 = 0.5, giving (15,5).
                if (Math.Abs(norm.X) > Math.Abs(norm.Y))
                {
                    t = (pos.X - a.X) / ab.X;
                }
                else
                    t = (pos.Y - a.Y) / ab.Y;

                t = ParisMath.Clamp(t, 0.0f, 1.0f);

                var closest_p = a + ab * t;
                var l = (pos - closest_p).LengthSquared();
                if (l < dist)
                {
                    result = closest_p;
                    dist = l;
                    offsetFromStart = totalLength + abLength * t;
                    foundPos = true;
                }
            }
            // Running distance to the next segment's start, so offsetFromStart is distance along
            // the whole path and divides by Length into a ratio.
            totalLength += abLength;
        }
        if (!foundPos)
            ratio = float.MinValue;
        else
            ratio = offsetFromStart / Length;
        return result;
    }

    public override void Render()
    {
        base.Render();
    }

    /// <summary>
    /// Debug drawing of the path: red lines between waypoints, a green dot and 5-unit circle at
    /// each; the editor draws the same only while selected.
    /// </summary>
    public override void RenderDebug()
    {
        base.RenderDebug();
        var renderer = Renderer.Singleton;
        Vector2? prev = null;
        foreach (var wpt in Waypoints)
        {
            if (prev.HasValue)
                renderer.DrawLine(prev.Value, wpt.Position, Color.Red);
            renderer.DrawDot(wpt.Position, Color.Green);
            renderer.DrawCircle(wpt.Position, 5.0f, Color.Green);
            prev = wpt.Position;
        }
    }

    public override void RenderEditor()
    {
        base.RenderEditor();
        if (Selected)
        {
            var renderer = Renderer.Singleton;
            Vector2? prev = null;
            foreach (var wpt in Waypoints)
            {
                if (prev.HasValue)
                    renderer.DrawLine(prev.Value, wpt.Position, Color.Red);
                renderer.DrawDot(wpt.Position, Color.Green);
                renderer.DrawCircle(wpt.Position, 5.0f, Color.Green);
                prev = wpt.Position;
            }
        }
    }
}
