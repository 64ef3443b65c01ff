/*
 * Static drawing helpers that sample Bezier curves by repeated linear interpolation, convert and
 * multiply XNA colors, and flatten an XNA matrix into a float array.
 */
using System.Drawing;
using Microsoft.Xna.Framework;

internal class GraphicsHelpers
{
  /// <summary>
  /// Samples 50 times as many steps as there are control points, with t running from 0 to 1
  /// inclusive, so the last point equals the last control point; for example, 3 control points give
  /// 151 points spaced by t = 1/150.
  /// </summary>
  internal static System.Collections.Generic.List<Vector2> BezierPointsInclusive(
    System.Collections.Generic.List<Vector2> l)
  {
    int count = l.Count;
    Vector2[] vector2Array = new Vector2[count];
    System.Collections.Generic.List<Vector2> vector2List = new System.Collections.Generic.List<Vector2>();
    int num1 = 50 * count;
    for (int index1 = 0; index1 <= num1; ++index1)
    {
      // The working array is reseeded for every sample because the interpolation below overwrites
      // it in place.
      for (int index2 = 0; index2 < count; ++index2)
        vector2Array[index2] = l[index2];
      for (int index2 = 0; index2 < count; ++index2)
      {
        // Each pass blends neighbours and leaves one fewer active point, so after the passes index
        // 0 holds the curve point for this t.
        for (int index3 = 0; index3 < count - index2 - 1; ++index3)
          Vector2.Lerp(ref vector2Array[index3], ref vector2Array[index3 + 1], (float) index1 / (float) num1, out vector2Array[index3]);
      }
      vector2List.Add(vector2Array[0]);
    }
    return vector2List;
  }

  /// <summary>
  /// This is the same as the inclusive version, except that t stops one step short of 1, so 3
  /// control points give 150 points and the end point is left out; an empty list returns an empty
  /// list.
  /// </summary>
  internal static System.Collections.Generic.List<Vector2> BezierPoints(System.Collections.Generic.List<Vector2> l)
  {
    int count = l.Count;
    Vector2[] vector2Array = new Vector2[count];
    System.Collections.Generic.List<Vector2> vector2List = new System.Collections.Generic.List<Vector2>();
    int num1 = 50 * count;
    for (int index1 = 0; index1 < num1; ++index1)
    {
      for (int index2 = 0; index2 < count; ++index2)
        vector2Array[index2] = l[index2];
      for (int index2 = 0; index2 < count; ++index2)
      {
        for (int index3 = 0; index3 < count - index2 - 1; ++index3)
          Vector2.Lerp(ref vector2Array[index3], ref vector2Array[index3 + 1], (float) index1 / (float) num1, out vector2Array[index3]);
      }
      vector2List.Add(vector2Array[0]);
    }
    return vector2List;
  }

  internal static int AbsoluteValue(int m) => m >= 0 ? m : -m;

  internal static System.Drawing.Color ToDrawingColor(
    Microsoft.Xna.Framework.Graphics.Color color)
  {
    return System.Drawing.Color.FromArgb((int) color.A, (int) color.R, (int) color.G, (int) color.B);
  }

  internal static Microsoft.Xna.Framework.Graphics.Color MultiplyColors(
    Microsoft.Xna.Framework.Graphics.Color color1,
    Microsoft.Xna.Framework.Graphics.Color color2)
  {
    // Channels are treated as fractions of 255 and integer division truncates; for example, 128
    // and 128 give 16384 / 255 = 64.
    return new Microsoft.Xna.Framework.Graphics.Color((byte) ((int) color1.R * (int) color2.R / (int) byte.MaxValue), (byte) ((int) color1.G * (int) color2.G / (int) byte.MaxValue), (byte) ((int) color1.B * (int) color2.B / (int) byte.MaxValue), (byte) ((int) color1.A * (int) color2.A / (int) byte.MaxValue));
  }

  internal static float[] MatrixToArray(Microsoft.Xna.Framework.Matrix matrix)
  {
    // Entries are written row by row, from M11 through M44.
    return new float[16]
    {
      matrix.M11,
      matrix.M12,
      matrix.M13,
      matrix.M14,
      matrix.M21,
      matrix.M22,
      matrix.M23,
      matrix.M24,
      matrix.M31,
      matrix.M32,
      matrix.M33,
      matrix.M34,
      matrix.M41,
      matrix.M42,
      matrix.M43,
      matrix.M44
    };
  }
}
