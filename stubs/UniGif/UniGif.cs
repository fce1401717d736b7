// Stand-in for the UniGif library: reads a GIF's size and frames (image blocks and their delays)
// into one texture a frame. The engine stand-in keeps no pixels, so each frame's texture holds the
// GIF's bytes at the GIF's size.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class UniGif
{
    public class GifTexture
    {
        public Texture2D m_texture2d;
        public float m_delaySec;

        public GifTexture(Texture2D texture2d, float delaySec)
        {
            m_texture2d = texture2d;
            m_delaySec = delaySec;
        }
    }

    /// <summary>Decodes the GIF over one frame, then calls back with (frames, loop count, width, height).</summary>
    public static IEnumerator GetTextureListCoroutine(byte[] bytes, Action<List<GifTexture>, int, int, int> callback,
        FilterMode filterMode = FilterMode.Bilinear, TextureWrapMode wrapMode = TextureWrapMode.Clamp, bool debugLog = false)
    {
        yield return null;
        if (bytes == null || bytes.Length < 13 || bytes[0] != 'G' || bytes[1] != 'I' || bytes[2] != 'F')
        {
            Debug.LogError("UniGif: not a GIF");
            callback(null, 0, 0, 0);
            yield break;
        }
        int width = bytes[6] | bytes[7] << 8, height = bytes[8] | bytes[9] << 8;
        int pos = 13;
        if ((bytes[10] & 0x80) != 0) pos += 3 << ((bytes[10] & 7) + 1);
        var frames = new List<GifTexture>();
        int loops = 0;
        float delay = 0.1f;
        while (pos < bytes.Length && bytes[pos] != 0x3B)
        {
            if (bytes[pos] == 0x21)
            {
                int label = bytes[pos + 1];
                if (label == 0xF9) delay = (bytes[pos + 4] | bytes[pos + 5] << 8) / 100f;
                if (label == 0xFF && pos + 16 < bytes.Length && bytes[pos + 2] == 11) loops = bytes[pos + 16] | bytes[pos + 17] << 8;
                pos = SkipSubBlocks(bytes, pos + 2);
            }
            else if (bytes[pos] == 0x2C)
            {
                int packed = bytes[pos + 9];
                pos += 10;
                if ((packed & 0x80) != 0) pos += 3 << ((packed & 7) + 1);
                pos = SkipSubBlocks(bytes, pos + 1);
                var texture = new Texture2D(width, height) { filterMode = filterMode, wrapMode = wrapMode };
                texture.LoadImage(bytes);
                frames.Add(new GifTexture(texture, delay));
            }
            else break;
        }
        if (debugLog) Debug.Log("UniGif: " + frames.Count + " frames, " + width + "x" + height);
        callback(frames, loops, width, height);
    }

    static int SkipSubBlocks(byte[] bytes, int pos)
    {
        while (pos < bytes.Length && bytes[pos] != 0) pos += bytes[pos] + 1;
        return pos + 1;
    }
}
