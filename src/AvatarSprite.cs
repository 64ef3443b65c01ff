using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu_common.Helpers;
using osu_common.Libraries.NetLib;

/// <summary>
/// A user's picture: read from its file in the avatar cache (CachePath) when there
/// is one, otherwise downloaded from its address (hqg) and kept in that file. Loading starts the
/// first time the texture is needed; TextureLoaded tells when the picture is there.
/// </summary>
internal class AvatarSprite : AnimatedSprite2
{
    /// <summary>
    /// The address the picture is downloaded from; null for none.
    /// </summary>
    internal string hqg;

    /// <summary>
    /// The cache file of the picture, relative to the game's folder, without extension.
    /// </summary>
    internal string CachePath;

    /// <summary>
    /// The size the picture is fitted into, its longer side this many units; 0 leaves it as it is.
    /// </summary>
    internal float FitSize;

    internal LoadState LoadStatus = LoadState.Unknown;

    internal event VoidDelegate TextureLoaded;

    internal AvatarSprite(string url, string cachePath, int size, Vector2 position, float depth)
        : base((SkinTexture)null, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, position, depth, true, Color.White)
    {
        hqg = url;
        CachePath = cachePath;
        FitSize = size;
        ownsTexture = true;
    }

    private string CacheFile
    {
        get { return string.IsNullOrEmpty(CachePath) ? null : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CachePath.Replace('\\', Path.DirectorySeparatorChar) + ".png"); }
    }

    /// <summary>
    /// The picture; asking for it the first time starts loading it.
    /// </summary>
    internal override SkinTexture Texture
    {
        get
        {
            if (LoadStatus == LoadState.Unknown)
            {
                StartLoading();
            }
            return Sprite;
        }
        set { base.Texture = value; }
    }

    private void StartLoading()
    {
        string cacheFile = CacheFile;
        if (cacheFile != null && File.Exists(cacheFile))
        {
            try
            {
                using (FileStream stream = File.OpenRead(cacheFile))
                {
                    Loaded(SkinTexture.FromStream(stream, cacheFile));
                }
                return;
            }
            catch (Exception)
            {
                // A broken cache file is downloaded again.
            }
        }

        if (string.IsNullOrEmpty(hqg))
        {
            LoadStatus = LoadState.Error;
            return;
        }

        LoadStatus = LoadState.Retrieving;
        DataNetRequest request = new DataNetRequest(hqg);
        request.onFinish += delegate (byte[] data, Exception error)
        {
            GameHost.Scheduler.Add(delegate
            {
                if (error != null || data == null || data.Length == 0)
                {
                    LoadStatus = LoadState.Error;
                    return;
                }
                try
                {
                    SkinTexture texture = SkinTexture.FromBytes(data);
                    if (cacheFile != null)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(cacheFile));
                        File.WriteAllBytes(cacheFile, data);
                    }
                    Loaded(texture);
                }
                catch (Exception)
                {
                    LoadStatus = LoadState.Error;
                }
            });
        };
        NetManager.AddRequest(request);
    }

    private void Loaded(SkinTexture texture)
    {
        LoadStatus = LoadState.Loaded;
        base.Texture = texture;
        if (FitSize > 0 && Math.Max(textureWidth, textureHeight) > 0)
        {
            scaleValue = FitSize / Math.Max(textureWidth, textureHeight);
        }
        if (TextureLoaded != null)
        {
            TextureLoaded();
        }
    }
}
