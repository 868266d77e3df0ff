/*
 * Adds a flood fill to Texture2D that compares colours as 32-bit bytes. It uses an explicit stack,
 * so large areas do not deepen the call stack. Painted texels change only the texture's CPU copy
 * until Apply is called on it.
 */
using System.Collections.Generic;
using UnityEngine;

public static class TextureExtension
{
    /// <summary>
    /// Paints the 4-connected area of texels that have the colour of texel (x, y).
    /// </summary>
    public static void FloodFillArea(this Texture2D texture, int x, int y, Color fillColor)
    {
        Color32 target = texture.GetPixel(x, y);
        Color32 fill = fillColor;
        // If the fill equals the target colour, painted texels would keep matching and the loop
        // would never end, so it returns at once.
        if (target.r == fill.r && target.g == fill.g && target.b == fill.b && target.a == fill.a)
            return;

        Stack<Vector2> open = new Stack<Vector2>();
        open.Push(new Vector2(x, y));
        while (open.Count > 0)
        {
            Vector2 p = open.Pop();
            int px = (int)p.x;
            int py = (int)p.y;
            // Neighbours are pushed without a bounds check, and out-of-range ones are dropped
            // here.
            if (px < 0 || py < 0 || px >= texture.width || py >= texture.height)
                continue;
            Color32 c = texture.GetPixel(px, py);
            if (c.r != target.r || c.g != target.g || c.b != target.b || c.a != target.a)
                continue;
            // A painted texel no longer matches the target, so reaching it again from a neighbour
            // stops there.
            texture.SetPixel(px, py, fillColor);
            open.Push(new Vector2(px + 1, py));
            open.Push(new Vector2(px - 1, py));
            open.Push(new Vector2(px, py + 1));
            open.Push(new Vector2(px, py - 1));
        }
    }
}
