/*
 * Reads the selected beatmap file into a list of lines once and then makes separate passes over
 * that list: one for colours, bookmarks, breaks and stack leniency, one for the storyboard in
 * [Events], and one for the hit objects. Load drives the order: it fills the line list, hands the
 * sorted timing points to AudioEngine, reads the headers, then calls UpdateState, which sets the
 * difficulty values before it unloads and reads the objects. Each pass tracks the current section
 * and skips any line that does not parse. Save writes the kept lines back, replacing the timing
 * and object sections from the current state, and then takes the written text as its new line
 * list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.Audio;
using osu.GameplayElements.HitObjects;
using osu.GameplayElements.HitObjects.Osu;
using osu_common;
using StoryLayer = osu.GameplayElements.Events.StoryLayer;

/// <summary>
/// Reading and writing the beatmap file. BeatmapEntry.Reload reads the general, metadata and
/// difficulty values and the timing points (through cve); this part reads what play needs on top:
/// the hit objects, combo colours, breaks, bookmarks and stack leniency, and writes objects and
/// timing back for the editor.
/// </summary>
internal partial class BeatmapData
{
    /// <summary>
    /// The lines of the beatmap file as last read; the object pass and the writer work on them.
    /// </summary>
    private List<string> fileLines = new List<string>();

    /// <summary>
    /// Every number is parsed and written with the invariant culture, so "1.5" reads the same
    /// whatever decimal separator the user's locale has.
    /// </summary>
    private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

    /// <summary>
    /// Loads the selected beatmap: its values, timing, events and hit objects. A temporary load
    /// (for analysis) is not listed in LoadedInstances.
    /// </summary>
    internal bool Load(bool temporary = false)
    {
        // Fails when no beatmap is selected or when the entry's own reload returns false.
        BeatmapEntry entry = BeatmapLibrary.SelectedBeatmapEntry;
        if (entry == null || !entry.Reload())
            return false;

        // Cleared first so lines from a previously loaded beatmap never mix with this one.
        fileLines.Clear();
        using (Stream stream = entry.OpenOsuFile())
        {
            // A missing stream ends the load with an empty line list.
            if (stream == null)
                return false;
            using (StreamReader reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                    fileLines.Add(line);
            }
        }

        // A sorted copy goes to AudioEngine; the entry's own list keeps its order.
        List<TimingPoint> timingPoints = new List<TimingPoint>(entry.timingPoints);
        timingPoints.Sort((a, b) => a.Offset.CompareTo(b.Offset));
        AudioEngine.TimingPoints = timingPoints;

        // Events is created once and kept across loads, which is why ReadStoryboard skips reading
        // when it already holds elements.
        if (Events == null)
            Events = new StoryboardController(this);
        ReadHeaders();

        // With reload set, UpdateState first computes the difficulty values and then unloads and
        // reads the hit objects, so the objects are built after those values are in place.
        UpdateState(true, false);
        // Runs after the objects exist; each gets its kiai flag from the timing point 5 ms after
        // its start.
        RefreshTimingSections(false);
        loaded = true;
        LayoutBars();
        LoadComponents();
        // The Contains check keeps a reload of the same instance from being listed twice.
        if (!temporary && !LoadedInstances.Contains(this))
            LoadedInstances.Add(this);
        // A file that loads but has no hit objects still reports false.
        return HitObjects.Count > 0;
    }

    /// <summary>
    /// Reads general, editor, colour and event values that BeatmapEntry does not keep.
    /// </summary>
    private void ReadHeaders()
    {
        // Reset on every read, so a value from the previous beatmap does not survive when this
        // file lacks the key.
        StackLeniency = 0.7f;
        SliderBodyColour = Color.White;
        Bookmarks.Clear();
        // Keyed by combo number, so the colours come out in number order whatever the file order,
        // and a repeated number keeps its last colour; Combo3 then Combo1 gives the list [Combo1,
        // Combo3], and gaps in the numbering collapse.
        SortedDictionary<int, Color> colours = new SortedDictionary<int, Color>();
        List<BreakPeriod> breaks = new List<BreakPeriod>();

        BeatmapSection section = BeatmapSection.Unknown;
        foreach (string rawLine in fileLines)
        {
            string line = rawLine.Trim();
            if (line.Length == 0 || line.StartsWith("//"))
                continue;
            // A bracketed line switches the section; a header that names no BeatmapSection value
            // falls back to Unknown, whose lines the switch ignores.
            if (line[0] == '[' && line[line.Length - 1] == ']')
            {
                if (!TryParseSection(line, out section))
                    section = BeatmapSection.Unknown;
                // The pass stops at [HitObjects], so no section after it is read here.
                if (section == BeatmapSection.HitObjects)
                    break;
                continue;
            }
            string key, value;
            // A line without a colon gives an empty key and the whole line as value; event lines
            // are read from the raw line instead.
            SplitKeyValue(line, out key, out value);
            // A bad number only skips its own line; the remaining lines are still read.
            try
            {
                switch (section)
                {
                    case BeatmapSection.General:
                        if (key == "StackLeniency")
                            StackLeniency = Math.Max(0f, Math.Min(1f, float.Parse(value, Invariant)));
                        break;
                    case BeatmapSection.Editor:
                        if (key == "Bookmarks")
                        {
                            // Empty entries are dropped, so "100,,200" gives two bookmarks; a bad
                            // entry throws and ends the line, but the bookmarks already added
                            // before it stay.
                            foreach (string part in value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                                Bookmarks.Add(int.Parse(part.Trim(), Invariant));
                        }
                        break;
                    case BeatmapSection.Colours:
                        // The number follows "Combo": "Combo3" gives 3, while a key such as
                        // "ComboX" fails TryParse and is ignored.
                        if (key.StartsWith("Combo"))
                        {
                            int number;
                            if (int.TryParse(key.Substring(5), out number))
                                colours[number] = ParseColour(value);
                        }
                        else if (key == "SliderBody")
                            SliderBodyColour = ParseColour(value);
                        break;
                    case BeatmapSection.Events:
                        // A break line is "2,start,end" or "Break,start,end": "2,1000,5000" gives
                        // a break from 1000 to 5000.
                        string[] parts = line.Split(',');
                        if (parts.Length >= 3 && (parts[0] == "2" || parts[0] == "Break"))
                            breaks.Add(new BreakPeriod(int.Parse(parts[1].Trim(), Invariant), int.Parse(parts[2].Trim(), Invariant)));
                        break;
                }
            }
            catch (FormatException)
            {
            }
            catch (OverflowException)
            {
            }
        }

        // Emptied and refilled, so it ends up empty when the file has no combo colours.
        ComboColours.Clear();
        ComboColours.AddRange(colours.Values);

        StoryboardController events = Events;
        if (events != null)
        {
            // The break list is replaced by this read's breaks rather than appended to.
            if (events.BreakPeriods == null)
                events.BreakPeriods = new List<BreakPeriod>();
            events.BreakPeriods.Clear();
            events.BreakPeriods.AddRange(breaks);
            ReadStoryboard(events);
        }
    }

    /// <summary>
    /// Reads the storyboard of the [Events] section: the background image and video, the samples
    /// (played through AudioEngine at their times), and the sprites and animations with their
    /// commands (the indented lines under them; a loop's commands, one level deeper, repeat its
    /// count of times from its start; a trigger's run each time it fires).
    /// </summary>
    private void ReadStoryboard(StoryboardController events)
    {
        // A reload of the same beatmap keeps the elements read the first time.
        if (events.AllElements.Count > 0)
            return;
        // State carried from line to line: the element being built, a pending loop with its start
        // and count, and a pending trigger.
        bool inEvents = false;
        StoryboardObject element = null;
        List<Transformation> loop = null;
        int loopStart = 0, loopCount = 0;
        TriggerEvent trigger = null;
        foreach (string rawLine in fileLines)
        {
            string line = rawLine.Trim();
            if (line.Length == 0 || line.StartsWith("//"))
                continue;
            // Depth counts leading spaces or underscores, one level each: " F,..." has depth 1, "
            // F,..." or "__F,..." depth 2.
            int depth = rawLine.Length - rawLine.TrimStart(' ', '_').Length;
            // A header, a new top-level line, or a depth-1 line while a loop or trigger is open
            // closes that loop (expanding its commands onto the element) and hands the trigger to
            // the element; so a loop's commands sit at depth 2 and the next depth-1 line ends it.
            if (line[0] == '[' || depth == 0 || depth == 1 && (loop != null || trigger != null))
            {
                EndLoop(element, loop, loopStart, loopCount);
                loop = null;
                if (trigger != null)
                    element.RegisterEvent(trigger);
                trigger = null;
            }
            // A header or top-level line also finishes the current element and registers it with
            // the controller.
            if (line[0] == '[' || depth == 0)
            {
                if (element != null)
                    events.RegisterElement(element);
                element = null;
            }
            if (line[0] == '[')
            {
                // Only lines inside [Events] are read; every other section's lines are skipped
                // after the closing steps above.
                inEvents = line == "[Events]";
                continue;
            }
            if (!inEvents)
                continue;
            // A malformed line is skipped: bad numbers, enum names that Enum.Parse rejects and
            // missing fields are each caught below.
            string[] parts = line.Split(',');
            try
            {
                if (depth == 0)
                {
                    switch (parts[0])
                    {
                        case "0":
                        case "1":
                        case "Video":
                            // Field 1 is the time and field 2 the file name with its quotes
                            // removed: `0,0,"bg.jpg"` loads bg.jpg at 0. Element stays null after
                            // these and after samples, so indented commands under them are
                            // ignored.
                            events.LoadStoryboardElement(parts[2].Trim('"'), int.Parse(parts[1], Invariant));
                            break;
                        case "Sample":
                            // "Sample,time,layer,file[,volume]"; the volume is 100 when the field
                            // is missing.
                            string sample = parts[3].Trim('"');
                            events.RegisterElement(new StoryboardSample(AudioEngine.GetStoryboardSample(sample), sample, int.Parse(parts[1], Invariant),
                                (StoryLayer)Enum.Parse(typeof(StoryLayer), parts[2]), parts.Length > 4 ? int.Parse(parts[4], Invariant) : 100));
                            break;
                        case "Sprite":
                        case "Animation":
                            // "kind,layer,origin,file,x,y", and for an animation "frames,delay[,loop]";
                            // an animation's frames are its file name with the frame number before the extension.
                            string file = parts[3].Trim('"');
                            Vector2 position = new Vector2(float.Parse(parts[4], Invariant), float.Parse(parts[5], Invariant));
                            Anchor origin = (Anchor)Enum.Parse(typeof(Anchor), parts[2]);
                            StoryLayer layer = (StoryLayer)Enum.Parse(typeof(StoryLayer), parts[1]);
                            element = parts[0] == "Sprite" ? new StoryboardSprite(file, position, origin, layer)
                                : (StoryboardObject)new AnimatedStoryboardSprite(file.Insert(file.Length - Path.GetExtension(file).Length, "<INDEX>"), position, origin, layer, int.Parse(parts[6], Invariant), double.Parse(parts[7], Invariant), false,
                                    parts.Length > 8 ? (LoopMode)Enum.Parse(typeof(LoopMode), parts[8]) : default(LoopMode));
                            break;
                    }
                    if (element != null)
                    {
                        // Start and end begin inverted, so the first command's Min and Max set
                        // them to that command's own times; an element with no commands keeps
                        // these extremes.
                        element.StartTime = int.MaxValue;
                        element.EndTime = int.MinValue;
                    }
                }
                else if (element != null && parts[0] == "T")
                {
                    // A trigger's commands count their times from its firing.
                    trigger = new TriggerEvent((SoundEffectType)Enum.Parse(typeof(SoundEffectType), parts[1]), int.Parse(parts[2], Invariant), parts.Length > 3 ? int.Parse(parts[3], Invariant) : 0);
                }
                else if (element != null && parts[0] == "L")
                {
                    // "L,start,count"; commands go into this list until the loop is closed and
                    // expanded by EndLoop.
                    loop = new List<Transformation>();
                    loopStart = int.Parse(parts[1], Invariant);
                    loopCount = int.Parse(parts[2], Invariant);
                }
                else if (element != null)
                {
                    // An unknown command type gives null and is skipped. A command goes to the
                    // open trigger first, else to the open loop, else straight onto the element.
                    Transformation command = ReadCommand(parts);
                    if (command == null)
                        continue;
                    if (trigger != null)
                        trigger.Commands.Add(command);
                    else if (loop != null)
                        loop.Add(command);
                    else
                        AddCommand(element, command);
                }
            }
            catch (FormatException)
            {
            }
            catch (ArgumentException)
            {
            }
            catch (IndexOutOfRangeException)
            {
            }
        }
        // The file can end without another header, so any open loop, trigger and element are
        // closed here too.
        EndLoop(element, loop, loopStart, loopCount);
        if (trigger != null)
            element.RegisterEvent(trigger);
        if (element != null)
            events.RegisterElement(element);
    }

    /// <summary>
    /// A loop's commands, their times counted from the loop's start, played its count of times one
    /// after another.
    /// </summary>
    private static void EndLoop(StoryboardObject element, List<Transformation> loop, int start, int count)
    {
        // Nothing is expanded without an element or with no commands; a count of zero or less adds
        // nothing.
        if (element == null || loop == null || loop.Count == 0)
            return;
        // The loop's length is the latest end time among its commands. For a loop starting at 1000
        // with count 2 and commands 0–500 and 200–800, length is 800, giving 1000–1500 and
        // 1200–1800, then 1800–2300 and 2000–2600.
        int length = 0;
        foreach (Transformation command in loop)
            length = Math.Max(length, command.EndTime);
        for (int i = 0; i < count; i++)
        {
            foreach (Transformation command in loop)
            {
                // Each repeat adds a clone with shifted times; the loop's own commands are never
                // added.
                Transformation copy = command.Clone();
                copy.StartTime = command.StartTime + start + i * length;
                copy.EndTime = command.EndTime + start + i * length;
                AddCommand(element, copy);
            }
        }
    }

    private static void AddCommand(StoryboardObject element, Transformation command)
    {
        // The command goes to the container's list and, for a StoryboardSprite, also to its own
        // list; the element's start and end widen to cover it.
        element.Container.transformations.Add(command);
        StoryboardSprite sprite = element as StoryboardSprite;
        if (sprite != null)
            sprite.Transformations.Add(command);
        element.StartTime = Math.Min(element.StartTime, command.StartTime);
        element.EndTime = Math.Max(element.EndTime, command.EndTime);
    }

    /// <summary>
    /// One command: "type,easing,start,end,values" (an empty end is the start; without end values
    /// the value holds). Easing 1 slows toward the end, 2 toward the start.
    /// </summary>
    private static Transformation ReadCommand(string[] parts)
    {
        // Easing "1" maps to In and "2" to Out; any other value to None.
        FadeDirection easing = parts[1] == "1" ? FadeDirection.In : parts[1] == "2" ? FadeDirection.Out : FadeDirection.None;
        int start = int.Parse(parts[2], Invariant);
        // An empty end field makes the command instant: "F,0,1000,,1" has start and end 1000.
        int end = parts[3].Length == 0 ? start : int.Parse(parts[3], Invariant);
        // The values are every field from the fifth on; with fewer than four fields the index
        // above throws and the caller skips the line.
        float[] values = new float[parts.Length - 4];
        for (int i = 0; i < values.Length; i++)
            values[i] = float.Parse(parts[i + 4], Invariant);
        switch (parts[0])
        {
            case "F":
            case "S":
            case "R":
            case "MX":
            case "MY":
                osu.Graphics.Sprites.TransformationType type = parts[0] == "F" ? osu.Graphics.Sprites.TransformationType.Fade : parts[0] == "S" ? osu.Graphics.Sprites.TransformationType.Scale
                    : parts[0] == "R" ? osu.Graphics.Sprites.TransformationType.Rotation : parts[0] == "MX" ? osu.Graphics.Sprites.TransformationType.MovementX : osu.Graphics.Sprites.TransformationType.MovementY;
                // One value means it holds: "F,0,0,1000,0,1" fades 0 to 1 over 0–1000, while
                // "F,0,0,1000,1" stays at 1. A command with no values throws here and is skipped
                // by the caller.
                return new Transformation(type, values[0], values[values.Length > 1 ? 1 : 0], start, end, easing);
            case "M":
            case "V":
                // Movement and vector scale take x,y pairs; the target pair is used only when four
                // or more values are present, else the start pair holds.
                Vector2 from = new Vector2(values[0], values[1]);
                Vector2 to = values.Length > 3 ? new Vector2(values[2], values[3]) : from;
                return new Transformation(parts[0] == "M" ? osu.Graphics.Sprites.TransformationType.Movement : osu.Graphics.Sprites.TransformationType.VectorScale, from, to, start, end, easing);
            case "C":
                // Colour takes RGB triples; six values give a target colour, fewer keep the first
                // colour.
                Color first = new Color((byte)values[0], (byte)values[1], (byte)values[2]);
                Color last = values.Length > 5 ? new Color((byte)values[3], (byte)values[4], (byte)values[5]) : first;
                return new Transformation(first, last, start, end, easing);
        }
        // Any other command letter gives null, which the caller skips.
        return null;
    }

    private static bool TryParseSection(string line, out BeatmapSection section)
    {
        section = BeatmapSection.Unknown;
        try
        {
            // Enum.Parse needs the header's name to match a BeatmapSection value exactly; an
            // unknown or empty name throws ArgumentException and gives false.
            section = (BeatmapSection)Enum.Parse(typeof(BeatmapSection), line.Trim('[', ']'));
            return true;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    private static void SplitKeyValue(string line, out string key, out string value)
    {
        // Splits at the first colon only, so "Title:a:b" gives key "Title" and value "a:b".
        int colon = line.IndexOf(':');
        if (colon < 0)
        {
            key = string.Empty;
            value = line;
            return;
        }
        key = line.Substring(0, colon).Trim();
        value = line.Substring(colon + 1).Trim();
    }

    private static Color ParseColour(string value)
    {
        string[] parts = value.Split(',');
        // Each part must fit a byte: "300,0,0" throws OverflowException, which ReadHeaders
        // catches; a fourth part is ignored.
        return new Color(byte.Parse(parts[0].Trim(), Invariant), byte.Parse(parts[1].Trim(), Invariant), byte.Parse(parts[2].Trim(), Invariant));
    }

    /// <summary>
    /// Builds the hit objects of the [HitObjects] section through the mode's factory. A line
    /// that does not parse is skipped.
    /// </summary>
    private void ReadHitObjects()
    {
        // A new factory for each read, so a mode's random choices start over the same way.
        HitFactory = CreateHitFactory();
        // The entry's timing offset is added to every object's start and end time.
        BeatmapEntry entry = BeatmapLibrary.SelectedBeatmapEntry;
        int timeOffset = entry != null ? entry.TimingOffset : 0;

        bool inObjects = false;
        foreach (string rawLine in fileLines)
        {
            string line = rawLine.Trim();
            if (line.Length == 0 || line.StartsWith("//"))
                continue;
            // Lines are skipped until the [HitObjects] header; the next header ends the pass.
            if (!inObjects)
            {
                inObjects = line == "[HitObjects]";
                continue;
            }
            if (line[0] == '[')
                break;
            // A line that fails to parse adds nothing; the lines after it are still read.
            try
            {
                ReadHitObject(line, timeOffset);
            }
            catch (FormatException)
            {
            }
            catch (IndexOutOfRangeException)
            {
            }
            catch (OverflowException)
            {
            }
        }
        // Sorted and refreshed once after all lines are added, not per line.
        Sort(false);
        Refresh(true);
    }

    private void ReadHitObject(string line, int timeOffset)
    {
        string[] parts = line.Split(',');
        // Coordinates are truncated, "256.7" giving 256; times are rounded to even at the
        // midpoint, so "1000.5" gives 1000 and "1001.5" gives 1002.
        Vector2 position = new Vector2((int)float.Parse(parts[0], Invariant), (int)float.Parse(parts[1], Invariant));
        int time = (int)Math.Round(double.Parse(parts[2], Invariant)) + timeOffset;
        int type = int.Parse(parts[3], Invariant);
        HitObjectSoundType soundType = (HitObjectSoundType)int.Parse(parts[4], Invariant);
        bool newCombo = (type & (int)HitObjectType.NewCombo) > 0;
        // Bits 4–6 of the type hold the combo offset: type 53 gives (53 >> 4) & 7 = 3.
        int comboOffset = (type >> 4) & 7;

        // Defaults used when the object has no extras field.
        SampleSet sampleSet = SampleSet.None;
        SampleSet additionSet = SampleSet.None;
        int customIndex = 0;

        // The circle bit is tested first, so a type with both circle and slider bits is read as a
        // circle.
        if ((type & (int)HitObjectType.Circle) > 0)
        {
            if (parts.Length > 5)
                ReadExtras(parts[5], out sampleSet, out additionSet, out customIndex);
            HitJudgementBase circle = HitFactory.CreateHitCircle(position, time, newCombo, soundType, comboOffset, sampleSet, additionSet);
            // The factory may return null, in which case the line adds no object.
            if (circle == null)
                return;
            circle.SampleSet = sampleSet;
            circle.SampleSetAdditions = additionSet;
            circle.CustomSampleIndex = customIndex;
            ApplyHitObject(circle);
        }
        else if ((type & (int)HitObjectType.Slider) > 0)
        {
            // Field 5 is "letter|x:y|x:y...": "C" gives Catmull, "L" linear, any other letter
            // Bezier. The start position becomes the first point, ahead of the listed ones.
            string[] curve = parts[5].Split('|');
            CurveTypes curveType = CurveTypes.Bezier;
            switch (curve[0])
            {
                case "C":
                    curveType = CurveTypes.Catmull;
                    break;
                case "L":
                    curveType = CurveTypes.Linear;
                    break;
            }
            List<Vector2> points = new List<Vector2>();
            points.Add(position);
            for (int i = 1; i < curve.Length; i++)
            {
                string[] xy = curve[i].Split(':');
                points.Add(new Vector2((int)float.Parse(xy[0], Invariant), (int)float.Parse(xy[1], Invariant)));
            }
            // Repeats are at least 1, so 0 or a negative count gives 1; a negative length gives 0,
            // as does a missing length field.
            int repeatCount = Math.Max(1, int.Parse(parts[6], Invariant));
            double length = parts.Length > 7 ? Math.Max(0, double.Parse(parts[7], Invariant)) : 0;

            List<HitObjectSoundType> edgeSounds = null;
            // Field 8 lists edge sounds separated by '|'; an empty or missing field leaves the
            // list null rather than empty.
            if (parts.Length > 8 && parts[8].Length > 0)
            {
                edgeSounds = new List<HitObjectSoundType>();
                foreach (string s in parts[8].Split('|'))
                    edgeSounds.Add((HitObjectSoundType)int.Parse(s, Invariant));
            }
            List<SampleSet> edgeSets = new List<SampleSet>();
            List<SampleSet> edgeAdditions = new List<SampleSet>();
            // Field 9 lists "set:addition" pairs; a pair without an addition gets None.
            if (parts.Length > 9 && parts[9].Length > 0)
            {
                foreach (string s in parts[9].Split('|'))
                {
                    string[] pair = s.Split(':');
                    edgeSets.Add((SampleSet)int.Parse(pair[0], Invariant));
                    edgeAdditions.Add(pair.Length > 1 ? (SampleSet)int.Parse(pair[1], Invariant) : SampleSet.None);
                }
            }
            if (parts.Length > 10)
                ReadExtras(parts[10], out sampleSet, out additionSet, out customIndex);

            SliderObjectBase slider = HitFactory.CreateSlider(position, time, newCombo, soundType, curveType, repeatCount, length, points, edgeSounds, comboOffset, sampleSet, additionSet, edgeSets, edgeAdditions);
            if (slider == null)
                return;
            slider.SampleSet = sampleSet;
            slider.SampleSetAdditions = additionSet;
            slider.CustomSampleIndex = customIndex;
            // The length is set on the object again after creation, from the parsed field.
            slider.Length = (float)length;
            ApplyHitObject(slider);
        }
        else if ((type & ((int)HitObjectType.Spinner | 128)) > 0)
        {
            // A spinner's end time is field 6; a key-mode hold's is the first part of field 6.
            string endField = parts[5];
            string extras = parts.Length > 6 ? parts[6] : null;
            // A hold keeps "end:extras" in field 5, so "1500:0:0:0:0:" gives end 1500 and extras
            // "0:0:0:0:"; a spinner has its end alone in field 5 and extras in field 6.
            int colon = endField.IndexOf(':');
            if (colon >= 0)
            {
                extras = endField.Substring(colon + 1);
                endField = endField.Substring(0, colon);
            }
            // The end is clamped to the start: start 1000 with end 900 gives 1000.
            int endTime = Math.Max(time, (int)Math.Round(double.Parse(endField, Invariant)) + timeOffset);
            if (extras != null)
                ReadExtras(extras, out sampleSet, out additionSet, out customIndex);
            HoldObjectBase hold = HitFactory.CreateHold(time, endTime, soundType, sampleSet, additionSet);
            if (hold == null)
                return;
            hold.SampleSet = sampleSet;
            hold.SampleSetAdditions = additionSet;
            hold.CustomSampleIndex = customIndex;
            // The new-combo flag is only ever set here, never cleared, because CreateHold is not
            // given it.
            if (newCombo)
                hold.NewCombo = true;
            ApplyHitObject(hold);
        }
    }

    /// <summary>
    /// Reads "sampleSet:additionSet:customIndex[:volume:file]".
    /// </summary>
    private static void ReadExtras(string field, out SampleSet sampleSet, out SampleSet additionSet, out int customIndex)
    {
        // TryParse leaves a non-numeric part at its default without throwing: "x:2" gives sample
        // set None and addition set 2.
        sampleSet = SampleSet.None;
        additionSet = SampleSet.None;
        customIndex = 0;
        string[] parts = field.Split(':');
        int value;
        if (parts.Length > 0 && int.TryParse(parts[0], NumberStyles.Integer, Invariant, out value))
            sampleSet = (SampleSet)value;
        if (parts.Length > 1 && int.TryParse(parts[1], NumberStyles.Integer, Invariant, out value))
            additionSet = (SampleSet)value;
        if (parts.Length > 2 && int.TryParse(parts[2], NumberStyles.Integer, Invariant, out value))
            customIndex = value;
    }

    #region Timing point lines

    /// <summary>
    /// Parses a [TimingPoints] line: "offset,beatLength,meter,sampleSet,customSamples,volume,
    /// timingChange,effects", of which old files have only the first few. Lines that do not
    /// parse give null.
    /// </summary>
    internal static TimingPoint cve(string line, int offset, int volume, SampleSet defaultSampleSet)
    {
        string[] parts = line.Split(',');
        // Fewer than two fields gives null.
        if (parts.Length < 2)
            return null;
        try
        {
            // The offset is added to the parsed time.
            double time = double.Parse(parts[0].Trim(), Invariant) + offset;
            double beatLength = double.Parse(parts[1].Trim(), Invariant);
            // Missing trailing fields fall back to meter 4, the given sample set, default custom
            // samples, the given volume and no effects.
            int meter = parts.Length > 2 ? int.Parse(parts[2].Trim(), Invariant) : 4;
            SampleSet sampleSet = parts.Length > 3 ? (SampleSet)int.Parse(parts[3].Trim(), Invariant) : defaultSampleSet;
            SkinChoice customSamples = parts.Length > 4 ? (SkinChoice)int.Parse(parts[4].Trim(), Invariant) : SkinChoice.Default;
            int pointVolume = parts.Length > 5 ? int.Parse(parts[5].Trim(), Invariant) : volume;
            // Without the field, a negative beat length marks an inherited point.
            bool timingChange = parts.Length > 6 ? parts[6].Trim() == "1" : beatLength >= 0;
            TimingEffects effects = parts.Length > 7 ? (TimingEffects)int.Parse(parts[7].Trim(), Invariant) : TimingEffects.None;
            // A sample set of None in the file is replaced by the default set.
            if (sampleSet == SampleSet.None)
                sampleSet = defaultSampleSet;
            // A meter of 0 is stored as 4.
            return new TimingPoint(time, beatLength, (TimeSignature)(meter == 0 ? 4 : meter), sampleSet, customSamples, pointVolume, timingChange, effects);
        }
        catch (FormatException)
        {
            return null;
        }
        catch (OverflowException)
        {
            return null;
        }
    }

    private static string WriteTimingPoint(TimingPoint point)
    {
        // Writes all eight fields whatever the source line held; the offset is rounded to an
        // integer and the beat length is written in full.
        return string.Format(Invariant, "{0},{1},{2},{3},{4},{5},{6},{7}",
            (int)Math.Round(point.Offset), point.BeatLength, (int)point.TimeSignature, (int)point.SampleSet,
            (int)point.CustomSamples, point.Volume, point.TimingChange ? 1 : 0, (int)point.EffectFlags);
    }

    /// <summary>
    /// The timing points as [TimingPoints] lines, for the clipboard.
    /// </summary>
    internal static string cvc(List<TimingPoint> points)
    {
        // One line per point, in list order.
        StringBuilder text = new StringBuilder();
        foreach (TimingPoint point in points)
            text.AppendLine(WriteTimingPoint(point));
        return text.ToString();
    }

    /// <summary>
    /// Reads timing points from clipboard text; success is false when a line does not parse or
    /// none is there. With checkOnly the points are not kept.
    /// </summary>
    internal static List<TimingPoint> cvd(string text, out bool success, bool checkOnly)
    {
        List<TimingPoint> points = new List<TimingPoint>();
        success = false;
        // Empty text gives an empty list with success false.
        if (string.IsNullOrEmpty(text))
            return points;
        // Splits on both CR and LF with empty entries dropped, so either kind of line end works.
        foreach (string rawLine in text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
        {
            string line = rawLine.Trim();
            if (line.Length == 0)
                continue;
            // Clipboard lines get no offset, volume 100 and the Normal sample set as defaults.
            TimingPoint point = cve(line, 0, 100, SampleSet.Normal);
            // The first bad line stops the read: the points gathered so far come back with success
            // false.
            if (point == null)
                return points;
            if (!checkOnly)
                points.Add(point);
        }
        // Without checkOnly, success needs at least one point; with checkOnly it is true once
        // every non-blank line has parsed.
        success = checkOnly || points.Count > 0;
        return points;
    }

    #endregion

    #region Writing

    /// <summary>
    /// Sets a "key: value" line of a section, as the editor's song setup does, so that the next
    /// Save writes it. A missing line is added at the end of its section; a missing section is
    /// left alone.
    /// </summary>
    internal void SetFileValue(string section, string key, string value)
    {
        // The header is matched on its trimmed text; if the section is missing nothing is written.
        int start = fileLines.FindIndex(l => l.Trim() == "[" + section + "]");
        if (start < 0)
            return;
        int end = start + 1;
        // Scans up to the next header and replaces the first line whose key matches, written as
        // "key:value" without a space.
        while (end < fileLines.Count && !fileLines[end].Trim().StartsWith("["))
        {
            string line = fileLines[end];
            int colon = line.IndexOf(':');
            if (colon > 0 && line.Substring(0, colon).Trim() == key)
            {
                fileLines[end] = key + ":" + value;
                return;
            }
            end++;
        }
        // Before the blank lines that end the section.
        while (end > start + 1 && fileLines[end - 1].Trim().Length == 0)
            end--;
        // For "[Metadata]", "Title:x", "", "[Difficulty]" a new key goes right after "Title:x",
        // ahead of the blank line.
        fileLines.Insert(end, key + ":" + value);
    }

    /// <summary>
    /// Writes the beatmap file again: every section as read, with bookmarks, timing points and hit
    /// objects from the current state. Returns false when the file cannot be written (packaged
    /// beatmaps, no file).
    /// </summary>
    internal bool Save(bool force = false, bool keepHistory = false, bool quiet = false)
    {
        BeatmapEntry entry = BeatmapLibrary.SelectedBeatmapEntry;
        // Fails without a selected entry, for a packaged entry, or when it has no file path.
        if (entry == null || entry.IsPackaged || string.IsNullOrEmpty(entry.FullFilePath))
            return false;

        StringBuilder text = new StringBuilder();
        // While skipping, the original lines of [TimingPoints] and [HitObjects] are dropped, since
        // both are written fresh from the current state.
        bool skipping = false;
        bool wroteEditor = false;
        foreach (string rawLine in fileLines)
        {
            string line = rawLine.Trim();
            // Header lines are written trimmed; other lines keep their raw text.
            if (line.Length > 0 && line[0] == '[' && line[line.Length - 1] == ']')
            {
                skipping = line == "[TimingPoints]" || line == "[HitObjects]";
                text.AppendLine(line);
                if (line == "[TimingPoints]")
                {
                    // Timing points come from AudioEngine, followed by a blank line.
                    foreach (TimingPoint point in AudioEngine.TimingPoints)
                        text.AppendLine(WriteTimingPoint(point));
                    text.AppendLine();
                }
                else if (line == "[HitObjects]")
                {
                    // Objects for which WriteHitObject returns null are left out of the file.
                    foreach (HitObject hitObject in HitObjects)
                    {
                        string objectLine = WriteHitObject(hitObject);
                        if (objectLine != null)
                            text.AppendLine(objectLine);
                    }
                }
                else if (line == "[Editor]")
                {
                    // The bookmarks line is written straight after the [Editor] header when there
                    // are any; without an [Editor] section no bookmarks are written.
                    wroteEditor = true;
                    if (Bookmarks.Count > 0)
                        text.AppendLine("Bookmarks: " + string.Join(",", Bookmarks.ConvertAll(b => b.ToString(Invariant)).ToArray()));
                }
                continue;
            }
            if (skipping)
                continue;
            // Once [Editor] has been seen, any later line starting with "Bookmarks" is dropped, so
            // the old line is not written next to the new one.
            if (wroteEditor && line.StartsWith("Bookmarks"))
                continue;
            text.AppendLine(rawLine);
        }

        try
        {
            // A write failure returns false and leaves the line list as it was.
            File.WriteAllText(entry.FullFilePath, text.ToString());
        }
        catch (IOException)
        {
            return false;
        }
        catch (UnauthorizedAccessException)
        {
            return false;
        }
        // The written text becomes the new line list with line ends normalised, so a later
        // SetFileValue or Save works on what is on disk; the trailing newline leaves an empty last
        // entry.
        fileLines = new List<string>(text.ToString().Replace("\r\n", "\n").Split('\n'));
        // Cleared only after a successful write.
        BookmarksChanged = false;
        return true;
    }

    private static string WriteExtras(HitObject hitObject)
    {
        // Writes "set:addition:index:0:", with volume 0 and an empty file name.
        return string.Format(Invariant, "{0}:{1}:{2}:0:", (int)hitObject.SampleSet, (int)hitObject.SampleSetAdditions, hitObject.CustomSampleIndex);
    }

    private static string WriteHitObject(HitObject hitObject)
    {
        // Only the circle, slider and spinner bits are kept; the new-combo bit and the offset bits
        // are added back from the object, ComboOffset 3 giving 3 << 4 = 48.
        int type = (int)(hitObject.Type & (HitObjectType.Circle | HitObjectType.Slider | HitObjectType.Spinner));
        if (hitObject.NewCombo)
            type |= (int)HitObjectType.NewCombo | ((hitObject.ComboOffset & 7) << 4);
        // The stack offset is added back: with radius 32 and StackCount 2 each axis moves by 6.4
        // before truncation.
        Vector2 position = hitObject.Position + new Vector2(HitObjectRadius / 10f, HitObjectRadius / 10f) * hitObject.StackCount;
        string head = string.Format(Invariant, "{0},{1},{2},", (int)position.X, (int)position.Y, hitObject.StartTime);

        ManiaHitObject note = hitObject as ManiaHitObject;
        if (note != null)
        {
            // A key-mode note is written at its column's centre with y 192: with 4 columns, column
            // 1 gives 1.5 × 128 = 192.
            int columns = Math.Max(1, ColumnLayout.ColumnCount);
            int x = (int)((note.Column + 0.5f) * 512f / columns);
            if (note.NoteType == NoteType.Long)
                return string.Format(Invariant, "{0},192,{1},{2},{3},{4}:{5}", x, note.StartTime, 128 | (type & ~7), (int)note.SoundType, note.EndTime, WriteExtras(note));
            return string.Format(Invariant, "{0},192,{1},{2},{3},{4}", x, note.StartTime, 1 | (type & ~7), (int)note.SoundType, WriteExtras(note));
        }

        SliderObject slider = hitObject as SliderObject;
        if (slider != null)
        {
            StringBuilder line = new StringBuilder(head);
            line.Append(type.ToString(Invariant)).Append(',').Append(((int)slider.SoundType).ToString(Invariant)).Append(',');
            // The curve letter is followed by every point but the first, since the first is the
            // start already written in the head; each point gets the same stack offset.
            line.Append(slider.CurveType == CurveTypes.Catmull ? 'C' : slider.CurveType == CurveTypes.Linear ? 'L' : 'B');
            for (int i = 1; i < slider.CurvePoints.Count; i++)
            {
                Vector2 point = slider.CurvePoints[i] + new Vector2(HitObjectRadius / 10f, HitObjectRadius / 10f) * slider.StackCount;
                line.Append('|').Append(((int)point.X).ToString(Invariant)).Append(':').Append(((int)point.Y).ToString(Invariant));
            }
            line.Append(',').Append(slider.RepeatCount.ToString(Invariant)).Append(',').Append(slider.PixelLength.ToString(Invariant));
            // Edge sounds, edge sample sets and extras are written only when the slider does not
            // use default samples and has sound types; otherwise the line ends after the length
            // and the reader uses its defaults.
            if (!slider.UsesDefaultSamples && slider.SoundTypes.Count > 0)
            {
                line.Append(',');
                for (int i = 0; i < slider.SoundTypes.Count; i++)
                    line.Append(i > 0 ? "|" : "").Append(((int)slider.SoundTypes[i]).ToString(Invariant));
                line.Append(',');
                for (int i = 0; i < slider.SoundTypes.Count; i++)
                {
                    // A sample set list shorter than the sound types is padded with None.
                    SampleSet set = i < slider.NodeSampleSets.Count ? slider.NodeSampleSets[i] : SampleSet.None;
                    SampleSet addition = i < slider.SampleSetsTail.Count ? slider.SampleSetsTail[i] : SampleSet.None;
                    line.Append(i > 0 ? "|" : "").Append(((int)set).ToString(Invariant)).Append(':').Append(((int)addition).ToString(Invariant));
                }
                line.Append(',').Append(WriteExtras(slider));
            }
            return line.ToString();
        }

        // A spinner is written at 256,192 with its end time in field 5 and extras in field 6, the
        // layout the reader expects for spinners.
        if ((hitObject.Type & HitObjectType.Spinner) > 0)
            return string.Format(Invariant, "256,192,{0},{1},{2},{3},{4}", hitObject.StartTime, type, (int)hitObject.SoundType, hitObject.EndTime, WriteExtras(hitObject));

        // Only circles remain; any other type gives null, which Save leaves out.
        if ((hitObject.Type & HitObjectType.Circle) > 0)
            return head + string.Format(Invariant, "{0},{1},{2}", type, (int)hitObject.SoundType, WriteExtras(hitObject));
        return null;
    }

    #endregion
}
