/*
 * Transforms the editor's selected hit objects (rotation, scaling, vertical flipping) and builds a
 * ring of new hit circles spaced by slider velocity. Rotate, scale and flip share one pattern:
 * compute a new position for each selected object, and for sliders also move every curve point,
 * then the start circle and position, then rebuild the curve. GetCenter picks the pivot for
 * rotation and scaling, and GetMaxScale reports how far the selection can grow inside a 512 by 384
 * field. CalculateSpokeCount and ArrangeInCircle use the same spacing formula, so the count one
 * returns keeps the other's radius within its 180 limit.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.Xna.Framework;

internal partial class ComposeScreen : ScreenBase {
    internal void RotateClockwise() {
        if (SelectedObjects.Count == 0) {
            return;
        }
        // The snapshot is taken before any position changes, so one undo restores the whole
        // rotation.
        Session.CommitEditState();
        Microsoft.Xna.Framework.Vector2 center = new Microsoft.Xna.Framework.Vector2((float)(GameHost.PlayfieldWidth / 2), (float)(GameHost.PlayfieldHeight / 2));
        foreach (HitObject hitObject in SelectedObjects) {
            // Maps each offset from the centre (dx, dy) to (-dy, dx), a quarter turn with no
            // trigonometry; with y pointing down, offset (10, 0) becomes (0, 10), which is a
            // clockwise turn on screen.
            Microsoft.Xna.Framework.Vector2 newPosition = new Microsoft.Xna.Framework.Vector2(-(hitObject.Position.Y - center.Y) + center.X, hitObject.Position.X - center.X + center.Y);
            // Objects whose Type has bit value 2 set are cast to SliderObject; their curve points
            // have to move with them or the body would stay where it was.
            if (((int)hitObject.Type & 2) > 0) {
                SliderObject slider = (SliderObject)hitObject;
                for (int i = 0; i < slider.CurvePoints.Count; i++) {
                    slider.CurvePoints[i] = new Microsoft.Xna.Framework.Vector2(-(slider.CurvePoints[i].Y - center.Y) + center.X, slider.CurvePoints[i].X - center.X + center.Y);
                }

                slider.StartCircle.SetPosition(newPosition);
                slider.Position = newPosition;
                // Runs after the curve points and start position change, so the rebuilt curve uses
                // the new geometry.
                slider.RecalculateCurve(true);
            }
            else {
                hitObject.SetPosition(newPosition);
            }
        }
    }

    internal void RotateBy(int angle, bool useScreenCenter) {
        if (SelectedObjects.Count == 0) {
            return;
        }

        // The pivot is either the playfield centre or the average position of the selection; the
        // empty check above keeps GetCenter from dividing by zero.
        Microsoft.Xna.Framework.Vector2 center = GetCenter(useScreenCenter);
        foreach (HitObject hitObject in SelectedObjects) {
            Microsoft.Xna.Framework.Vector2 newPosition = RotatePoint(hitObject.Position, center, angle);
            if (((int)hitObject.Type & 2) > 0) {
                SliderObject slider = (SliderObject)hitObject;
                for (int i = 0; i < slider.CurvePoints.Count; i++) {
                    slider.CurvePoints[i] = RotatePoint(slider.CurvePoints[i], center, angle);
                }

                slider.StartCircle.SetPosition(newPosition);
                slider.Position = newPosition;
                slider.RecalculateCurve(true);
            }
            else {
                hitObject.SetPosition(newPosition);
            }
        }
    }

    /// <summary>
    /// Negating the angle and then applying the matrix [cos, sin; -sin, cos] works out to x' = x
    /// cos d - y sin d, y' = x sin d + y cos d about the origin; for d = 90 an offset of (1, 0)
    /// becomes (0, 1), a clockwise turn on the y-down screen, matching RotateClockwise.
    /// </summary>
    private static Microsoft.Xna.Framework.Vector2 RotatePoint(Microsoft.Xna.Framework.Vector2 va, Microsoft.Xna.Framework.Vector2 origin, int degrees) {
        degrees = -degrees;
        va.X -= origin.X;
        va.Y -= origin.Y;
        Microsoft.Xna.Framework.Vector2 vb;
        vb.X = (float)(va.X * System.Math.Cos(degrees / 180f * System.Math.PI) + va.Y * System.Math.Sin(degrees / 180f * System.Math.PI));
        vb.Y = (float)(va.X * -System.Math.Sin(degrees / 180f * System.Math.PI) + va.Y * System.Math.Cos(degrees / 180f * System.Math.PI));
        vb.X += origin.X;
        vb.Y += origin.Y;
        return vb;
    }
    /// <summary>
    /// Each axis is scaled on its own about the pivot, so a scale of (2, 1) stretches only
    /// horizontally.
    /// </summary>
    internal void ScaleBy(Microsoft.Xna.Framework.Vector2 scale, bool useScreenCenter) {
        if (SelectedObjects.Count == 0) {
            return;
        }

        Microsoft.Xna.Framework.Vector2 center = GetCenter(useScreenCenter);
        foreach (HitObject hitObject in SelectedObjects) {
            Microsoft.Xna.Framework.Vector2 newPosition = LerpComponents(hitObject.Position, center, scale);
            if (((int)hitObject.Type & 2) > 0) {
                SliderObject slider = (SliderObject)hitObject;
                for (int i = 0; i < slider.CurvePoints.Count; i++) {
                    slider.CurvePoints[i] = LerpComponents(slider.CurvePoints[i], center, scale);
                }
                slider.StartCircle.SetPosition(newPosition);
                slider.Position = newPosition;
                // Sliders are rebuilt here with ComputeCurve(true, true), not RecalculateCurve as
                // in the rotate and flip paths.
                slider.ComputeCurve(true, true);
            }
            else {
                hitObject.SetPosition(newPosition);
            }
        }
    }

    /// <summary>
    /// The distance between neighbouring circles is singleRev = velocity × spacing × beat length /
    /// rate / 1000. A regular n-gon whose side is singleRev has radius singleRev / (2 sin(π/n)).
    /// Requiring radius ≤ 180 gives n ≤ π / asin(singleRev / 360), and the floor of that is
    /// returned. For singleRev 100: asin(0.2778) ≈ 0.2815, so the result is 11.
    /// </summary>
    internal int CalculateSpokeCount(double spacing) {
        int itime = Session.GetCurrentTime();
        // One beat at the current time divided by the saved rate; ArrangeInCircle also uses this
        // as the time step between circles.
        double spdMultiplier = AudioEngine.BeatLengthAt(itime, false) / Session.SavedRate;
        double singleRev = BeatmapData.SliderVelocityAt(Clock<int>.Read(AudioEngine.CurrentTime)) * spacing * spdMultiplier / 1000;

        return (int) Math.Floor(MathHelper.Pi / Math.Asin(singleRev / 180 / 2));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal bool ArrangeInCircle(int sides, int repeats, double angleOffset, double spacing) {
        // Fewer than three sides gives no polygon, so nothing changes and false is returned.
        if (sides < 3) {
            return false;
        }
        int itime = Session.GetCurrentTime();
        double spdMultiplier = AudioEngine.BeatLengthAt(itime, false) / Session.SavedRate;
        double singleRev = BeatmapData.SliderVelocityAt(Clock<int>.Read(AudioEngine.CurrentTime)) * spacing * spdMultiplier / 1000;
        // Circumradius of a regular polygon with side singleRev. For example, singleRev 100 and 6
        // sides gives 100 / (2 × 0.5) = 100.
        double radius = singleRev / (2 * Math.Sin(MathHelper.Pi / sides));
        if (radius > 180) {
            NotificationManager.ShowMessageBox("Circle too large!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return false;
        }
        // The snapshot is taken before the selection is removed, so an undo brings it back.
        Session.CommitEditState();
        if (SelectedObjects.Count != 0) {
            Timeline.Remove(SelectedObjects.ToArray ());
            SelectedObjects.Clear ();
        }
        bool firstObject = true;
        for (int i = 1; i <= sides * repeats; i++) {
            // The loop starts at i = 1, so the first circle sits at angle 2π/sides + angleOffset
            // (in radians) around the fixed point (256, 192). With repeats above 1 the ring is
            // walked again over the same positions at later times.
            Microsoft.Xna.Framework.Vector2 vec = new Microsoft.Xna.Framework.Vector2((float)(radius * Math.Cos(MathHelper.TwoPi / sides * i + angleOffset) + 256), (float)(radius * Math.Sin(MathHelper.TwoPi / sides * i + angleOffset) + 192));
            HitCircle singleHitObject = new HitCircle(vec,
                                        itime,
                                        HasLaterObject(),
                    HitSoundEnabled [HitObjectFlags2.Whistle],
                    HitSoundEnabled [HitObjectFlags2.Finish],
                    HitSoundEnabled [HitObjectFlags2.Clap],
                            0);
            // Only the first circle of the ring can carry the new-combo flag.
            if (firstObject && HitSoundEnabled [HitObjectFlags2.NewCombo ])
                singleHitObject.NewCombo = true;
            firstObject = false;
            Timeline.Add(singleHitObject);
            AddObject(singleHitObject);
            // Each following circle is placed one rate-adjusted beat later, snapped back onto the
            // editor grid.
            itime = Session.ObjectToolPanel.SnapTimeToGrid(itime + spdMultiplier);
        }
        // The new circles were appended in time order, but the timeline is re-sorted so that they
        // take their place among existing objects.
        Timeline.Sort(true);
        return true;
    }


    private static Microsoft.Xna.Framework.Vector2 Lerp(Microsoft.Xna.Framework.Vector2 value, Microsoft.Xna.Framework.Vector2 origin, float amount) {
        // Uniform version of LerpComponents: origin + amount × (value - origin).
        return amount * value + (1 - amount) * origin;
    }
    private static Microsoft.Xna.Framework.Vector2 LerpComponents(Microsoft.Xna.Framework.Vector2 value, Microsoft.Xna.Framework.Vector2 origin, Microsoft.Xna.Framework.Vector2 amount) {
        // Per-axis scaling about origin; origin (256, 192), value (356, 192), amount (2, 1) gives
        // (456, 192).
        return new Microsoft.Xna.Framework.Vector2(amount.X * value.X + (1 - amount.X) * origin.X,
                                                               amount.Y * value.Y + (1 - amount.Y) * origin.Y);
    }

    private Microsoft.Xna.Framework.Vector2 GetCenter(bool useScreenCenter) {
        if (useScreenCenter) {
            return new Microsoft.Xna.Framework.Vector2((float)(GameHost.PlayfieldWidth / 2), (float)(GameHost.PlayfieldHeight / 2));
        } else {
            Microsoft.Xna.Framework.Vector2 sum = Microsoft.Xna.Framework.Vector2.Zero;
            foreach (HitObject hitObject in SelectedObjects) {
                sum += hitObject.Position;
            }
            // Dividing by the count turns the sum into the mean position; callers check for an
            // empty selection first.
            sum.X /= SelectedObjects.Count;
            sum.Y /= SelectedObjects.Count;
            return sum;
        }
    }

    /// <summary>
    /// The bounding box starts at the pivot, so left and up are never positive and right and down
    /// are never negative. Slider end positions are included as well. Each side yields the factor
    /// that would push it to the field edge. For example, pivot x 256 with objects from 156 to 306
    /// gives left -100 and right 50, so scaleLeft is 2.56, scaleRight is 5.12, and the smaller
    /// value wins.
    /// </summary>
    internal float GetMaxScale(bool useScreenCenter) {
        if (SelectedObjects.Count == 0) {
            return -1;
        }

        Microsoft.Xna.Framework.Vector2 center = GetCenter(useScreenCenter);
        float left = center.X;
        float up = center.Y;
        float right = center.X;
        float down = center.Y;

        foreach (HitObject hitObject in SelectedObjects) {
            left = Math.Min(hitObject.Position.X, left);
            up = Math.Min(hitObject.Position.Y, up);
            right = Math.Max(hitObject.Position.X, right);
            down = Math.Max(hitObject.Position.Y, down);

            if (((int)hitObject.Type & 2) > 0) {
                SliderObject slider = (SliderObject)hitObject;
                left = Math.Min(slider.EndPosition.X, left);
                up = Math.Min(slider.EndPosition.Y, up);
                right = Math.Max(slider.EndPosition.X, right);
                down = Math.Max(slider.EndPosition.Y, down);
            }
        }

        left -= center.X;
        up -= center.Y;
        right -= center.X;
        down -= center.Y;

        float scaleLeft = -center.X / left;
        float scaleUp = -center.Y / up;
        // A zero extent would divide by zero, so that side borrows the opposite side's factor
        // instead.
        float scaleRight = right == 0 ? scaleLeft : (512f - center.X) / right;
        float scaleDown = down == 0 ? scaleUp : (384f - center.Y) / down;
        if (left == 0) {
            scaleLeft = scaleRight;
        }
        if (up == 0) {
            scaleUp = scaleDown;
        }
        // -1 signals that no scale applies: either nothing is selected or every point lies on the
        // pivot.
        if (left == 0 && right == 0 && up == 0 && down == 0) {
            return -1;
        } else if (left == 0 && right == 0) {
            return Math.Min(scaleUp, scaleDown);
        } else if (up == 0 && down == 0) {
            return Math.Min(scaleLeft, scaleRight);
        } else {
            return Math.Min(Math.Min(scaleLeft, scaleRight), Math.Min(scaleUp, scaleDown));
        }
    }

    internal void FlipVertical() {
        if (SelectedObjects.Count == 0) {
            return;
        }
        Session.CommitEditState();
        foreach (HitObject hitObject in SelectedObjects) {
            if (((int)hitObject.Type & 2) > 0) {
                SliderObject slider = (SliderObject)hitObject;
                for (int i = 0; i < slider.CurvePoints.Count; i++) {
                    // Mirrors each y across the playfield height; x stays the same.
                    slider.CurvePoints[i] = new Microsoft.Xna.Framework.Vector2(slider.CurvePoints[i].X, GameHost.PlayfieldHeight - slider.CurvePoints[i].Y);
                }

                slider.StartCircle.SetPosition(new Microsoft.Xna.Framework.Vector2(hitObject.Position.X, GameHost.PlayfieldHeight - hitObject.Position.Y));
                slider.Position = new Microsoft.Xna.Framework.Vector2(hitObject.Position.X, GameHost.PlayfieldHeight - hitObject.Position.Y);
                slider.RecalculateCurve(true);
            }
            else {
                hitObject.SetPosition(new Microsoft.Xna.Framework.Vector2(hitObject.Position.X, GameHost.PlayfieldHeight - hitObject.Position.Y));
            }
        }
    }

    internal void ClearSliders() {
        ResetSliderState(SelectedObjects);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ResetSliderState(System.Collections.Generic.List<HitObject> objects) {
        // Sliders also lose their per-node samples, and every object, sliders included, ends up
        // with no hit sound.
        foreach (HitObject hitObject in objects) {
            var sslider = hitObject as SliderObject;
            if (sslider != null) {
                sslider.ClearSamples();
            }

            hitObject.SoundType = osu.GameplayElements.HitObjects.HitObjectSoundType.None;
        }
    }

    private bool HasLaterObject() {
        // Finds the last object that ends before the current audio time, skipping the active
        // object, and reports whether that object is a HoldObjectBase.
        return Timeline.HitObjects.FindLast((HitObject p) => {
            return p.EndTime < Clock<int>.Read(AudioEngine.CurrentTime) && p != ActiveObject;
        }
        ) is HoldObjectBase;
    }
}
