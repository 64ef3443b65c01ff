using System;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// A texture as sprites use it: the XNA texture or the OpenGL texture behind it (whichever the
/// renderer uses), its size and the name it was looked up by.
/// </summary>
internal class SkinTexture : IDisposable
{
    internal Texture2D XnaTexture;

    internal GlTexture GlTexture;

    internal int Width;

    internal int Height;

    /// <summary>
    /// The skin element name the texture was asked for.
    /// </summary>
    internal string AssetName;

    /// <summary>
    /// Where the texture came from (a file path, or a name for made textures); two textures from
    /// the same place have the same key.
    /// </summary>
    internal string AssetKey;

    private bool disposed;

    internal SkinTexture(Texture2D texture)
        : this(texture, null, texture != null ? texture.Width : 0, texture != null ? texture.Height : 0)
    {
    }

    internal SkinTexture(Texture2D xnaTexture, GlTexture glTexture, int width, int height)
    {
        XnaTexture = xnaTexture;
        GlTexture = glTexture;
        Width = width;
        Height = height;
    }

    internal bool IsDisposed
    {
        get { return disposed; }
    }

    /// <summary>
    /// Reads an image (PNG, JPEG, BMP or GIF); key names where it came from.
    /// </summary>
    internal static SkinTexture FromStream(Stream stream, string key)
    {
        Texture2D texture = Texture2D.FromFile(SkinManager.Device, stream);
        SkinTexture skinTexture = new SkinTexture(texture);
        skinTexture.AssetKey = key;
        skinTexture.AssetName = key;
        return skinTexture;
    }

    /// <summary>
    /// Reads an image from the bytes of its file, as downloaded.
    /// </summary>
    internal static SkinTexture FromBytes(byte[] data)
    {
        using (MemoryStream stream = new MemoryStream(data))
        {
            return FromStream(stream, null);
        }
    }

    public void Dispose()
    {
        if (disposed)
        {
            return;
        }

        disposed = true;
        if (XnaTexture != null)
        {
            XnaTexture.Dispose();
        }
        if (GlTexture != null)
        {
            GlTexture.Dispose();
        }
    }
}
