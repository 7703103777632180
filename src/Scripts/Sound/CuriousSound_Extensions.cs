/*
 * Helpers for slash-separated resource path lists and for setting the current SFX or VO ID.
 */
using System;
using System.Collections.Generic;

public static class CuriousSoundExtensions {

    /// <summary>
    /// True if any entry's folder part, everything before its last '/', equals value; e.g.
    /// 'sfx/jump.wav' has the set 'sfx'. Every entry must contain '/'.
    /// </summary>
    public static bool CheckSetExists(this List<String> valueList, string value)
    {
        foreach(string valueCheck in valueList)
        {
            string set = valueCheck.Substring(0, valueCheck.LastIndexOf("/"));

            if(set == value)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the name with extension of the first entry whose bare name equals value: in
    /// 'sfx/jump.wav' the slash is at 3 and the dot at 8, so a length of 8-1-3=4 gives 'jump' and
    /// the method returns 'jump.wav'; null if nothing matches.
    /// </summary>
    public static string CheckFileExists(this List<String> valueList, string value)
    {
        foreach(string valueCheck in valueList)
        {
            string fileWithExtension = valueCheck.Substring(valueCheck.LastIndexOf("/") + 1);
            string file = valueCheck.Substring(valueCheck.LastIndexOf("/") + 1, valueCheck.LastIndexOf(".") - 1 - valueCheck.LastIndexOf("/"));

            if(file == value)
            {
                return fileWithExtension;
            }
        }

        return null;
    }

    public static void SetID(this CuriousSoundSFXType type, string value)
    {
        // A null wrapper only logs, and the ID is left unchanged.
        if (type == null)
        {
            Log("Sound Not Loaded. Could Not SetID: " + value);
            return;
        }

        type.curiousSound.CurrentSFXID = value;
    }

    public static void SetID(this CuriousSoundVOType type, string value)
    {
        if (type == null)
        {
            Log("Sound Not Loaded. Could Not SetID: " + value);
            return;
        }

        type.curiousSound.CurrentVOID = value;
    }

    private static void Log(string value)
    {
        UnityEngine.Debug.Log("<color=orange>" + value + "</color>");
    }

}
