using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu_common.Helpers;
using osu_common.Libraries.NetLib;

/// <summary>
/// A user's picture: read from its file in the avatar cache (marQ_EmRB5GhcCASSpOQRKA) when there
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
    internal string marQ_EmRB5GhcCASSpOQRKA;

    /// <summary>
    /// The size the picture is fitted into, its longer side this many units; 0 leaves it as it is.
    /// </summary>
    internal float yPD8mhjRUUEiWpp2S3nEhrF00rbsyNLodCtHVwbVMIah;

    internal LoadState FfNBNQFcqEWLIG4H2HKVH_Q = LoadState.Unknown;

    internal event VoidDelegate TextureLoaded;

    internal AvatarSprite(string url, string cachePath, int size, Vector2 position, float depth)
        : base((SkinTexture)null, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, position, depth, true, Color.White)
    {
        hqg = url;
        marQ_EmRB5GhcCASSpOQRKA = cachePath;
        yPD8mhjRUUEiWpp2S3nEhrF00rbsyNLodCtHVwbVMIah = size;
        ownsTexture = true;
    }

    private string CacheFile
    {
        get { return string.IsNullOrEmpty(marQ_EmRB5GhcCASSpOQRKA) ? null : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, marQ_EmRB5GhcCASSpOQRKA.Replace('\\', Path.DirectorySeparatorChar) + ".png"); }
    }

    /// <summary>
    /// The picture; asking for it the first time starts loading it.
    /// </summary>
    internal override SkinTexture Texture
    {
        get
        {
            if (FfNBNQFcqEWLIG4H2HKVH_Q == LoadState.Unknown)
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
            FfNBNQFcqEWLIG4H2HKVH_Q = LoadState.Error;
            return;
        }

        FfNBNQFcqEWLIG4H2HKVH_Q = LoadState.Retrieving;
        DataNetRequest request = new DataNetRequest(hqg);
        request.onFinish += delegate (byte[] data, Exception error)
        {
            GameHost.Scheduler.Add(delegate
            {
                if (error != null || data == null || data.Length == 0)
                {
                    FfNBNQFcqEWLIG4H2HKVH_Q = LoadState.Error;
                    return;
                }
                try
                {
                    SkinTexture texture = SkinTexture.lCBmGvkSJzEYyeTLnk_gDaQYyrQ8AcWGEn5O10MZD7SA(data);
                    if (cacheFile != null)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(cacheFile));
                        File.WriteAllBytes(cacheFile, data);
                    }
                    Loaded(texture);
                }
                catch (Exception)
                {
                    FfNBNQFcqEWLIG4H2HKVH_Q = LoadState.Error;
                }
            });
        };
        NetManager.AddRequest(request);
    }

    private void Loaded(SkinTexture texture)
    {
        FfNBNQFcqEWLIG4H2HKVH_Q = LoadState.Loaded;
        base.Texture = texture;
        if (yPD8mhjRUUEiWpp2S3nEhrF00rbsyNLodCtHVwbVMIah > 0 && Math.Max(textureWidth, textureHeight) > 0)
        {
            scaleValue = yPD8mhjRUUEiWpp2S3nEhrF00rbsyNLodCtHVwbVMIah / Math.Max(textureWidth, textureHeight);
        }
        if (TextureLoaded != null)
        {
            TextureLoaded();
        }
    }
}
