/*
 * Turns downloaded image bytes into a Sprite, loading them first if needed and caching the result
 * so later calls reuse it.
 */
using System;
using UnityEngine;
using System.Threading.Tasks;

public class ImageResource : MediaResource
{
    public override async Task<object> GetPlayable()
    {
        if (CachedPlayable != null)
        {
            return CachedPlayable;
        }

        if (!IsLoaded)
        {
            await Load();
        }

        if (RawData == null || RawData.Length == 0)
        {
            return null;
        }

        // LoadImage resizes the 1x1 texture to the decoded image; the sprite is centred at 100
        // pixels per unit.
        var texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
        ImageConversion.LoadImage(texture, RawData);
        texture.Apply();

        CachedPlayable = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
        return CachedPlayable;
    }
}
