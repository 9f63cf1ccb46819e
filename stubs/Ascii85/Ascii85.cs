// Stands in for the Ascii85 codec plug-in used by the save files: every 4 bytes become 5 characters
// from '!' to 'u' (base 85, most significant first), an all-zero group of 4 becomes 'z', a last group
// of n bytes becomes n + 1 characters; the text is framed by "<~" and "~>".
using System;
using System.IO;
using System.Text;

public static class Ascii85
{
    private const string Prefix = "<~";
    private const string Suffix = "~>";

    public static string Encode(byte[] data)
    {
        StringBuilder result = new StringBuilder(data.Length * 5 / 4 + 8);
        result.Append(Prefix);
        char[] chars = new char[5];
        for (int i = 0; i < data.Length; i += 4)
        {
            int count = Math.Min(4, data.Length - i);
            uint tuple = 0;
            for (int j = 0; j < 4; j++)
            {
                tuple <<= 8;
                if (j < count)
                {
                    tuple |= data[i + j];
                }
            }
            if (tuple == 0 && count == 4)
            {
                result.Append('z');
                continue;
            }
            for (int j = 4; j >= 0; j--)
            {
                chars[j] = (char)('!' + tuple % 85);
                tuple /= 85;
            }
            result.Append(chars, 0, count + 1);
        }
        result.Append(Suffix);
        return result.ToString();
    }

    public static byte[] Decode(string text)
    {
        string body = text.Trim();
        if (body.StartsWith(Prefix, StringComparison.Ordinal))
        {
            body = body.Substring(Prefix.Length);
        }
        if (body.EndsWith(Suffix, StringComparison.Ordinal))
        {
            body = body.Substring(0, body.Length - Suffix.Length);
        }

        MemoryStream output = new MemoryStream(body.Length * 4 / 5 + 4);
        uint tuple = 0;
        int count = 0;
        foreach (char c in body)
        {
            if (char.IsWhiteSpace(c))
            {
                continue;
            }
            if (c == 'z')
            {
                if (count != 0)
                {
                    throw new FormatException("Ascii85: 'z' inside a group.");
                }
                output.Write(new byte[4], 0, 4);
                continue;
            }
            if (c < '!' || c > 'u')
            {
                throw new FormatException("Ascii85: bad character '" + c + "'.");
            }
            tuple = tuple * 85 + (uint)(c - '!');
            count++;
            if (count == 5)
            {
                WriteTuple(output, tuple, 4);
                tuple = 0;
                count = 0;
            }
        }
        if (count == 1)
        {
            throw new FormatException("Ascii85: a last group of one character.");
        }
        if (count > 1)
        {
            // Pad the last group with the highest digit, then keep its first (count - 1) bytes.
            for (int j = count; j < 5; j++)
            {
                tuple = tuple * 85 + 84;
            }
            WriteTuple(output, tuple, count - 1);
        }
        return output.ToArray();
    }

    private static void WriteTuple(MemoryStream output, uint tuple, int bytes)
    {
        for (int j = 0; j < bytes; j++)
        {
            output.WriteByte((byte)(tuple >> (24 - 8 * j)));
        }
    }
}
