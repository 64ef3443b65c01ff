using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using osu_common;

/// <summary>
/// Finds skin elements. A name is looked up in the selected beatmap's folder, then in the active
/// skin's folder under the game's Skins folder, then in the default skin's folder
/// (Skins/Default), as the SkinSource flags allow; a name without an extension is tried as .png,
/// .jpg and .jpeg. Art that no source has comes back as a blank 1x1 texture, unless the caller asks
/// for null. Found textures are kept until the skin changes.
/// </summary>
internal static class SkinManager
{
    internal const string DefaultSkinName = "Default";

    private static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg" };

    private static readonly object cacheLock = new object();

    private static readonly Dictionary<string, SkinTexture> cache = new Dictionary<string, SkinTexture>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Cache keys of textures found in the beatmap's folder, dropped when the beatmap changes.
    /// </summary>
    private static readonly HashSet<string> beatmapKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    private static readonly Dictionary<string, int> references = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

    private static readonly List<SkinTexture> registered = new List<SkinTexture>();

    private static string activeSkin;

    private static SkinConfig current;

    private static SkinConfig defaultConfig;

    private static IBatchRenderer sliderRenderer;

    private static InputSettings columnSettings;

    /// <summary>
    /// The default combo colours: a skin's Combo1 to Combo5 replace them.
    /// </summary>
    internal static Color[] DefaultComboColours =
    {
        new Color(255, 192, 0),
        new Color(0, 202, 0),
        new Color(18, 124, 255),
        new Color(242, 24, 57),
        new Color(255, 255, 255)
    };

    /// <summary>
    /// The colours of the active skin by name; a name the skin lacks reads as white.
    /// </summary>
    internal static readonly ColourTable Colours = new ColourTable();

    /// <summary>
    /// Whether storyboards are shown with the current beatmap.
    /// </summary>
    internal static bool ShowStoryboard = true;

    internal static string SkinsFolder
    {
        get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Skins"); }
    }

    private static string DefaultFolder
    {
        get { return Path.Combine(SkinsFolder, DefaultSkinName); }
    }

    /// <summary>
    /// The folder name of the skin in use: the configured one, or a beatmap's own while it plays.
    /// </summary>
    internal static string ActiveSkin
    {
        get { return activeSkin ?? (string.IsNullOrEmpty(ConfigManager.Skin) ? DefaultSkinName : ConfigManager.Skin); }
    }

    private static string ActiveFolder
    {
        get { return Path.Combine(SkinsFolder, ActiveSkin); }
    }

    internal static bool IsDefaultSkin
    {
        get { return ActiveSkin.Equals(DefaultSkinName, StringComparison.OrdinalIgnoreCase); }
    }

    /// <summary>
    /// A skin other than the default is in use and its folder exists.
    /// </summary>
    internal static bool IsCustomSkin
    {
        get { return !IsDefaultSkin && Directory.Exists(ActiveFolder); }
    }

    /// <summary>
    /// The active skin's settings from its skin.ini.
    /// </summary>
    internal static SkinConfig Current
    {
        get
        {
            if (current == null)
            {
                current = SkinConfig.Read(Directory.Exists(ActiveFolder) ? ActiveFolder : DefaultFolder);
            }
            return current;
        }
    }

    private static SkinConfig DefaultConfig
    {
        get
        {
            if (defaultConfig == null)
            {
                defaultConfig = SkinConfig.Read(DefaultFolder);
            }
            return defaultConfig;
        }
    }

    internal static SliderStyle CurrentSliderStyle
    {
        get { return Current.SliderStyle; }
    }

    /// <summary>
    /// Skins of version 2 and later lay out hit circle numbers and the spinner the newer way.
    /// </summary>
    internal static bool UseNewLayout
    {
        get { return Current.Version >= 2; }
    }

    internal static bool UseNewSpinner
    {
        get { return Current.Version >= 2; }
    }

