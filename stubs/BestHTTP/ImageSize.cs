// Stand-in for the BestHTTP library: reads the width and height of a PNG or JPEG body, for HTTPResponse.DataAsTexture2D.
namespace BestHTTP
{
    internal static class ImageSize
    {
        public static bool TryRead(byte[] data, out int width, out int height)
        {
            width = 0;
            height = 0;
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = BigEndian(data, 16, 4);
                height = BigEndian(data, 20, 4);
                return width > 0 && height > 0;
            }
            if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                // Walk the JPEG segments up to a start-of-frame one, which holds the size.
                int pos = 2;
                while (pos + 9 < data.Length)
                {
                    if (data[pos] != 0xFF)
                    {
                        return false;
                    }
                    byte marker = data[pos + 1];
                    if (marker == 0xFF)
                    {
                        pos++;
                        continue;
                    }
                    bool startOfFrame = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                    if (startOfFrame)
                    {
                        height = BigEndian(data, pos + 5, 2);
                        width = BigEndian(data, pos + 7, 2);
                        return width > 0 && height > 0;
                    }
                    pos += 2 + BigEndian(data, pos + 2, 2);
                }
            }
            return false;
        }

        private static int BigEndian(byte[] data, int offset, int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++)
            {
                value = (value << 8) | data[offset + i];
            }
            return value;
        }
    }
}
