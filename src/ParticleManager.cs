/*
 * Keeps a list of AnimatedSprite2 particles and moves them on each update. Scale serves as a
 * velocity that gains downward speed, flips horizontally at the side edges, and particles are
 * dropped once expired.
 */
using System.Collections.Generic;

internal class ParticleManager {
    internal List<AnimatedSprite2> particles = new List<AnimatedSprite2>();

    internal ParticleManager() {
    }

    internal void AddParticle(AnimatedSprite2 sprite) {
        particles.Add(sprite);
    }

    internal void UpdateParticles() {
        // Walks backwards so RemoveAt does not skip the next element.
        for(int i = particles.Count - 1; i >= 0; i--) {
            AnimatedSprite2 sprite = particles[i];
            // A particle expires when its timeline is empty or past its end, and its flag is unset
            // or it sits below y 500.
            bool expired = (sprite.transformations.Count == 0 || sprite.transformations[sprite.transformations.Count - 1].EndTime < SpriteManager3.GetDepth(sprite)) && (!sprite.isFinishedFlag || sprite.Position.Y > 500f);
            bool notStarted = sprite.transformations.Count > 0 && sprite.transformations[0].StartTime > SpriteManager3.GetDepth(sprite);
            bool paused = sprite.Origin == RestartTarget.Audio && AudioEngine.IsPaused;
            // Particles that have not started or are paused are kept but not moved.
            if((expired | notStarted | paused)) {
                if(expired) {
                    particles.RemoveAt(i);
                }
            } else {
                // With Lifetime 50 over 2 frames, this adds 8*2*1.5 = 24 to the vertical speed.
                sprite.Scale.Y = sprite.Scale.Y + 8f * (float)GameHost.ElapsedFrames * (1f + sprite.Lifetime / 100f);
                sprite.Position = sprite.Position + sprite.Scale * (float)(GameHost.ElapsedTime / 1000d);
                if(sprite.isTransformationEnabled && sprite.LayoutMode == FieldType.Standard && ((sprite.Position.X < 0f && sprite.Scale.X < 0f) || (sprite.Position.X > GameHost.ScaledWidth && sprite.Scale.X > 0f))) {
                    sprite.Scale.X = -sprite.Scale.X;
                }
            }
        }
    }
}