    /// <summary>
    /// Draws slider bodies in the active skin's combo colours: index -1 (emphasised) in the first
    /// combo colour, -2 (highlighted) in white, edged with SliderBorder.
    /// </summary>
    internal static IBatchRenderer SliderRenderer
    {
        get
        {
            if (sliderRenderer == null)
            {
                if (GameHost.UseOpenGl)
                {
                    sliderRenderer = new GradientTextureGenerator();
                }
                else
                {
                    SliderTextureGenerator generator = new SliderTextureGenerator();
                    generator.Device = Device;
                    generator.Effect = new BasicEffect(Device, null);
                    sliderRenderer = generator;
                }
                ApplySliderColours();
            }
            return sliderRenderer;
        }
    }

    /// <summary>
    /// The key layout for the column count last passed to LoadColumnConfig.
    /// </summary>
    internal static InputSettings CurrentSettings
    {
        get
        {
            if (columnSettings == null)
            {
                LoadColumnConfig(4, false);
            }
            return columnSettings;
        }
    }

    internal static GraphicsDevice Device
    {
        get { return GameHost.Instance != null && GameHost.GraphicsManager != null ? GameHost.GraphicsManager.GraphicsDevice : null; }
    }

    internal static SkinTexture LoadTexture(string name)
    {
        return LoadTexture(name, true, false, true, SkinSource.All);
    }

    /// <summary>
    /// Null when none of the sources has the texture.
    /// </summary>
    internal static SkinTexture LoadTexture(string name, SkinSource source)
    {
        return LoadTexture(name, true, true, true, source);
    }

    /// <summary>
    /// Only the active skin, null when it lacks the texture.
    /// </summary>
    internal static SkinTexture LoadFromSkin(string name)
    {
        return LoadTexture(name, true, true, true, SkinSource.Skin);
    }

    /// <param name="skinnable">False keeps the user's skin from replacing the element.</param>
    /// <param name="optional">Null instead of a blank texture when no source has it.</param>
    /// <param name="cache">Keep the texture for the next lookup of the same name.</param>
    internal static SkinTexture LoadTexture(string name, bool skinnable, bool optional, bool cache, SkinSource source)
    {
        if (!skinnable)
        {
            source &= ~SkinSource.Skin;
        }

        SkinTexture texture = string.IsNullOrEmpty(name) ? null : Find(name, source, cache);
        if (texture == null && !optional)
        {
            texture = Blank(name);
        }
        return texture;
    }

    internal static SkinTexture[] LoadAnimation(string name)
    {
        return LoadAnimation(name, SkinSource.All, true);
    }

    /// <summary>
    /// The numbered frames name-0, name-1, ... (or name0, name1, ...) of an animation; with
    /// allowSingle, a lone image of the name alone when it has no numbered frames. Never empty: a
    /// missing animation is one blank frame.
    /// </summary>
    internal static SkinTexture[] LoadAnimation(string name, SkinSource source, bool allowSingle)
    {
        SkinTexture[] frames = FindFrames(name, source, allowSingle);
        return frames.Length > 0 ? frames : new[] { Blank(name) };
    }

    /// <summary>
    /// Like LoadAnimation, but empty when no source has the element.
    /// </summary>
    internal static SkinTexture[] LoadTextures(string name)
    {
        return FindFrames(name, SkinSource.All, true);
    }

