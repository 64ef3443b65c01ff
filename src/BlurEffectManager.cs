/*
 * Routes a frame through an offscreen texture so that an effect can be drawn over it.
 * TryInitialize creates the capture target, a 256x256 scratch target and the effect. Each frame,
 * BeginCapture sends drawing into the capture target, and ResolveAndPresent copies it back to the
 * screen and layers one or two effect passes on top. Both per-frame calls test the same gate
 * (BlurExtra or EffectEnabled), so they switch render targets in matched pairs. Any failure turns
 * ConfigManager.BlurEnabled off and shows an error notification.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Runtime.CompilerServices;

internal static class BlurEffectManager {
    /// <summary>
    /// Picks additive instead of alpha blending for the EffectEnabled pass only, so that pass adds
    /// onto the plain copy drawn beneath it.
    /// </summary>
    internal static bool UseAdditiveBlend;

    private static Effect blurEffect;

    private static RenderTarget2D scratchTarget;

    /// <summary>
    /// Turns on the pass driven by the fields below. Together with ConfigManager.BlurExtra, it also
    /// decides whether a frame is captured at all.
    /// </summary>
    internal static bool EffectEnabled;

    internal static bool UseAlphaMask;

    internal static float Intensity;

    internal static float PixelSize = 0.004f;

    private static RenderTarget2D captureTarget;

    internal static float Threshold = 0.2f;

    /// <summary>
    /// Multiplies only the EffectEnabled pass; the plain copy and the BlurExtra pass are always
    /// drawn with white.
    /// </summary>
    internal static Color Tint = Color.White;


    internal static void DisposeTargets() {
        if (!ConfigManager.BlurEnabled) return;

        if (captureTarget != null) captureTarget.Dispose();
        // Setting the field to null after disposal lets the null checks in TryInitialize skip a
        // second Dispose.
        captureTarget = null;

        if (scratchTarget != null) scratchTarget.Dispose();
        scratchTarget = null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static bool TryInitialize() {
        // With blur off there is nothing to create, and that counts as success.
        if (!ConfigManager.BlurEnabled) return true;
        // When GameHost.UseOpenGl is set, the effect is switched off with a notice before any target is
        // created.
        if (GameHost.UseOpenGl) {
            ConfigManager.BlurEnabled = false;
            NotificationManager.ShowErrorNotification(Module1.rx<string>(-799729227));
            return false;
        }

        try {
            // Old targets are disposed before they are replaced, so repeated calls don't pile up
            // surfaces. The capture height adds OffsetY, so a 800x600 window with OffsetY 20 gets
            // an 800x620 target.
            if (captureTarget != null) captureTarget.Dispose();
            captureTarget = new RenderTarget2D(GameHost.GraphicsManager.GraphicsDevice, GameHost.WindowWidth, GameHost.WindowHeight + GameHost.OffsetY, 1, SurfaceFormat.Color);
            if (scratchTarget != null) scratchTarget.Dispose();
            scratchTarget = new RenderTarget2D(GameHost.GraphicsManager.GraphicsDevice, 256, 256, 1, SurfaceFormat.Color);
            blurEffect = GameHost.YZm3u3V3wwS0LSLIpa0dQpI.Load<Effect>(Module1.rw<string>(-1327401477));
        } catch {
            // A failure in creating a target or loading the effect turns blur off in the config,
            // so code that checks BlurEnabled stops using it.
            ConfigManager.BlurEnabled = false;
            NotificationManager.ShowErrorNotification(Module1.rw<string>(808400744));
            return false;
        }
        return true;
    }

    internal static void BeginCapture() {
        // This must match the gate in ResolveAndPresent. Otherwise a frame could stay bound to the
        // capture target, or resolve a target that was never set.
        if ((!ConfigManager.BlurExtra && !EffectEnabled)) return;

        GameHost.GraphicsManager.GraphicsDevice.SetRenderTarget(0, captureTarget);
        GameHost.GraphicsManager.GraphicsDevice.Clear(Color.Black);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void ResolveAndPresent() {
        if ((!ConfigManager.BlurExtra && !EffectEnabled)) return;

        try {
            // Ends the capture and returns drawing to the back buffer. The back buffer is cleared,
            // and the captured frame is then copied back unchanged as the base layer.
            GameHost.GraphicsManager.GraphicsDevice.ResolveRenderTarget(0);
            GameHost.GraphicsManager.GraphicsDevice.SetRenderTarget(0, (RenderTarget2D)null);
            GameHost.GraphicsManager.GraphicsDevice.Clear(Color.Black);

            Texture2D captureTexture = captureTarget.GetTexture();

            GameHost.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
            GameHost.SpriteBatch.Draw(captureTexture, new Rectangle(0, 0, GameHost.WindowWidth, GameHost.WindowHeight + GameHost.OffsetY), new Rectangle(0, 0, GameHost.WindowWidth, GameHost.WindowHeight + GameHost.OffsetY), Color.White);
            GameHost.SpriteBatch.End();

            // Both passes share one Begin/End of the effect and its first pass. Each branch sets
            // every parameter it relies on, because both write some of the same keys: one key gets
            // 0 in the first pass and Intensity in the second, and another gets false and then
            // UseAlphaMask.
            EffectPass pass = blurEffect.CurrentTechnique.Passes[0];
            blurEffect.Begin();

            // Uses fixed values that don't depend on the fields, so this pass looks the same
            // whatever they hold.
            if (ConfigManager.BlurExtra) {
                blurEffect.Parameters[Module1.rz<string>(-779067794)].SetValue(0.004f);
                blurEffect.Parameters[Module1.ry<string>(-47496225)].SetValue(0.15f);
                blurEffect.Parameters[Module1.rx<string>(-419525969)].SetValue(false);
                blurEffect.Parameters[Module1.sa<string>(1448523285)].SetValue(0);

                GameHost.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
                pass.Begin();
                GameHost.SpriteBatch.Draw(captureTexture, new Rectangle(0, 0, GameHost.WindowWidth, GameHost.WindowHeight + GameHost.OffsetY), new Rectangle(0, 0, GameHost.WindowWidth, GameHost.WindowHeight + GameHost.OffsetY), Color.White);
                pass.End();
                GameHost.SpriteBatch.End();
            }
            if (EffectEnabled) {
                blurEffect.Parameters[Module1.rw<string>(-142775316)].SetValue(PixelSize);
                blurEffect.Parameters[Module1.rz<string>(-1116673256)].SetValue(Threshold);
                blurEffect.Parameters[Module1.sa<string>(1448523285)].SetValue(Intensity);
                blurEffect.Parameters[Module1.rx<string>(-419525969)].SetValue(UseAlphaMask);
                GameHost.SpriteBatch.Begin(UseAdditiveBlend ? SpriteBlendMode.Additive : SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
                pass.Begin();
                GameHost.SpriteBatch.Draw(captureTexture, new Rectangle(0, 0, GameHost.WindowWidth, GameHost.WindowHeight + GameHost.OffsetY), new Rectangle(0, 0, GameHost.WindowWidth, GameHost.WindowHeight + GameHost.OffsetY), Tint);
                pass.End();
                GameHost.SpriteBatch.End();
            }

            blurEffect.End();
        } catch {
            ConfigManager.BlurEnabled = false;
            NotificationManager.ShowErrorNotification(Module1.rz<string>(-854091230));
        }
    }
}
