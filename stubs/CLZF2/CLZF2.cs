// Stands in for the CLZF2 plug-in: LZF decompression of a raw LZF block (no header).
// A control byte below 32 starts a run of (control + 1) literal bytes; any other control byte is a
// back reference: length (control >> 5) + 2, where 7 means "add the next byte", and offset
// ((control & 31) << 8) + next byte + 1 back into the output.
using System.Collections.Generic;

public static class CLZF2
{
    /// <summary>Decompresses LZF data; gives null when the data is not a valid LZF block.</summary>
    public static byte[] Decompress(byte[] input)
    {
        if (input == null)
        {
            return null;
        }

        List<byte> output = new List<byte>(input.Length * 2);
        int ip = 0;
        while (ip < input.Length)
        {
            int ctrl = input[ip++];
            if (ctrl < 32)
            {
                int count = ctrl + 1;
                if (ip + count > input.Length)
                {
                    return null;
                }
                for (int i = 0; i < count; i++)
                {
                    output.Add(input[ip++]);
                }
            }
            else
            {
                int length = ctrl >> 5;
                if (length == 7)
                {
                    if (ip >= input.Length)
                    {
                        return null;
                    }
                    length += input[ip++];
                }
                length += 2;
                if (ip >= input.Length)
                {
                    return null;
                }
                int reference = output.Count - ((ctrl & 31) << 8) - input[ip++] - 1;
                if (reference < 0)
                {
                    return null;
                }
                for (int i = 0; i < length; i++)
                {
                    output.Add(output[reference + i]);
                }
            }
        }
        return output.ToArray();
    }
}