    /// <summary>
    /// The frames of an animated GIF in the beatmap's folder, or null when there is none.
    /// </summary>
    internal static SkinTexture[] LoadGifFrames(string name)
    {
        BeatmapEntry beatmap = BeatmapLibrary.SelectedBeatmapEntry;
        if (beatmap == null || string.IsNullOrEmpty(name))
        {
            return null;
        }

        string fileName = Path.HasExtension(name) ? name : name + ".gif";
        try
        {
            using (Stream stream = beatmap.OpenFile(fileName))
            {
                if (stream == null)
                {
                    return null;
                }
                using (System.Drawing.Image image = System.Drawing.Image.FromStream(stream))
                {
                    FrameDimension dimension = new FrameDimension(image.FrameDimensionsList[0]);
                    int count = image.GetFrameCount(dimension);
                    if (count <= 0)
                    {
                        return null;
                    }
                    SkinTexture[] frames = new SkinTexture[count];
                    for (int i = 0; i < count; i++)
                    {
                        image.SelectActiveFrame(dimension, i);
                        using (MemoryStream frame = new MemoryStream())
                        {
                            image.Save(frame, ImageFormat.Png);
                            frame.Position = 0;
                            frames[i] = SkinTexture.FromStream(frame, fileName + "#" + i);
                            frames[i].AssetName = name;
                        }
                    }
                    return frames;
                }
            }
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// A storyboard element that will use the texture at path: the texture stays cached until its
    /// last user calls RemoveReference.
    /// </summary>
    internal static void AddReference(string path)
    {
        lock (cacheLock)
        {
            int count;
            references.TryGetValue(path, out count);
            references[path] = count + 1;
        }
    }

    internal static void RemoveReference(string path)
    {
        lock (cacheLock)
        {
            int count;
            if (!references.TryGetValue(path, out count))
            {
                return;
            }
            if (count > 1)
            {
                references[path] = count - 1;
                return;
            }
            references.Remove(path);
            Forget(key => KeyName(key).Equals(path, StringComparison.OrdinalIgnoreCase), true);
        }
    }

    /// <summary>
    /// Takes a texture made elsewhere (downloaded, decoded) into the manager's care: it is
    /// disposed when the skin changes.
    /// </summary>
    internal static void RegisterTexture(SkinTexture texture)
    {
        if (texture == null)
        {
            return;
        }
        lock (cacheLock)
        {
            registered.Add(texture);
        }
    }

    /// <summary>
    /// A colour of the active skin (only the default skin's when not skinnable); transparent black
    /// when neither has it.
    /// </summary>
    internal static Color GetColour(string name, bool skinnable)
    {
        Color colour;
        if (skinnable && Current.ColorsOption.TryGetValue(name, out colour))
        {
            return colour;
        }
        if (DefaultConfig.ColorsOption.TryGetValue(name, out colour))
        {
            return colour;
        }
        return Color.TransparentBlack;
    }

    /// <summary>
    /// Sets the key layout up for a number of columns: one key per column, from the usual layouts
    /// (D F J K for four), and one key state more than keys.
    /// </summary>
    internal static void LoadColumnConfig(int columns, bool reload)
    {
        if (!reload && columnSettings != null && columnSettings.keyCodes.Count == columns)
        {
            return;
        }

        Keys[] keys = DefaultColumnKeys(columns);
        InputSettings settings = new InputSettings();
        settings.defaultCount = columns;
        foreach (Keys key in keys)
        {
            settings.keyCodes.Add((int)key);
            settings.heldKeys.Add(key);
        }
        for (int i = 0; i <= keys.Length; i++)
        {
            settings.keyStates.Add(false);
        }
        columnSettings = settings;
    }

    private static Keys[] DefaultColumnKeys(int columns)
    {
        switch (columns)
        {
            case 1:
                return new[] { Keys.Space };
            case 2:
                return new[] { Keys.F, Keys.J };
            case 3:
                return new[] { Keys.F, Keys.Space, Keys.J };
            case 4:
                return new[] { Keys.D, Keys.F, Keys.J, Keys.K };
            case 5:
                return new[] { Keys.D, Keys.F, Keys.Space, Keys.J, Keys.K };
            case 6:
                return new[] { Keys.S, Keys.D, Keys.F, Keys.J, Keys.K, Keys.L };
            case 7:
                return new[] { Keys.S, Keys.D, Keys.F, Keys.Space, Keys.J, Keys.K, Keys.L };
            case 8:
                return new[] { Keys.A, Keys.S, Keys.D, Keys.F, Keys.J, Keys.K, Keys.L, Keys.OemSemicolon };
            default:
                Keys[] keys = new Keys[Math.Max(columns, 0)];
                Keys[] row = { Keys.A, Keys.S, Keys.D, Keys.F, Keys.Space, Keys.J, Keys.K, Keys.L, Keys.OemSemicolon, Keys.Q, Keys.W, Keys.E, Keys.R, Keys.U, Keys.I, Keys.O, Keys.P, Keys.Z };
                for (int i = 0; i < keys.Length; i++)
                {
                    keys[i] = row[i % row.Length];
                }
                return keys;
        }
    }

    /// <summary>
    /// Switches to a beatmap's own skin, by its folder name under Skins; false when it is not
    /// there.
    /// </summary>
    internal static bool TryLoadBackground(string skinName)
    {
        if (string.IsNullOrEmpty(skinName) || !Directory.Exists(Path.Combine(SkinsFolder, skinName)))
        {
            return false;
        }
        if (!skinName.Equals(ActiveSkin, StringComparison.OrdinalIgnoreCase))
        {
            LoadSkin(skinName);
        }
        return true;
    }

    /// <summary>
    /// Goes back to the configured skin; with force, it is read again even when it is in use.
    /// </summary>
    internal static void LoadDefaultBackground(bool force)
    {
        string configured = string.IsNullOrEmpty(ConfigManager.Skin) ? DefaultSkinName : ConfigManager.Skin;
        if (force || !configured.Equals(ActiveSkin, StringComparison.OrdinalIgnoreCase))
        {
            LoadSkin(configured);
        }
    }

    internal static void RestoreConfiguredSkin()
    {
        LoadDefaultBackground(false);
    }

    /// <summary>
    /// Reads the configured skin again, after it was changed or edited.
    /// </summary>
    internal static void ReloadSkin()
    {
        LoadDefaultBackground(true);
    }

    /// <summary>
    /// Drops the textures found in the previous beatmap's folder, so the selected one's are used.
    /// </summary>
    internal static void ReloadBeatmapSkin()
    {
        lock (cacheLock)
        {
            Forget(key => beatmapKeys.Contains(key), false);
        }
    }

    /// <summary>
    /// Drops the storyboard textures, so they are read again when next used.
    /// </summary>
    internal static void ReloadStoryboard()
    {
        lock (cacheLock)
        {
            Forget(key => references.ContainsKey(KeyName(key)), false);
        }
    }

    private static void LoadSkin(string name)
    {
        lock (cacheLock)
        {
            activeSkin = name;
            current = null;
            defaultConfig = null;
            Forget(key => true, true);
            foreach (SkinTexture texture in registered)
            {
                texture.Dispose();
            }
            registered.Clear();
        }

        if (sliderRenderer != null)
        {
            ApplySliderColours();
        }
    }

    private static void ApplySliderColours()
    {
        IPathRendererColors renderer = sliderRenderer as IPathRendererColors;
        if (renderer == null)
        {
            return;
        }

        List<Color> colours = Current.ComboColours;
        Color border;
        if (!Current.ColorsOption.TryGetValue("SliderBorder", out border))
        {
            border = Color.White;
        }
        renderer.Colors = colours;
        renderer.StartColor = colours[0];
        renderer.EndColor = Color.White;
        renderer.TintColor = border;

        TrailRendererBase openGlRenderer = renderer as TrailRendererBase;
        if (openGlRenderer != null)
        {
            openGlRenderer.Initialize();
        }
        TextureGeneratorBase xnaRenderer = renderer as TextureGeneratorBase;
        if (xnaRenderer != null)
        {
            xnaRenderer.Initialize();
        }
    }

    private static SkinTexture Blank(string name)
    {
        SkinTexture blank = new SkinTexture(new Texture2D(Device, 1, 1));
        blank.AssetName = name;
        return blank;
    }

    private static string CacheKey(string name, SkinSource source)
    {
        return (int)source + "|" + name;
    }

    private static string KeyName(string key)
    {
        return key.Substring(key.IndexOf('|') + 1);
    }

    /// <summary>
    /// Removes the cached textures whose keys match, disposing them when asked.
    /// </summary>
    private static void Forget(Predicate<string> match, bool dispose)
    {
        List<string> keys = new List<string>();
        foreach (string key in cache.Keys)
        {
            if (match(key))
            {
                keys.Add(key);
            }
        }
        foreach (string key in keys)
        {
            if (dispose)
            {
                cache[key].Dispose();
            }
            cache.Remove(key);
            beatmapKeys.Remove(key);
        }
    }

    private static SkinTexture Find(string name, SkinSource source, bool keep)
    {
        string key = CacheKey(name, source);
        lock (cacheLock)
        {
            SkinTexture cached;
            if (cache.TryGetValue(key, out cached) && !cached.IsDisposed)
            {
                return cached;
            }
        }

        bool fromBeatmap;
        SkinTexture texture = Read(name, source, out fromBeatmap);
        if (texture != null && keep)
        {
            lock (cacheLock)
            {
                cache[key] = texture;
                if (fromBeatmap)
                {
                    beatmapKeys.Add(key);
                }
            }
        }
        return texture;
    }

    private static SkinTexture[] FindFrames(string name, SkinSource source, bool allowSingle)
    {
        List<SkinTexture> frames = new List<SkinTexture>();
        if (string.IsNullOrEmpty(name))
        {
            return frames.ToArray();
        }

        string separator = Find(name + "-0", source, true) != null ? "-" : Find(name + "0", source, true) != null ? "" : null;
        if (separator != null)
        {
            for (int i = 0; ; i++)
            {
                SkinTexture frame = Find(name + separator + i, source, true);
                if (frame == null)
                {
                    break;
                }
                frames.Add(frame);
            }
        }
        else if (allowSingle)
        {
            SkinTexture single = Find(name, source, true);
            if (single != null)
            {
                frames.Add(single);
            }
        }
        return frames.ToArray();
    }

    /// <summary>
    /// Reads the first file the sources have for the name: the beatmap's folder, then the active
    /// skin, then the default skin.
    /// </summary>
    private static SkinTexture Read(string name, SkinSource source, out bool fromBeatmap)
    {
        fromBeatmap = false;
        string relative = name.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        string[] candidates = Path.HasExtension(relative) ? new[] { relative } : Array.ConvertAll(imageExtensions, extension => relative + extension);

        BeatmapEntry beatmap = BeatmapLibrary.SelectedBeatmapEntry;
        if ((source & SkinSource.Beatmap) != 0 && beatmap != null)
        {
            foreach (string candidate in candidates)
            {
                try
                {
                    using (Stream stream = beatmap.OpenFile(candidate.Replace(Path.DirectorySeparatorChar, '\\')))
                    {
                        if (stream != null)
                        {
                            fromBeatmap = true;
                            return Named(SkinTexture.FromStream(stream, beatmap.Folder + "\\" + candidate), name);
                        }
                    }
                }
                catch (Exception)
                {
                    // An unreadable image counts as missing.
                }
            }
        }

        if ((source & SkinSource.Skin) != 0 && !IsDefaultSkin)
        {
            SkinTexture texture = ReadFromFolder(ActiveFolder, candidates, name);
            if (texture != null)
            {
                return texture;
            }
        }

        if ((source & SkinSource.Osu) != 0 || (source & SkinSource.Skin) != 0 && IsDefaultSkin)
        {
            return ReadFromFolder(DefaultFolder, candidates, name);
        }

        return null;
    }

    private static SkinTexture ReadFromFolder(string folder, string[] candidates, string name)
    {
        foreach (string candidate in candidates)
        {
            string path = Path.Combine(folder, candidate);
            if (!File.Exists(path))
            {
                continue;
            }
            try
            {
                using (FileStream stream = File.OpenRead(path))
                {
                    return Named(SkinTexture.FromStream(stream, path), name);
                }
            }
            catch (Exception)
            {
                // An unreadable image counts as missing.
            }
        }
        return null;
    }

    private static SkinTexture Named(SkinTexture texture, string name)
    {
        texture.AssetName = name;
        return texture;
    }

    /// <summary>
    /// Skin colours by name, white for a name the skin lacks.
    /// </summary>
    internal sealed class ColourTable
    {
        internal Color this[string name]
        {
            get
            {
                Color colour = GetColour(name, true);
                return colour.A == 0 ? Color.White : colour;
            }
        }
    }
}
