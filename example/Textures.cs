using UnityEngine;

/// <summary>Textures as the game ships them, and reading them back as the engine allows. The tests share this file.</summary>
internal static class Textures
{
    /// <summary>
    /// A shipped texture, not readable once uploaded: dark where ink(column, row from the top) holds,
    /// elsewhere light with a green that tells the rows apart.
    /// </summary>
    public static Texture2D Paint(string name, int width, int height, Func<int, int, bool> ink)
    {
        Texture2D texture = new Texture2D(width, height) { name = name };
        texture.SetPixels32(Enumerable.Range(0, width * height).Select(i => ink(i % width, height - 1 - i / width)
            ? new Color32(40, 30, 20, 255) : new Color32(200, (byte)(100 + height - 1 - i / width), 130, 255)).ToArray());
        texture.Apply(false, true);
        return texture;
    }

    /// <summary>Reads a texture back through Blit into a render texture, then ReadPixels.</summary>
    public static Color32[] ReadBack(Texture texture)
    {
        RenderTexture target = RenderTexture.GetTemporary(texture.width, texture.height, 0, RenderTextureFormat.ARGB32);
        Graphics.Blit(texture, target);
        RenderTexture.active = target;
        Texture2D copy = new Texture2D(texture.width, texture.height);
        copy.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0, false);
        RenderTexture.active = null;
        RenderTexture.ReleaseTemporary(target);
        return copy.GetPixels32();
    }
}
