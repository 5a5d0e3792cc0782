/*
 * String helpers: the compress and decompress methods return the text they are given, and
 * ComputeMD5 hashes the UTF-8 bytes of a string.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

internal static class StringCompressor
{
    public static string CompressString(string text)
    {
        return text;
    }


    public static string DecompressString(string compressedText)
    {
        return compressedText;
    }

    public static string ComputeMD5(string text)
    {
        using (var md5 = MD5.Create())
        {
            var inputBytes = Encoding.UTF8.GetBytes(text);
            var hash = md5.ComputeHash(inputBytes);

            // Convert the byte array to hexadecimal string
            var sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // X2 writes two uppercase hex digits per byte, so the 16-byte digest becomes a
                // 32-character string.
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
