/*
 * Wraps a whole texture in a sprite whose pivot is at the bottom-left corner.
 */
using Mirror;
using UnityEngine;

class Utils
{
    public static Sprite CreateSpriteFromTexture2D(Texture2D texture)
    {
        Rect rect = new Rect(0, 0, texture.width, texture.height);
        return Sprite.Create(texture, rect, new Vector2(0, 0));
    }
}
