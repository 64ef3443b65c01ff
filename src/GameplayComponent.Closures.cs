/*
 * Small holder classes nested in GameplayComponent that carry captured values for later callbacks.
 * Two of them hold a pair of Transformation values and append both to a sprite's transformations
 * list. SlotCapture holds an owner and a slot index and forwards the index to the owner's enu
 * method. The fields must be assigned before the methods run.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using Point = Microsoft.Xna.Framework.Point;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using VectorTwo = Microsoft.Xna.Framework.Vector2;

internal partial class GameplayComponent : DrawableGameComponent
{
    private sealed partial class FadeTransforms
    {
        public Transformation First;

        public Transformation Second;

        /// <summary>
        /// Appends First before Second, so the sprite sees them in that order; calling it twice
        /// adds the pair again.
        /// </summary>
        internal void AddPairTo(AnimatedSprite2 a)
        {
            a.transformations.Add(this.First);
            a.transformations.Add(this.Second);
        }
    }

    private sealed class SlotCapture
    {
        public GameplayComponent Owner;

        public int SlotIndex;

        public SlotCapture()
        {
        }

        /// <summary>
        /// Owner must be assigned first, or this throws a NullReferenceException.
        /// </summary>
        internal void InvokeSlotChange()
        {
            this.Owner.enu(this.SlotIndex);
        }
    }

    private sealed class PairCapture
    {
        public Transformation First;

        public Transformation Second;

        public PairCapture()
        {
        }

        /// <summary>
        /// Same steps as FadeTransforms.AddPairTo.
        /// </summary>
        internal void AddPairToList(AnimatedSprite2 a)
        {
            a.transformations.Add(this.First);
            a.transformations.Add(this.Second);
        }
    }
}
