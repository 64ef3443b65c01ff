/*
 * Builds and drives an overlay that toggles gameplay modifiers by mouse or key, showing each one
 * as an animated button and the resulting score multiplier as text. The constructor creates only
 * the buttons allowed by the scope flags and the current play mode, and hooks each one's Completed
 * event to ModButton_Click; any button not created stays null and every helper returns early on
 * null. A click flips the button's Mods bit in ModFlags.ActiveMods, clears the mods it conflicts
 * with, then recomputes the multiplier. Double Time and Nightcore share one slot, as do Sudden
 * Death and Perfect, and the pair is swapped by holding the mouse or pressing Shift with the key.
 * setButtonState keeps each button's look in step with its bit, using Lifetime as its remembered
 * state and glowSprites for the glow drawn behind active buttons.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using osu.Graphics.Sprites;
using osu.Input;
using osu_common;

internal class ModSelectOverlay : ScoreListComponent
{
    const int FIRST_ROW = 153;
    /// <summary>
    /// Vertical gap between rows; nextY grows by 60 after each row so labels and buttons of the
    /// next row sit lower.
    /// </summary>
    const int ROW_SEPARATION = 60;

    /// <summary>
    /// X positions of the button columns, 85 apart: 238, 323, 408, 493 and 578.
    /// </summary>
    const int innerEdgeDistance = 238;
    const int rightInnerEdgeDistance = 323;
    const int leftOuterEdgeDistance = 408;
    const int rightOuterEdgeDistance = 493;
    const int rightOuterEdgeDistance2 = 578;

    /// <summary>
    /// Each button carries its Mods value in Tag, which toggleMod, removeMod and addMod cast back
    /// to Mods to flip that bit.
    /// </summary>
    private readonly AnimatedSprite2 autoButton;
    private readonly AnimatedSprite2 dtButton;
    private readonly AnimatedSprite2 ezButton;
    private readonly AnimatedSprite2 flButton;
    private readonly AnimatedSprite2 htButton;
    private readonly AnimatedSprite2 hrButton;
    private readonly AnimatedSprite2 hdButton;
    private readonly AnimatedSprite2 modCalc;
    private readonly AnimatedSprite2 nfButton;
    private readonly AnimatedSprite2 nvButton;
    private readonly AnimatedSprite2 relaxButton;
    private readonly AnimatedSprite2 autopilotButton;
    private readonly AnimatedSprite2 spunOutButton;
    private readonly AnimatedSprite2 sdButton;
    private readonly AnimatedSprite2 ncButton;
    private readonly AnimatedSprite2 pfButton;
    private readonly AnimatedSprite2 keyCountButton;
    /// <summary>
    /// Flags that decide which groups of buttons the constructor builds and which ones
    /// updateModButtons refreshes.
    /// </summary>
    private readonly ClientServerScope scope;

    /// <summary>
    /// Set once a held mouse press or a Shift key press has swapped a paired slot; Update clears
    /// both when the left button is up, so one press causes at most one swap.
    /// </summary>
    private bool nightcoreSwitched, perfectSwitched;

    /// <summary>
    /// Button most recently passed to ModButton_Click; the Updated handlers only swap a slot when
    /// their own button is this one.
    /// </summary>
    private AnimatedSprite2 lastClicked;

    /// <summary>
    /// Maps a key through the ModSelect bindings to the same ModButton_Click path a mouse click
    /// takes, passing the button as sender; if that button was never built, the null cast makes
    /// ModButton_Click return at once. Each handled binding returns true.
    /// </summary>
    internal override bool OnKeyDown(Keys key)
    {
        switch (KeyBindings.GetBinding(key, BindingTarget.ModSelect))
        {
            case Bindings.Easy:
                ModButton_Click(ezButton, null);
                return true;
            case Bindings.NoFail:
                ModButton_Click(nfButton, null);
                return true;
            case Bindings.HalfTime:
                ModButton_Click(htButton, null);
                return true;
            case Bindings.HardRock:
                ModButton_Click(hrButton, null);
                return true;
            case Bindings.SuddenDeath:
            {
                // Shift+binding makes Perfect: Sudden Death is first switched on if it is off,
                // then Perfect is toggled and the slot shows whichever is now active.
                if (KeyboardHandler.ShiftPressed)
                {
                    if (!ModFlags.SuddenDeath)
                        ModButton_Click(sdButton, null);

                    ModButton_Click(pfButton, null);
                    setPerfect(ModFlags.Perfect);
                    perfectSwitched = true;
                }
                else
                {
                    // Without Shift, Perfect is turned off and the slot falls back to Sudden Death
                    // before Sudden Death itself is toggled.
                    if (ModFlags.Perfect)
                    {
                        ModButton_Click(pfButton, null);
                        setPerfect(false);
                    }

                    ModButton_Click(sdButton, null);
                }

                return true;

            }
            case Bindings.DoubleTime:
            {
                // Same pattern as Sudden Death: Shift turns Double Time on if needed, toggles
                // Nightcore and shows whichever of the pair is active.
                if (KeyboardHandler.ShiftPressed)
                {
                    if (!ModFlags.DoubleTime)
                        ModButton_Click(dtButton, null);

                    ModButton_Click(ncButton, null);
                    setNightcore(ModFlags.Nightcore);
                    nightcoreSwitched = true;
                }
                else
                {
                    // Without Shift, Nightcore is cleared and Double Time shown before Double Time
                    // is toggled.
                    if (ModFlags.Nightcore)
                    {
                        ModButton_Click(ncButton, null);
                        setNightcore(false);
                    }
                    ModButton_Click(dtButton, null);
                }

                return true;
            }
            case Bindings.Hidden:
            {
                ModButton_Click(hdButton, null);
                return true;
            }
            case Bindings.Flashlight:
                ModButton_Click(flButton, null);
                return true;
            case Bindings.NoVideo:
                ModButton_Click(nvButton, null);
                return true;
            case Bindings.Relax:
                ModButton_Click(relaxButton, null);
                return true;
            case Bindings.Autopilot:
                ModButton_Click(autopilotButton, null);
                return true;
            case Bindings.SpunOut:
                ModButton_Click(spunOutButton, null);
                return true;
            case Bindings.Auto:
                ModButton_Click(autoButton, null);
                return true;

            default:
                // F1 closes the overlay but the key still falls through to the base handler below.
                if (key == Keys.F1)
                    Close();
                if (GameplayComponent.PlayMode2 == PlayModes.OsuMania)
                {
                    // In mania, number keys set the key count directly; this relies on D0 to D9
                    // being consecutive in Keys, so D7 gives 7 and D0 gives 0, which
                    // updateKeyCount shows as no key count.
                    if (key == Keys.D0 || key >= Keys.D4 && key <= Keys.D8)
                    {
                        int targetKeys = key - Keys.D0;

                        ModFlags.KeyCount = targetKeys;
                        updateKeyCount(targetKeys);
                    }
                }

                return base.OnKeyDown(key);
        }
    }

    /// <summary>
    /// Maps each active button to the glow sprite drawn behind it, so setGlow creates at most one
    /// glow per button and can find it again to fade it out.
    /// </summary>
    private Dictionary<AnimatedSprite2, AnimatedSprite2> glowSprites = new Dictionary<AnimatedSprite2, AnimatedSprite2>();

    /// <summary>
    /// Lays out the overlay top to bottom, moving nextY down row by row: the multiplier text, then
    /// the Universal, Difficulty increase and Automation rows, then the two action buttons. The
    /// state of each button is not set here; OnShow calls updateModButtons for that.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public ModSelectOverlay(ClientServerScope scope)
        : base(Module1.sa<string>(-1057924242), true)
    {
        this.scope = scope;
        // Shared idle loop for every button: scale 1 to 1.2 over 120 ms. setButtonState removes it
        // from a button while it is active and puts a fade loop in its place when it turns
        // inactive.
        Transformation func = new Transformation(TransformationType.Scale, 1f, 1.2f, 0, 120);

        // Text that updateMultiplier fills with the score multiplier and tints by its value.
        modCalc = new TextSprite("", 30f, new Vector2(320f, nextY - 20f),
            Vector2.Zero, 0.94f, true, Color.White, true);

        entries.Add(modCalc);
        modCalc.Anchor = Anchor.Centre;
        nextY += modCalc.GetInitialOffset().Y + 35f;

        TextSprite text4 = new TextSprite("Universal:", 24f, new Vector2(20f, nextY - 13f),
            Vector2.Zero, 0.94f, true, Color.LimeGreen, true);
        entries.Add(text4);

        // Universal row, built only with the ServerSide flag.
        if ((scope & ClientServerScope.ServerSide) > 0)
        {
            ezButton = new AnimatedSprite2(SkinManager.LoadTexture("SelectMod/selection-easy", true, false, true, SkinSource.All),
                FieldType.Standard, Anchor.Centre, RestartTarget.Game,
                new Vector2(innerEdgeDistance, nextY), 0.94f, true, Color.TransparentWhite, Mods.Easy)
            {
                assetName = "Easy",
                hasAnimations = true,
                LoopTransformation = func
            };
            ezButton.Completed += ModButton_Click;
            entries.Add(ezButton);

            nfButton = new AnimatedSprite2(SkinManager.LoadTexture("SelectMod/selection-nofail", true, false, true, SkinSource.All),
                FieldType.Standard, Anchor.Centre, RestartTarget.Game,
                new Vector2(rightInnerEdgeDistance, nextY), 0.94f, true, Color.TransparentWhite, Mods.NoFail)
            {
                hasAnimations = true,
                assetName = "No Fail",
                LoopTransformation = func
            };
            nfButton.Completed += ModButton_Click;
            entries.Add(nfButton);

            htButton = new AnimatedSprite2(SkinManager.LoadTexture("SelectMod/selection-halftime", true, false, true, SkinSource.All),
                FieldType.Standard, Anchor.Centre, RestartTarget.Game,
                new Vector2(leftOuterEdgeDistance, nextY), 0.94f, true, Color.TransparentWhite, Mods.HalfTime)
            {
                hasAnimations = true,
                assetName = "Half Time",
                LoopTransformation = func
            };
            htButton.Completed += ModButton_Click;
            entries.Add(htButton);
        }

        nextY += ROW_SEPARATION;

        TextSprite text3 = new TextSprite("Difficulty increase:", 24f, new Vector2(20f, nextY - 13f),
            Vector2.Zero, 0.94f, true, Color.OrangeRed, true);
        entries.Add(text3);

        if ((scope & ClientServerScope.ServerSide) > 0)
        {
            hrButton = new AnimatedSprite2(SkinManager.LoadTexture("SelectMod/selection-hardrock", true, false, true, SkinSource.All),
                FieldType.Standard, Anchor.Centre, RestartTarget.Game,
                new Vector2(innerEdgeDistance, nextY), 0.94f, true, Color.TransparentWhite, Mods.HardRock)
            {
                assetName = "Hard Rock",
                hasAnimations = true,
                LoopTransformation = func
            };
            hrButton.Completed += ModButton_Click;
            entries.Add(hrButton);

            // Sudden Death and Perfect share the column at 323; Perfect uses depth 0.93 against
            // 0.94, and setPerfect fades one in and the other out.
            sdButton = new AnimatedSprite2(SkinManager.LoadTexture("SelectMod/selection-suddendeath", true, false, true, SkinSource.All),
                FieldType.Standard, Anchor.Centre, RestartTarget.Game,
                new Vector2(rightInnerEdgeDistance, nextY), 0.94f, true, Color.TransparentWhite, Mods.SuddenDeath);
            sdButton.Completed += ModButton_Click;
            // Holding the left button on Sudden Death right after clicking it keeps Sudden Death
            // set and swaps the slot to Perfect; perfectSwitched stops this from repeating until
            // the button is released.
            sdButton.Updated += delegate
            {
                if (InputManager.LeftButtonDown && !perfectSwitched && sdButton == lastClicked)
                {
                    addMod(sdButton);
                    setPerfect(true);
                    perfectSwitched = true;
                }
            };
            sdButton.assetName = "Sudden Death";
            sdButton.hasAnimations = true;
            sdButton.LoopTransformation = func;
            entries.Add(sdButton);

            // Perfect exists only when ServerSide and Special are both set; the Perfect, Nightcore
            // and Double Time buttons start clipped unless their flags call for them to be seen.
            if ((scope & ClientServerScope.Special) > 0)
            {
                pfButton = new AnimatedSprite2(SkinManager.LoadTexture("SelectMod/selection-perfect", true, false, true, SkinSource.All),
                    FieldType.Standard, Anchor.Centre, RestartTarget.Game,
                    new Vector2(rightInnerEdgeDistance, nextY), 0.93f, true, Color.TransparentWhite, Mods.Perfect);
                pfButton.Completed += ModButton_Click;
                pfButton.isClipped = !ModFlags.SuddenDeath || !ModFlags.Perfect;
                pfButton.Updated += perfectButtonHover;
                pfButton.assetName = "Perfect";
                pfButton.hasAnimations = true;
                pfButton.LoopTransformation = func;
                entries.Add(pfButton);
            }

            // Double Time and Nightcore share the column at 408 and are swapped by setNightcore.
            dtButton = new AnimatedSprite2(SkinManager.LoadTexture("SelectMod/selection-doubletime", true, false, true, SkinSource.All),
                FieldType.Standard, Anchor.Centre, RestartTarget.Game,
                new Vector2(leftOuterEdgeDistance, nextY), 0.94f, true, Color.TransparentWhite, Mods.DoubleTime);
            dtButton.Completed += ModButton_Click;
            dtButton.isClipped = ModFlags.Nightcore;
            dtButton.Updated += dtButtonHover;
            dtButton.assetName = "Double Time";
            dtButton.hasAnimations = true;
            dtButton.LoopTransformation = func;
            entries.Add(dtButton);

            ncButton = new AnimatedSprite2(SkinManager.LoadTexture("SelectMod/selection-nightcore", true, false, true, SkinSource.All),
                FieldType.Standard, Anchor.Centre, RestartTarget.Game,
                new Vector2(leftOuterEdgeDistance, nextY), 0.93f, true, Color.TransparentWhite, Mods.Nightcore);
            ncButton.Completed += ModButton_Click;
            ncButton.isClipped = !ModFlags.DoubleTime || !ModFlags.Nightcore;
            ncButton.Updated += ncButtonHover;
            ncButton.assetName = "Nightcore";
            ncButton.hasAnimations = true;
            ncButton.LoopTransformation = func;
            entries.Add(ncButton);

            hdButton = new AnimatedSprite2(SkinManager.LoadTexture("SelectMod/selection-hidden", true, false, true, SkinSource.All),
                FieldType.Standard, Anchor.Centre, RestartTarget.Game,
                new Vector2(rightOuterEdgeDistance, nextY), 0.94f, true, Color.TransparentWhite, Mods.Hidden)
            {
                assetName = "Hidden",
                hasAnimations = true,
                LoopTransformation = func
            };
            hdButton.Completed += ModButton_Click;
            entries.Add(hdButton);

            flButton = new AnimatedSprite2(SkinManager.LoadTexture("SelectMod/selection-flashlight", true, false, true, SkinSource.All),
                FieldType.Standard, Anchor.Centre, RestartTarget.Game,
                new Vector2(rightOuterEdgeDistance2, nextY), 0.94f, true, Color.TransparentWhite, Mods.Flashlight)
            {
                assetName = "Flashlight",
                hasAnimations = true,
                LoopTransformation = func
            };
            flButton.Completed += ModButton_Click;
            entries.Add(flButton);
        }

        nextY += ROW_SEPARATION;

        TextSprite text1 =
            new TextSprite("Automation:", 24f,
                           new Vector2(20f, nextY - 13f), Vector2.Zero, 0.94f, true, Color.White, true);
        entries.Add(text1);

        // No Video is the only button the ClientSide flag controls.
        if ((scope & ClientServerScope.ClientSide) > 0)
        {
            nvButton = new AnimatedSprite2(SkinManager.LoadTexture("SelectMod/selection-novideo", true, false, true, SkinSource.All),
                FieldType.Standard, Anchor.Centre, RestartTarget.Game,
                new Vector2(innerEdgeDistance, nextY), 0.94f, true, Color.TransparentWhite, Mods.NoVideo)
            {
                assetName = "No Video",
                hasAnimations = true,
                LoopTransformation = func
            };
            nvButton.Completed += ModButton_Click;
            entries.Add(nvButton);
        }

        if ((scope & ClientServerScope.ServerSide) > 0)
        {
            // The 323 slot of the Automation row holds Relax outside mania and the key count
            // button in mania.
            if (GameplayComponent.PlayMode2 != PlayModes.OsuMania)
            {
                relaxButton = new AnimatedSprite2(SkinManager.LoadTexture("SelectMod/selection-relax", true, false, true, SkinSource.All),
                    FieldType.Standard, Anchor.Centre, RestartTarget.Game,
                    new Vector2(rightInnerEdgeDistance, nextY), 0.94f, true, Color.TransparentWhite, Mods.Relax);
                relaxButton.Completed += ModButton_Click;
                // The asset name follows the play mode; mania needs no case because Relax is never
                // built there.
                switch (GameplayComponent.PlayMode2)
                {
                    case PlayModes.CatchTheBeat:
                        relaxButton.assetName = "RelaxFruits";
                        break;
                    case PlayModes.Osu:
                        relaxButton.assetName = "RelaxOSU";
                        break;
                    case PlayModes.Taiko:
                        relaxButton.assetName = "RelaxTaiko";
                        break;
                }
                relaxButton.hasAnimations = true;
                relaxButton.LoopTransformation = func;

                entries.Add(relaxButton);
            }
            else
            {
                keyCountButton = new AnimatedSprite2(SkinManager.LoadTexture("SelectMod/selection-4key-hardrock", true, false, true, SkinSource.All),
                    FieldType.Standard, Anchor.Centre, RestartTarget.Game,
                    new Vector2(rightInnerEdgeDistance, nextY), 0.94f, true, Color.TransparentWhite, Mods.Key4);
                // Each press steps the key count through 0, 4, 5, 6, 7, 8 and back to 0: 0 becomes
                // 4, 8 becomes 0 and any other value goes up by one, so 5 becomes 6. The count is
                // stored in ModFlags.KeyCount and not in ActiveMods, so the multiplier is
                // refreshed here.
                keyCountButton.Completed += (o, e) =>
                {
                    int newTargetKey = ModFlags.KeyCount;
                    if (newTargetKey == 0)
                    {
                        ModFlags.KeyCount = 4;
                        updateKeyCount(4);
                    }
                    else if (newTargetKey == 8)
                    {
                        ModFlags.KeyCount = 0;
                        updateKeyCount(0);
                    }
                    else
                    {
                        ModFlags.KeyCount = newTargetKey + 1;
                        updateKeyCount(newTargetKey + 1);
                    }
                    updateMultiplier();
                };
                keyCountButton.hasAnimations = true;
                keyCountButton.LoopTransformation = func;
                // Lifetime 0 means no state has been applied yet, so the first setButtonState call
                // always runs even when it asks for the inactive state.
                keyCountButton.Lifetime = 0;
                entries.Add(keyCountButton);
            }

            if (GameplayComponent.PlayMode2 == PlayModes.Osu)
            {
                // Autopilot carries Mods.Relax2, which is how ModButton_Click tells it apart from
                // Relax.
                autopilotButton = new AnimatedSprite2(SkinManager.LoadTexture("SelectMod/selection-autopilot", true, false, true, SkinSource.All),
                    FieldType.Standard, Anchor.Centre, RestartTarget.Game,
                    new Vector2(leftOuterEdgeDistance, nextY), 0.94f, true, Color.TransparentWhite, Mods.Relax2);

                autopilotButton.Completed += ModButton_Click;
                autopilotButton.assetName = "Autopilot";
                autopilotButton.hasAnimations = true;
                autopilotButton.LoopTransformation = func;
                entries.Add(autopilotButton);
            }
            if (GameplayComponent.PlayMode2 == PlayModes.Osu)
            {
                spunOutButton = new AnimatedSprite2(SkinManager.LoadTexture("SelectMod/selection-spunout", true, false, true, SkinSource.All),
                    FieldType.Standard, Anchor.Centre, RestartTarget.Game,
                    new Vector2(rightOuterEdgeDistance, nextY), 0.94f, true, Color.TransparentWhite, Mods.SpunOut)
                {
                    assetName = "SpunOut",
                    hasAnimations = true,
                    LoopTransformation = func
                };
                spunOutButton.Completed += ModButton_Click;
                entries.Add(spunOutButton);
            }
        }

        // Auto is built only with the Special flag and sits in the last column at 578.
        if ((scope & ClientServerScope.Special) > 0)
        {
            autoButton = new AnimatedSprite2(SkinManager.LoadTexture("SelectMod/selection-auto", true, false, true, SkinSource.All),
                FieldType.Standard, Anchor.Centre, RestartTarget.Game,
                new Vector2(rightOuterEdgeDistance2, nextY), 0.94f, true, Color.TransparentWhite, Mods.Autoplay)
            {
                assetName = Module1.rx<string>(886100216),
                hasAnimations = true,
                LoopTransformation = func
            };

            autoButton.Completed += ModButton_Click;
            entries.Add(autoButton);
        }

        nextY += ROW_SEPARATION;

        // Clears every mod and then refreshes all buttons and the multiplier text from the emptied
        // flags.
        AddButtonCore("Remove all", Color.OrangeRed, delegate
                                                         {
                                                             ModFlags.ClearMods();
                                                             updateModButtons();
                                                         }, false);

        AddButton("Set to Default", Color.Gray, delegate { });

        FadeInEntries();
    }

    /// <summary>
    /// Holding the left button on Nightcore right after clicking it clears Nightcore and swaps the
    /// slot back to Double Time, once per press.
    /// </summary>
    private void ncButtonHover(object sender, EventArgs e)
    {
        if (InputManager.LeftButtonDown && !nightcoreSwitched && ncButton == lastClicked)
        {
            removeMod(ncButton);
            setNightcore(false);
            nightcoreSwitched = true;
        }
    }

    /// <summary>
    /// Holding on Double Time right after clicking it keeps Double Time set and swaps the slot to
    /// Nightcore, once per press.
    /// </summary>
    private void dtButtonHover(object sender, EventArgs e)
    {
        if (InputManager.LeftButtonDown && !nightcoreSwitched && dtButton == lastClicked)
        {
            addMod(dtButton);
            setNightcore(true);
            nightcoreSwitched = true;
        }
    }

    /// <summary>
    /// Swaps which of the shared Double Time and Nightcore buttons is visible, at full opacity if
    /// its flag is set and 0.6 if not. A null ncButton means neither was built, since both come
    /// from the same block.
    /// </summary>
    private void setNightcore(bool active)
    {
        if (ncButton == null)
            return;

        if (active)
        {
            ncButton.isClipped = false;
            ncButton.hasAnimations = true;
            ncButton.FadeTo(ModFlags.Nightcore ? 1f : 0.6f, 200, FadeDirection.None);
            dtButton.FadeOut(200);
            return;
        }

        // Going back to Double Time also hides Nightcore's glow, which setButtonState would
        // otherwise leave drawn in the shared slot.
        dtButton.isClipped = false;
        dtButton.FadeTo(ModFlags.DoubleTime ? 1f : 0.6f, 200, FadeDirection.None);
        ncButton.hasAnimations = false;
        ncButton.FadeOut(200);
        if (glowSprites.ContainsKey(ncButton))
        {
            AnimatedSprite2 glow = glowSprites[ncButton];
            glow.FadeOut(200);
            glow.isFlipped = false;
            glowSprites.Remove(ncButton);
        }
    }

    /// <summary>
    /// Holding on Perfect right after clicking it clears Perfect and swaps the slot back to Sudden
    /// Death, once per press.
    /// </summary>
    private void perfectButtonHover(object sender, EventArgs e)
    {
        if (InputManager.LeftButtonDown && !perfectSwitched && pfButton == lastClicked)
        {
            removeMod(pfButton);
            setPerfect(false);
            perfectSwitched = true;
        }
    }

    /// <summary>
    /// Mirror of setNightcore for the Sudden Death and Perfect slot; a non-null pfButton implies
    /// sdButton was also built.
    /// </summary>
    private void setPerfect(bool active)
    {
        if (pfButton == null)
            return;

        if (active)
        {
            pfButton.isClipped = false;
            pfButton.hasAnimations = true;
            pfButton.FadeTo(ModFlags.Perfect ? 1f : 0.6f, 200, FadeDirection.None);
            sdButton.FadeOut(200);
            return;
        }

        sdButton.isClipped = false;
        sdButton.FadeTo(ModFlags.SuddenDeath ? 1f : 0.6f, 200, FadeDirection.None);
        pfButton.hasAnimations = false;
        pfButton.FadeOut(200);
        if (glowSprites.ContainsKey(pfButton))
        {
            AnimatedSprite2 glow = glowSprites[pfButton];
            glow.FadeOut(200);
            glow.isFlipped = false;
            glowSprites.Remove(pfButton);
        }
    }

    /// <summary>
    /// Each time the overlay is shown, the buttons are rebuilt from the flags in ModFlags, since
    /// these may have changed while it was hidden.
    /// </summary>
    internal override void OnShow()
    {
        updateModButtons();
    }

    /// <summary>
    /// Sets every built button to match ModFlags, then the multiplier. For each paired slot only
    /// the visible member's state is set before the slot is swapped: with Nightcore active, the
    /// Nightcore button is lit and shown instead of Double Time.
    /// </summary>
    private void updateModButtons()
    {
        if ((scope & ClientServerScope.ServerSide) > 0)
        {
            setButtonState(nfButton, ModFlags.HasActiveMod(Mods.NoFail));
            setButtonState(ezButton, ModFlags.HasActiveMod(Mods.Easy));
            setButtonState(hdButton, ModFlags.HasActiveMod(Mods.Hidden));
            setButtonState(sdButton, ModFlags.HasActiveMod(Mods.SuddenDeath));
            setButtonState(hrButton, ModFlags.HasActiveMod(Mods.HardRock));
            setButtonState(htButton, ModFlags.HasActiveMod(Mods.HalfTime));
            setButtonState(relaxButton, ModFlags.HasActiveMod(Mods.Relax));
            setButtonState(autopilotButton, ModFlags.HasActiveMod(Mods.Relax2));
            setButtonState(flButton, ModFlags.HasActiveMod(Mods.Flashlight));
            setButtonState(spunOutButton, ModFlags.HasActiveMod(Mods.SpunOut));
            updateKeyCount(ModFlags.KeyCount);

            if (ModFlags.HasActiveMod(Mods.Nightcore))
            {
                setButtonState(ncButton, ModFlags.HasActiveMod(Mods.Nightcore));
                setNightcore(true);
            }
            else
            {
                setButtonState(dtButton, ModFlags.HasActiveMod(Mods.DoubleTime));
                setNightcore(false);
            }

            if (ModFlags.HasActiveMod(Mods.Perfect))
            {
                setButtonState(pfButton, ModFlags.HasActiveMod(Mods.Perfect));
                setPerfect(true);
            }
            else
            {
                setButtonState(sdButton, ModFlags.HasActiveMod(Mods.SuddenDeath));
                setPerfect(false);
            }
        }

        if ((scope & ClientServerScope.ClientSide) > 0)
            setButtonState(nvButton, ModFlags.HasActiveMod(Mods.NoVideo));

        if ((scope & ClientServerScope.Special) > 0)
            setButtonState(autoButton, ModFlags.HasActiveMod(Mods.Autoplay));

        updateMultiplier();
    }

    /// <summary>
    /// Shows the mania key count on its button: 0 loads a separate texture and marks the button
    /// inactive, and any other count loads a texture named with the count appended and marks it
    /// active.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void updateKeyCount(int keyCount)
    {
        if (keyCountButton == null)
            return;

        if (keyCount == 0)
        {
            keyCountButton.Texture = SkinManager.LoadTexture(Module1.rw<string>(1688316366), true, false, true, SkinSource.All);
            setButtonState(keyCountButton, false);
            return;
        }

        keyCountButton.Texture = SkinManager.LoadTexture(Module1.ry<string>(8197133) + keyCount.ToString(), true, false, true, SkinSource.All);
        setButtonState(keyCountButton, true);
    }

    /// <summary>
    /// Animates a button into the active or inactive look. Lifetime holds the last applied state (2
    /// active, 1 inactive, 0 none yet), so asking for the current state again does nothing and
    /// keeps a running animation from restarting.
    /// </summary>
    private void setButtonState(AnimatedSprite2 button, bool active)
    {
        if (button == null)
            return;

        if (button.Lifetime != 0 && (button.Lifetime == 2) == active)
            return;

        button.Lifetime = active ? 2 : 1;
        button.transformations.Clear();

        // Before the overlay is loaded the transforms start at time 0, so the buttons built by the
        // constructor land in their state at once.
        int time = isLoaded ? GameHost.Time : 0;
        Transformation fade = new Transformation(TransformationType.Fade, (float)button.Opacity, active ? 1f : 0.6f, time, time + 200);
        button.transformations.Add(fade);

        // Active buttons grow from their current scale to 1.5 over 120 ms and lose the idle loop.
        // Inactive ones shrink back to 1 and pulse their opacity between 0.6 and 0.8.
        float scale = button.scaleValue;
        if (active)
        {
            Transformation grow = new Transformation(TransformationType.Scale, scale, 1.5f, time, time + 120);
            grow.Easing = FadeDirection.In;
            button.transformations.Add(grow);
            button.LoopTransformation = null;
            setGlow(button, true, 0);
            return;
        }

        // The glow fade-out gets the same start time as the shrink, so the glow's scale-down lines
        // up with it.
        setGlow(button, false, time);
        Transformation shrink = new Transformation(TransformationType.Scale, scale, 1f, time, time + 120);
        shrink.Easing = FadeDirection.Out;
        button.transformations.Add(shrink);
        button.LoopTransformation = new Transformation(TransformationType.Fade, 0.6f, 0.8f, 0, 80);
    }

    /// <summary>
    /// Adds or removes the glow behind a button; repeated shows are ignored through glowSprites.
    /// Hiding fades the glow out over 800 ms and shrinks it from 1 to 0.66 over the 150 ms after
    /// delay.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void setGlow(AnimatedSprite2 button, bool visible, int delay = 0)
    {
        if (visible)
        {
            if (!glowSprites.ContainsKey(button))
            {
                // The glow is tinted with alpha 65, and 65/255 = 0.2549 is the same level the
                // fallback fade below reaches.
                AnimatedSprite2 glow = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(-1069721401), false, false, true, SkinSource.All),
                    Anchor.Centre, button.InitialPosition, 0.99f, true, new Color((byte)255, (byte)255, (byte)255, (byte)65));
                glow.isCulled = true;
                entries.Add(glow);
                // With a layer present the glow is added to it straight away and faded in from
                // zero; otherwise only a fade from 0 to 0.2549 over the first 120 ms is queued.
                if (layer != null)
                {
                    layer.AddSprite(glow);
                    glow.FadeInFromZero(120);
                }
                else
                {
                    glow.transformations.Add(new Transformation(TransformationType.Fade, 0f, 0.25490198f, 0, 120));
                }
                glowSprites[button] = glow;
            }
        }
        else if (glowSprites.ContainsKey(button))
        {
            AnimatedSprite2 glow = glowSprites[button];
            glow.FadeOut(800);
            glow.transformations.Add(new Transformation(TransformationType.Scale, 1f, 0.66f, delay, delay + 150));
            glow.isFlipped = false;
            glowSprites.Remove(button);
        }
    }

    /// <summary>
    /// Flips the button's bit in ActiveMods and shows the result: with HardRock set, toggling Easy
    /// adds Easy, and ModButton_Click then clears HardRock.
    /// </summary>
    private void toggleMod(AnimatedSprite2 button)
    {
        if (button == null)
            return;

        ModFlags.ActiveMods ^= (Mods)button.Tag;
        setButtonState(button, (ModFlags.ActiveMods & (Mods)button.Tag) > 0);
    }

    /// <summary>
    /// Shows the multiplier from ModFlags and tints it over 400 ms: green-yellow above 1,
    /// orange-red below 1 and white at exactly 1.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void updateMultiplier()
    {
        double multiplier = ModFlags.GetActiveScoreMultiplier();
        modCalc.Text = string.Format(Module1.sa<string>(1742103355), multiplier);

        if (multiplier > 1d)
        {
            modCalc.FadeColourTo(Color.GreenYellow, 400);
            return;
        }

        if (multiplier < 1d)
        {
            modCalc.FadeColourTo(Color.OrangeRed, 400);
            return;
        }

        modCalc.FadeColourTo(Color.White, 400);
    }

    /// <summary>
    /// Clears the button's bit; if the bit was already clear the flags stay the same and
    /// setButtonState returns early. The multiplier is left to the caller.
    /// </summary>
    private void removeMod(AnimatedSprite2 button)
    {
        if (button == null)
            return;

        ModFlags.ActiveMods &= ~(Mods)button.Tag;
        setButtonState(button, (ModFlags.ActiveMods & (Mods)button.Tag) > 0);
    }

    /// <summary>
    /// Sets the button's bit and refreshes the multiplier itself, because the Updated handler that
    /// calls it has no later refresh.
    /// </summary>
    private void addMod(AnimatedSprite2 button)
    {
        if (button == null)
            return;

        ModFlags.ActiveMods |= (Mods)button.Tag;
        setButtonState(button, (ModFlags.ActiveMods & (Mods)button.Tag) > 0);
        updateMultiplier();
    }

    /// <summary>
    /// Shared handler for clicks and bound keys: records the button, flips its mod, then clears the
    /// mods its switch case lists before refreshing the multiplier once. For example, choosing Half
    /// Time while Double Time is on adds Half Time, clears Double Time and Nightcore and swaps the
    /// slot back to Double Time.
    /// </summary>
    private void ModButton_Click(object o, EventArgs e)
    {
        AnimatedSprite2 clickedModButton = (AnimatedSprite2)o;

        // A null sender, as when a key names a button that was never built, changes nothing.
        if (clickedModButton == null)
            return;

        lastClicked = clickedModButton;
        toggleMod(clickedModButton);

        // Only the mod just toggled picks its case, whether it was turned on or off; Perfect,
        // Hidden, Flashlight and No Video have no case here.
        switch ((Mods)clickedModButton.Tag)
        {
            case Mods.NoFail:
                removeMod(sdButton);
                removeMod(pfButton);
                setPerfect(false);
                removeMod(autopilotButton);
                removeMod(relaxButton);
                break;
            case Mods.Easy:
                removeMod(hrButton);
                break;
            case Mods.HardRock:
                removeMod(ezButton);
                break;
            case Mods.SuddenDeath:
                removeMod(nfButton);
                removeMod(autoButton);
                removeMod(autopilotButton);
                removeMod(relaxButton);
                break;
            case Mods.DoubleTime:
                removeMod(htButton);
                break;
            case Mods.Nightcore:
                removeMod(htButton);
                break;
            case Mods.HalfTime:
                removeMod(dtButton);
                removeMod(ncButton);
                setNightcore(false);
                break;
            case Mods.Relax:
                removeMod(autopilotButton);
                removeMod(autoButton);
                removeMod(nfButton);
                removeMod(sdButton);
                removeMod(pfButton);
                setPerfect(false);
                break;
            case Mods.Relax2:
                removeMod(spunOutButton);
                removeMod(relaxButton);
                removeMod(autoButton);
                removeMod(nfButton);
                removeMod(sdButton);
                removeMod(pfButton);
                setPerfect(false);
                break;
            case Mods.SpunOut:
                removeMod(autoButton);
                removeMod(autopilotButton);
                break;
            case Mods.Autoplay:
                removeMod(spunOutButton);
                removeMod(relaxButton);
                removeMod(autopilotButton);
                removeMod(sdButton);
                removeMod(pfButton);
                setPerfect(false);
                break;
        }
        updateMultiplier();
    }

    /// <summary>
    /// Releasing the left button re-arms the paired-slot swaps for the next press.
    /// </summary>
    public override void Update()
    {
        if (!InputManager.LeftButtonDown)
        {
            nightcoreSwitched = false;
            perfectSwitched = false;
        }

        base.Update();
    }

    /// <summary>
    /// If song selection is the running component, it is asked to refresh its time labels before
    /// the overlay closes.
    /// </summary>
    internal override void Close()
    {
        if (GameHost.RunningComponent is SongSelectionComponent)
        {
            SongSelectionComponent player = (SongSelectionComponent)GameHost.RunningComponent;
            player.RefreshTimeLabels();
        }

        base.Close();
    }
}
