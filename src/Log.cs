/*
 * Static logging helpers whose calls, including the evaluation of their arguments, are compiled
 * out unless ENABLE_LOGS is defined. Extension overloads let a Color tint a whole message with
 * rich-text tags, and let any object prefix a message with its type name and ToString. Private
 * helpers convert between colours, integers and hex strings.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = System.Object;

public static class Log
{
    #region logs format
    [Conditional("ENABLE_LOGS")]
    public static void red(Object TEXT)
    {
    }

    [Conditional("ENABLE_LOGS")]
    public static void red(Object TAG, params Object[] ARGS)
    {
	    TAG = string.Format(TAG.ToString(), ARGS);
    }

    [Conditional("ENABLE_LOGS")]
    public static void blue(Object TEXT)
    {
    }

    [Conditional("ENABLE_LOGS")]
    public static void blue(Object TEXT, params Object[] ARGS)
    {
        TEXT = string.Format(TEXT.ToString(), ARGS);
    }

    [Conditional("ENABLE_LOGS")]
    public static void green(Object TEXT)
    {
    }

    [Conditional("ENABLE_LOGS")]
    public static void green(Object TEXT, params Object[] ARGS)
    {
        TEXT = string.Format(TEXT.ToString(), ARGS);
    }

    [Conditional("ENABLE_LOGS")]
    public static void yellow(Object TEXT)
    {
    }

    [Conditional("ENABLE_LOGS")]
    public static void yellow(Object TEXT, params Object[] ARGS)
    {
        TEXT = string.Format(TEXT.ToString(), ARGS);
    }

    /// <summary>
    /// Aplica a color una parte del mensaje
    /// </summary>
    [Conditional("ENABLE_LOGS")]
    public static void log(this Color c, Object TEXT, params Object[] ARGS)
    {
	    var TEXT2 = String.Format(TEXT.ToString(), ARGS);
    }

    /// <summary>
    /// Aplica color a todo el mensaje
    /// </summary>
	[Conditional("ENABLE_LOGS")]
	public static void log(this Color c, Object TAG)
	{
		// Builds rich text such as <color=#FF0000>text</color>: a red Color converts to Color32
		// (255, 0, 0), which ColorToHex turns into FF0000.
		Debug.Log(
			String.Format("<color={0}>{1}</color>", String.Format("#{0}", ColorToHex(c)),
				TAG));
	}

   [Conditional("ENABLE_LOGS")]
   public static void log(this Object obj, Object TEXT)
   {
	    int hash = obj.GetHashCode();
       hash = Mathf.Abs(hash) % 360;
       float hue = (float)hash / 360;
       Color colorAux = Color.HSVToRGB(hue, 1f, 1f);
       colorAux.a = 1;

       // The message reads as #TypeName#, then the object's ToString, then " - " and TEXT.
       Debug.Log("#"+obj.GetType().GetTypeInfo().Name.ToString() + "# " + obj.ToString()+" - "+TEXT);

   }

    /// <summary>
    /// Metodo para mostrar el tag en el log
    /// </summary>
    [Conditional("ENABLE_LOGS")]
    public static void log(this Object obj, Object TEXT, params Object[] ARGS)
    {
	    // The prefix and TEXT together form the format string, so braces in either are read as
	    // placeholders for ARGS.
	    Debug.LogFormat("#" + obj.GetType().GetTypeInfo().Name.ToString() + "# " + obj.ToString()+" - "+TEXT, ARGS);
    }
    #endregion

    private static string IntToHex(int val)
    {
        // X6 pads to at least six uppercase hex digits, so 255 gives 0000FF.
        return val.ToString("X6");
    }

    /// <summary>
    /// Convert a hexadecimal value to a 32-bit signed integer
    /// </summary>
    private static int HexToInt(string str)
    {
        // HexNumber accepts no # or 0x prefix, and invalid text throws a FormatException.
        return int.Parse(str, NumberStyles.HexNumber);
    }

    //#6e6e6e
    private static string ColorToHex(Color32 color)
    {
        // Alpha is dropped, and each channel becomes two uppercase digits.
        string hex = color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");
        return hex;
    }

    /// <summary>
    /// Convert a hexadecimal string to a UnityEngine.Color object
    /// </summary>
    private static Color HexToColor(string hex)
    {
        // Expects at least six hex digits without a leading #, read as RRGGBB. The resulting
        // colour is fully opaque.
        byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);

        return new Color32(r, g, b, 255);
    }
}
