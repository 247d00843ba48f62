// Stand-in for the app's web server: reads the width and height of an uploaded PNG or JPEG from its
// header, for the gallery media metadata.
using System.IO;

namespace Backend
{
    public static class ImageSize
    {
        public static (int, int) Read(string path)
        {
            byte[] b = File.ReadAllBytes(path);
            if (b.Length >= 24 && b[0] == 0x89 && b[1] == (byte)'P' && b[2] == (byte)'N' && b[3] == (byte)'G')
            {
                return (Int32BE(b, 16), Int32BE(b, 20));
            }
            if (b.Length >= 4 && b[0] == 0xFF && b[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < b.Length && b[i] == 0xFF)
                {
                    byte marker = b[i + 1];
                    int length = (b[i + 2] << 8) | b[i + 3];
                    // Start-of-frame markers hold height then width.
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        return ((b[i + 7] << 8) | b[i + 8], (b[i + 5] << 8) | b[i + 6]);
                    }
                    i += 2 + length;
                }
            }
            return (0, 0);
        }

        static int Int32BE(byte[] b, int at)
        {
            return (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3];
        }
    }
}
