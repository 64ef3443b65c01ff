/*
 * Builds an animated line graph from a score's HP history and reveals it progressively over time.
 * The constructor thins the points, maps them into the rectangle scaled by the window ratio and
 * offset, and stores coloured segments plus their summed length. Draw then shows the fraction of
 * that total length that matches the elapsed share of the duration.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

internal class TrailAnimator
{
    private Score score;

    private int startTime;

    private int duration;

    private List<Segment> segments = new List<Segment>();

    private List<Segment> visibleSegments = new List<Segment>();

    private double totalLength;

    internal bool Finished;

    internal TrailAnimator(int a, int b, Score e, FloatRectangle h)
    {
        score = e;
        startTime = a;
        duration = b;
        if (e.HpGraph != null && e.HpGraph.Count > 0)
        {
            float firstX = e.HpGraph[0].X;
            float lastX = e.HpGraph[e.HpGraph.Count - 1].X;
            float scale = (float)h.Width / (lastX - firstX);
            List<Vector2> list = new List<Vector2>();
            list.AddRange(e.HpGraph);
            // Each pass removes every second point, counting down from the last, so 250 points
            // become 125 and then 62.
            while (list.Count > 100)
            {
                for (int index = list.Count - 1; index >= 0 && index < list.Count; index -= 2)
                {
                    list.RemoveAt(index);
                }
            }
            Vector2[] points = list.ToArray();
            for (int i = 0; i < points.Length; i++)
            {
                points[i].X = GameHost.WindowRatio * ((points[i].X - firstX) * scale + (float)h.X) + GameHost.OffsetX;
                // Taken before Y is converted, so each segment is coloured by its end point:
                // YellowGreen above 0.5, Red otherwise.
                bool isHigh = points[i].Y > 0.5;
                // Y is flipped so that higher values sit nearer the rectangle's top edge.
                points[i].Y = GameHost.WindowRatio * ((1f - points[i].Y) * (float)h.Height + (float)h.Y);
                if (i > 0)
                {
                    Segment segment = new Segment(points[i - 1], points[i], 1f, (!isHigh) ? Color.Red : Color.YellowGreen);
                    segments.Add(segment);
                    totalLength += segment.LineLength;
                }
            }
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal void Draw()
    {
        int elapsed = GameHost.Time - startTime;
        if (segments.Count > 0)
        {
            // After the last segment is reached and the duration has passed, the list is not
            // rebuilt and the last full trail stays on screen.
            if (elapsed <= duration || !Finished)
            {
                visibleSegments.Clear();
                // With a total length of 300, a duration of 1000 and 500 elapsed, 150 units of
                // length are shown.
                double remaining = totalLength * Math.Min(duration, (float)elapsed / (float)duration);
                int i = 0;
                while (true)
                {
                    // The first segment not shorter than the remaining length is cut at that
                    // length along its own direction.
                    if (!((double)segments[i].LineLength < remaining))
                    {
                        List<Segment> list = visibleSegments;
                        Vector2 start = segments[i].StartPosition;
                        list.Add(new Segment(start, start + Vector2.Normalize(segments[i].EndPosition - segments[i].StartPosition) * (float)remaining, 0f, segments[i].ColourOuter));
                        break;
                    }
                    visibleSegments.Add(segments[i]);
                    remaining -= segments[i++].LineLength;
                    if (i == segments.Count)
                    {
                        break;
                    }
                }
                if (i == segments.Count)
                {
                    Finished = true;
                }
            }
        }
        if (visibleSegments.Count >= 1)
        {
            GameHost.Renderer.DrawSegments(visibleSegments, 2f, Color.Green, 0f, Module1.rx<string>(135365442), true);
        }
    }
}
