/*
 * Static accessors backed by PlayerPrefs for the nickname and best score; reads fall back to an
 * empty nickname and a best score of 0.
 */
using UnityEngine;

public class Items
{
    #region PlayerPrefs

    public static string userNickName
    {
        get { return PlayerPrefs.GetString("userNickName", string.Empty); }
        set { PlayerPrefs.SetString("userNickName", value); }
    }
    public static int bestScore
    {
        get { return PlayerPrefs.GetInt("bestScore", 0); }
        set { PlayerPrefs.SetInt("bestScore", value); }
    }
    #endregion
}
