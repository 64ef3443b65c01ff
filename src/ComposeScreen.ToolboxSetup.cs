internal partial class ComposeScreen : ScreenBase {
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    protected override void OnStart() {
        // Display is a Slider on Canvas at (450, 25), built with the values 1, 16, 1 and 140; what
        // each value means is set by the Slider constructor.
        Display = new Slider(Canvas, 1, 16, 1, new Microsoft.Xna.Framework.Vector2(450, 25), 140);
        draggedHitObject = new TextSprite(Module1.rx<string>(-965955547), 14, new Microsoft.Xna.Framework.Vector2(440, 0), 1f, true, Microsoft.Xna.Framework.Graphics.Color.White);
        // Tagging with EditorMode.Compose puts this sprite in the same group as Label and the
        // button below, which gets the same mode through its last constructor argument.
        draggedHitObject.Tag = EditorMode.Compose;
        Canvas.AddSprite(draggedHitObject);
        Label = new TextSprite("", 14, new Microsoft.Xna.Framework.Vector2(600, 15), 1f, true, Microsoft.Xna.Framework.Graphics.Color.White);
        Label.Tag = EditorMode.Compose;
        Canvas.AddSprite(Label);
        // The button is centre-anchored at (520, 50), so its middle, not its corner, sits at that
        // point; clicking it raises Completed, which is wired to OnTimingChanged further down.
        AnimatedSprite2 editButton = new AnimatedSprite2(SkinManager.LoadTexture(Module1.ry<string>(828415730)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(520, 50), 1, true, Microsoft.Xna.Framework.Graphics.Color.White, (object)EditorMode.Compose);
        editButton.hasAnimations = true;
        // The pending and loop transformations are identical fades from 0.8 to 1 over 0 to 200, so
        // the button's fade animation is the same for both.
        editButton.PendingTransformation = new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 0.8f, 1, 0, 200);
        editButton.LoopTransformation = new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 0.8f, 1, 0, 200);
        editButton.Completed += new System.EventHandler(OnTimingChanged);
        editButton.assetName = Module1.sa<string>(501674638);
        Canvas.AddSprite(editButton);
        // GetDpi is divided by 96, so a 96 DPI window gives a scale of 1 and the text below stays
        // at size 10, while 144 DPI gives 1.5 and size 15.
        float dpiScale = global::Display.GetDpi(GameHost.MainWindow, false) / 96f;
        // The text is created TransparentWhite and is set to a visible colour on the next line;
        // its bounds span the whole window size, and it is centred and single-line.
        bottomInfo = new TextSprite("", 10 * dpiScale, new Microsoft.Xna.Framework.Vector2(70, 120), new Microsoft.Xna.Framework.Vector2((float)GameHost.WindowWidth, (float)GameHost.WindowHeight), 1, true, Microsoft.Xna.Framework.Graphics.Color.TransparentWhite, true);
        // Alpha 180 of 255 leaves the text about 70 percent opaque.
        bottomInfo.Colour = new Microsoft.Xna.Framework.Graphics.Color(255, 255, 255, 180);
        bottomInfo.isInteractive = true;
        bottomInfo.ClipToBounds = false;
        bottomInfo.TextAlignment = HorizontalAnchor.Centre;
        bottomInfo.Multiline = false;
        Canvas.AddSprite(bottomInfo);
        // The four tool buttons stack at y 140, 200, 260 and 320, 60 apart; their array order
        // matters because the click handler casts the array index to ComposeTool.
        hitObjectBuffer = new AnimatedSprite2[]{new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(-1327108803)), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(0, 140), 1, true, Microsoft.Xna.Framework.Graphics.Color.TransparentWhite), new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(-1530215909)), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(0, 200), 1, true, Microsoft.Xna.Framework.Graphics.Color.TransparentWhite), new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(-65315047)), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(0, 260), 1, true, Microsoft.Xna.Framework.Graphics.Color.TransparentWhite), new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(1539819799)), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(0, 320), 1, true, Microsoft.Xna.Framework.Graphics.Color.TransparentWhite)};
        hitObjectBuffer[0].assetName = Module1.rx<string>(-1150012651);
        hitObjectBuffer[1].assetName = Module1.rx<string>(-1965727010);
        hitObjectBuffer[2].assetName = Module1.rx<string>(-1445289768);
        hitObjectBuffer[3].assetName = Module1.ry<string>(-1087331167);
        foreach (AnimatedSprite2 toolButton in hitObjectBuffer) {
            toolButton.hasAnimations = true;
            toolButton.Completed += new System.EventHandler((object sender, System.EventArgs args) => {
                // Tool clicks are ignored while slider placement is active, so the tool cannot
                // change mid-placement.
                if (IsSliderPlacementActive) {
                    return;
                }
                // The sender is found by a linear search for its array index; clicking
                // hitObjectBuffer[2], for example, selects ComposeTool value 2, so reordering this
                // array changes which tool each button picks.
                for (int index = 0; index < hitObjectBuffer.Length; index++) {
                    if (hitObjectBuffer[index].Equals(sender)) {
                        ComposeScreen.ComposeTool tool = (ComposeScreen.ComposeTool)index;
                        SelectTool(tool);
                        return;
                    }
                }
            });
            Canvas.AddSprite(toolButton);
        }
        // The dictionary is filled only when it is null, so an existing dictionary keeps its
        // current values. Each key is added once here, which matters because Dictionary.Add throws
        // on a duplicate key.
        if (HitSoundEnabled == null) {
            HitSoundEnabled = new System.Collections.Generic.Dictionary<HitObjectFlags2, bool>();
            HitSoundEnabled.Add(HitObjectFlags2.Finish, false);
            HitSoundEnabled.Add(HitObjectFlags2.Clap, false);
            HitSoundEnabled.Add(HitObjectFlags2.Whistle, false);
            HitSoundEnabled.Add(HitObjectFlags2.NewCombo, false);
            // GridSnap starts on and DistSnap follows the stored ConfigManager.DistanceSnap
            // setting; every other flag starts off.
            HitSoundEnabled.Add(HitObjectFlags2.GridSnap, true);
            HitSoundEnabled.Add(HitObjectFlags2.DistSnap, ConfigManager.DistanceSnap);
            HitSoundEnabled.Add(HitObjectFlags2.NoteLock, false);
        }
        GameHost.EditorMenu.SetPatternChecks(AudioEngine.CurrentTimeSignature);
        cursorSnapper = new AnimationGroup(Canvas);
        Scoreboard = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(273785190)), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(590, 80), 2, true, Microsoft.Xna.Framework.Graphics.Color.TransparentWhite, (object)null);
        Scoreboard.hasAnimations = true;
        Scoreboard.Completed += new System.EventHandler(OnEditorButtonClicked);
        // The group's Changed event is forwarded with this screen and EventArgs.Empty instead of
        // the original sender and arguments.
        cursorSnapper.Changed += new System.EventHandler((object sender, System.EventArgs args) => {
            OnScoreboardChanged(this, System.EventArgs.Empty);
        });
        Canvas.AddSprite(Scoreboard);
        // Each of the seven flag buttons carries its HitObjectFlags2 as the last constructor
        // argument, which becomes its Tag. The y positions are 80, 140, 180, 220, 260, 320 and
        // 380, so the spacing is uneven, and the first button shares (590, 80) with Scoreboard.
        ComboLabels = new AnimatedSprite2[]{new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(-1878080770)), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(590, 80), 1, true, Microsoft.Xna.Framework.Graphics.Color.TransparentWhite, (object)HitObjectFlags2.NewCombo), new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(-679969460)), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(590, 140), 1, true, Microsoft.Xna.Framework.Graphics.Color.TransparentWhite, (object)HitObjectFlags2.Whistle), new AnimatedSprite2(SkinManager.LoadTexture(Module1.rw<string>(930030336)), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(590, 180), 1, true, Microsoft.Xna.Framework.Graphics.Color.TransparentWhite, (object)HitObjectFlags2.Finish), new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(1989057827)), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(590, 220), 1, true, Microsoft.Xna.Framework.Graphics.Color.TransparentWhite, (object)HitObjectFlags2.Clap), new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(816290213)), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(590, 260), 1, true, Microsoft.Xna.Framework.Graphics.Color.TransparentWhite, (object)HitObjectFlags2.GridSnap), new AnimatedSprite2(SkinManager.LoadTexture(Module1.rw<string>(886005258)), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(590, 320), 1, true, Microsoft.Xna.Framework.Graphics.Color.TransparentWhite, (object)HitObjectFlags2.DistSnap), new AnimatedSprite2(SkinManager.LoadTexture(Module1.rx<string>(-828441662)), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(590, 380), 1, true, Microsoft.Xna.Framework.Graphics.Color.TransparentWhite, (object)HitObjectFlags2.NoteLock)};
        foreach (AnimatedSprite2 flagButton in ComboLabels) {
            flagButton.hasAnimations = true;
            flagButton.Completed += new System.EventHandler((object sender, System.EventArgs args) => {
                if (IsSliderPlacementActive) {
                    return;
                }
                // The flag is read back by unboxing the sender's Tag, so the tag, not the array
                // position, decides which sound is toggled; a Tag that is not a boxed
                // HitObjectFlags2 would throw InvalidCastException here.
                HitObjectFlags2 flag = (HitObjectFlags2)((AnimatedSprite2)sender).Tag;
                ToggleSound(flag);
            });
            Canvas.AddSprite(flagButton);
        }
        // These asset names are assigned after the sprites are already added to Canvas, whereas
        // the tool buttons get theirs before they are added.
        ComboLabels[0].assetName = Module1.rx<string>(516474563);
        ComboLabels[1].assetName = Module1.sa<string>(-294309937);
        ComboLabels[2].assetName = Module1.rx<string>(1835096916);
        ComboLabels[3].assetName = Module1.ry<string>(1042645281);
        ComboLabels[4].assetName = Module1.ry<string>(235150513);
        ComboLabels[5].assetName = Module1.sa<string>(-2022377626);
        ComboLabels[6].assetName = Module1.rw<string>(-432046452);
        footerLabel = new TextSprite("", 10, new Microsoft.Xna.Framework.Vector2(590, 36), Microsoft.Xna.Framework.Vector2.Zero, 1, true, Microsoft.Xna.Framework.Graphics.Color.White, true);
        footerLabel.Multiline = false;
        footerLabel.TextBorder = true;
        Canvas.AddSprite(footerLabel);
        // The two static labels at y 80 and y 105 sit just above the two sample-set menus at y 90
        // and y 115.
        boundingStyle = new TextSprite(Module1.rz<string>(-1749426668), 10, new Microsoft.Xna.Framework.Vector2(2, 80), Microsoft.Xna.Framework.Vector2.Zero, 1, true, Microsoft.Xna.Framework.Graphics.Color.White, false);
        Canvas.AddSprite(boundingStyle);
        selectionStyle = new TextSprite(Module1.rw<string>(-241271114), 10, new Microsoft.Xna.Framework.Vector2(2, 105), Microsoft.Xna.Framework.Vector2.Zero, 1, true, Microsoft.Xna.Framework.Graphics.Color.White, false);
        Canvas.AddSprite(selectionStyle);
        // The menu lists the sample sets None, Normal, Soft and Drum and starts with None
        // selected; a change is handled by OnSampleSetChanged.
        gridSnapSettings = new ContextMenu(Canvas, "", new Microsoft.Xna.Framework.Vector2(0, 90), 48, 100, false);
        gridSnapSettings.AddEntry(Module1.rw<string>(1987625645), (object)osu.Audio.SampleSet.None);
        gridSnapSettings.AddEntry(Module1.ry<string>(-1042014085), (object)osu.Audio.SampleSet.Normal);
        gridSnapSettings.AddEntry(Module1.rx<string>(954705763), (object)osu.Audio.SampleSet.Soft);
        gridSnapSettings.AddEntry(Module1.ry<string>(449380064), (object)osu.Audio.SampleSet.Drum);
        gridSnapSettings.SetSelected((object)osu.Audio.SampleSet.None, true);
        gridSnapSettings.Changed += new System.EventHandler(OnSampleSetChanged);
        // This second menu offers the same four sample sets but applies the choice inline, either
        // to the active slider group or to the selected objects.
        distanceSnapSettings = new ContextMenu(Canvas, "", new Microsoft.Xna.Framework.Vector2(0, 115), 48, 100, false);
        distanceSnapSettings.AddEntry(Module1.rw<string>(1987625645), (object)osu.Audio.SampleSet.None);
        distanceSnapSettings.AddEntry(Module1.rw<string>(709904946), (object)osu.Audio.SampleSet.Normal);
        distanceSnapSettings.AddEntry(Module1.rw<string>(-1675372717), (object)osu.Audio.SampleSet.Soft);
        distanceSnapSettings.AddEntry(Module1.ry<string>(449380064), (object)osu.Audio.SampleSet.Drum);
        distanceSnapSettings.SetSelected((object)osu.Audio.SampleSet.None, true);
        distanceSnapSettings.Changed += new System.EventHandler((object sender, System.EventArgs args) => {
            // PendingTarget holds the entry object given to AddEntry, so unboxing it yields the
            // chosen SampleSet.
            osu.Audio.SampleSet sampleSet = (osu.Audio.SampleSet)distanceSnapSettings.PendingTarget;
            // The cast to object forces a plain reference null check. When a group is active, only
            // that group is changed and the selection loop below is skipped.
            if ((object)ActiveGroup != null) {
                bool headSelected = ActiveGroup.StartCircle.Selected;
                // The predicate is created on first use and stored in
                // PredicateCache.SelectedFilterB, so later changes reuse the same delegate instead
                // of allocating a new one.
                System.Collections.Generic.List<HitCircleWithFade> selectedCircles = ActiveGroup.EndCircles.FindAll(ComposeScreen.PredicateCache.SelectedFilterB ?? (ComposeScreen.PredicateCache.SelectedFilterB = new System.Predicate<HitCircleWithFade>(ComposeScreen.PredicateCache.Instance.IsSelectedSlider)));
                // If the head or any end circle is selected, the sample set is written per node;
                // otherwise it goes to the whole group through SampleSetAdditions.
                if (headSelected || selectedCircles.Count > 0) {
                    // PopulateSamples runs before SampleSetsTail is written. The writes below
                    // index up to EndCircles.Count, so the array needs at least one slot more than
                    // there are end circles.
                    ActiveGroup.PopulateSamples();
                    ActiveGroup.HideSliderBody();
                    if (headSelected) {
                        // Slot 0 of SampleSetsTail belongs to the start circle.
                        ActiveGroup.SampleSetsTail[0] = sampleSet;
                    }
                    for (int i = 0; i < ActiveGroup.EndCircles.Count; i++) {
                        if (ActiveGroup.EndCircles[i].Selected) {
                            // End circle i uses slot i + 1; with two end circles, selecting only
                            // the second writes slot 2.
                            ActiveGroup.SampleSetsTail[i + 1] = sampleSet;
                        }
                    }
                    // Returning here keeps the per-node change from also overwriting the
                    // group-wide SampleSetAdditions.
                    return;
                }
                ActiveGroup.SampleSetAdditions = sampleSet;
                return;
            }
            // With no active group, every selected object gets the set; an empty selection changes
            // nothing.
            foreach (HitObject hitObject in SelectedObjects) {
                hitObject.SampleSetAdditions = sampleSet;
            }
        });
        overlayArrow = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(-543064369)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(10, 70), 1, true, Microsoft.Xna.Framework.Graphics.Color.White);
        overlayArrow.scaleValue = 0.8f;
        overlayArrow.hasAnimations = true;
        // The pending transformation scales from 0.9 back to 0.8, which matches the resting
        // scaleValue set just above.
        overlayArrow.PendingTransformation = new Transformation(osu.Graphics.Sprites.TransformationType.Scale, 0.9f, 0.8f, 0, 200);
        // 1.5707964 is π/2, so the arrow starts turned 90 degrees; the click handler flips it
        // between +π/2 and −π/2.
        overlayArrow.rotation = 1.5707964f;
        // The handler reads LanePanel only when it runs, so assigning LanePanel further down still
        // works; a click raised before that assignment would find it null.
        overlayArrow.Completed += new System.EventHandler((object sender, System.EventArgs args) => {
            IsPanelOpen = !IsPanelOpen;
            if (IsPanelOpen) {
                // Opening fades the panel to 0.7 over 200, the same value as its initial Opacity,
                // and closing fades it out over 200.
                LanePanel.FadeTo(0.7f, 200, FadeDirection.In);
                overlayArrow.rotation = -1.5707964f;
                return;
            }
            LanePanel.FadeOut(200);
            overlayArrow.rotation = 1.5707964f;
        });
        Canvas.AddSprite(overlayArrow);
        // The panel is one white pixel stretched by Scale.X to DefaultBeatLength + 20, so a beat
        // length of 300 gives 320. It is added to Session.BackLayer rather than Canvas.
        LanePanel = new AnimatedSprite2(GameHost.WhitePixel, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(18, 60), 0.68f, true, Microsoft.Xna.Framework.Graphics.Color.TransparentBlack);
        LanePanel.Opacity = 0.7f;
        LanePanel.isCulledOnScreen = true;
        LanePanel.Scale.X = Session.DefaultBeatLength + 20;
        LanePanel.scaleValue = 1.6f;
        Session.BackLayer.AddSprite(LanePanel);
        // The base OnStart runs last, after every sprite and handler above has been created.
        base.OnStart();
    }
}
