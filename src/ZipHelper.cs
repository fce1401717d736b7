using System;
using System.IO;
using System.IO.Compression;
using System.Text;

/// <summary>
/// Gzip packing of text kept in the save, such as the downloaded configuration: the text is
/// gzipped UTF-8 written as Base64.
/// </summary>
public static class ZipHelper
{
    public static string GZipDecompressString(string zippedString)
    {
        if (string.IsNullOrEmpty(zippedString))
        {
            return string.Empty;
        }
        byte[] zipped = Convert.FromBase64String(zippedString);
        using (var input = new MemoryStream(zipped))
        using (var gzip = new GZipStream(input, CompressionMode.Decompress))
        using (var output = new MemoryStream())
        {
            gzip.CopyTo(output);
            return Encoding.UTF8.GetString(output.ToArray());
        }
    }
}
