/*
 * Builds the retry button as two animated sprites anchored bottom-left at (0, 480). The first
 * plays at depth 0.9 in white. The second sits just behind at 0.91, starts almost fully
 * transparent, loops a fade, and calls the retry handler when its animation completes.
 */
using System;
using System.Collections.Generic;
using osu_common.Libraries.NetLib;
using osu.Helpers;
using osu.Audio;
using osu.GameModes;

class MenuButtons
{
    private EventHandler retryHandler;
    internal List<AnimatedSprite2> Buttons = new List<AnimatedSprite2>();

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public MenuButtons(EventHandler retryFunc)
    {
        retryHandler = retryFunc;                       
        AnimatedSprite retryIcon2 = new AnimatedSprite(SkinManager.LoadAnimation(Module1.ry<string>(1711914844), osu_common.SkinSource.Osu | osu_common.SkinSource.Skin, true), FieldType.Standard, Anchor.BottomLeft, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(0, 480), 0.9f, true, Microsoft.Xna.Framework.Graphics.Color.White);
        retryIcon2.Play();
        Buttons.Add(retryIcon2);

        AnimatedSprite retryIcon = new AnimatedSprite(SkinManager.LoadAnimation(Module1.sa<string>(1734199358), osu_common.SkinSource.Osu | osu_common.SkinSource.Skin, true), FieldType.Standard, Anchor.BottomLeft, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(0, 480), 0.91f, true, new Microsoft.Xna.Framework.Graphics.Color(255, 255, 255, 1));
        retryIcon.Play();
        retryIcon.Completed += delegate (object t,EventArgs a) {
            // The handler is optional; it receives this object as sender and null event arguments.
            if (retryHandler != null) retryHandler(this,null);
        };

        retryIcon.hasAnimations = true;

        retryIcon.isCulled = true;
        // The loop fades from alpha 1/255, the same alpha as the sprite's colour, up to 0.4 over 0
        // to 250.
        retryIcon.LoopTransformation = new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 1f / 255 * 1, 0.4f, 0, 250);

        Buttons.Add(retryIcon);
    }
}
