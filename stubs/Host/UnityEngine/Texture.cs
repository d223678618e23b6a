/* Stand-in for the engine's textures and sprites: pixels held in memory, images decoded with StbImageSharp. */
using StbImageSharp;

namespace UnityEngine;

public enum TextureFormat { RGBA32 = 4 }

public enum FilterMode { Point = 0, Bilinear = 1 }

public enum TextureWrapMode { Clamp = 1 }

public partial struct Vector2(float x, float y)
{
    public float x = x, y = y;
}

public partial struct Rect(float x, float y, float width, float height)
{
    public float x = x, y = y, width = width, height = height;
}

public partial struct Color
{
    public static Color clear => new(0, 0, 0, 0);

    public static Color Lerp(Color a, Color b, float t)
    {
        t = Math.Clamp(t, 0f, 1f);
        return new(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
    }
}

/// <summary>Pixels in rows from the bottom up, as the engine numbers them.</summary>
public partial class Texture2D : Object
{
    private Color[] m_pixels;

    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) => SetSize(width, height, new Color[width * height]);

    public int width { get; private set; }
    public int height { get; private set; }
    public FilterMode filterMode { get; set; }
    public TextureWrapMode wrapMode { get; set; }

    internal void SetSize(int newWidth, int newHeight, Color[] pixels) => (width, height, m_pixels) = (newWidth, newHeight, pixels);

    public Color GetPixel(int x, int y) => m_pixels[y * width + x];

    public void SetPixel(int x, int y, Color color) => m_pixels[y * width + x] = color;

    /// <summary>Would upload the pixels to the graphics card; the stand-in has none.</summary>
    public void Apply() { }
}

public static partial class ImageConversion
{
    /// <summary>Decodes a PNG or JPEG into the texture, resizing it; false when the data is no image.</summary>
    public static bool LoadImage(Texture2D tex, byte[] data)
    {
        ImageResult image;
        try { image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha); }
        catch (Exception) { return false; }
        var pixels = new Color[image.Width * image.Height];
        for (int y = 0; y < image.Height; y++)
            for (int x = 0; x < image.Width; x++)
            {
                int i = ((image.Height - 1 - y) * image.Width + x) * 4;
                pixels[y * image.Width + x] = new Color(image.Data[i] / 255f, image.Data[i + 1] / 255f, image.Data[i + 2] / 255f, image.Data[i + 3] / 255f);
            }
        tex.SetSize(image.Width, image.Height, pixels);
        return true;
    }
}

public partial class Sprite
{
    public Texture2D texture { get; private set; }
    public Rect rect { get; private set; }
    public float pixelsPerUnit { get; private set; }

    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
        new() { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit };
}
