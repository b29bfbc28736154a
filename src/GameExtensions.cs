using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// Typed reads from the server's JSON with a fallback, and small UI and text helpers.
/// </summary>
public static class GameExtensions
{
    static JSONObject Value(JSONObject j, string key)
    {
        return (j && j.HasField(key)) ? j.GetField(key) : null;
    }

    public static int GetInt(this JSONObject j, string key, int fallback)
    {
        JSONObject v = Value(j, key);
        int parsed;
        if (v && v.IsNumber) return (int)v.n;
        if (v && v.IsString && int.TryParse(v.str, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed)) return parsed;
        return fallback;
    }

    public static float GetFloat(this JSONObject j, string key, float fallback)
    {
        JSONObject v = Value(j, key);
        float parsed;
        if (v && v.IsNumber) return v.n;
        if (v && v.IsString && float.TryParse(v.str, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed)) return parsed;
        return fallback;
    }

    public static string GetString(this JSONObject j, string key, string fallback)
    {
        JSONObject v = Value(j, key);
        if (v && v.IsString) return v.str;
        if (v && v.IsNumber) return v.n.ToString(CultureInfo.InvariantCulture);
        return fallback;
    }

    public static bool GetBool(this JSONObject j, string key, bool fallback)
    {
        JSONObject v = Value(j, key);
        if (v && v.type == JSONObject.Type.BOOL) return v.b;
        if (v && v.IsNumber) return v.n != 0;
        return fallback;
    }

    /// <summary>
    /// An enum given by its name (any case) or by its number.
    /// </summary>
    public static T GetEnum<T>(this JSONObject j, string key, T fallback) where T : struct
    {
        JSONObject v = Value(j, key);
        T parsed;
        if (v && v.IsString && Enum.TryParse<T>(v.str, true, out parsed)) return parsed;
        if (v && v.IsNumber) return (T)Enum.ToObject(typeof(T), (int)v.n);
        return fallback;
    }

    /// <summary>
    /// An object of enum names to numbers; names that are not values of T are left out.
    /// </summary>
    public static Dictionary<T, float> ToFloatDictionary<T>(this JSONObject j) where T : struct
    {
        Dictionary<T, float> result = new Dictionary<T, float>();
        for (int i = 0; j.keys != null && i < j.keys.Count; i++)
        {
            T key;
            if (Enum.TryParse<T>(j.keys[i], true, out key) && j[i].IsNumber)
            {
                result[key] = j[i].n;
            }
        }
        return result;
    }

    /// <summary>
    /// Appends a whole number, with a plus sign for positive ones when asked, and with thousands
    /// separators unless told not to.
    /// </summary>
    public static StringBuilder AppendNumber(this StringBuilder sb, int number, bool showPlus = false, bool groupThousands = true)
    {
        if (showPlus && number > 0) sb.Append('+');
        return sb.Append(number.ToString(groupThousands ? "#,0" : "0", CultureInfo.InvariantCulture));
    }

    public static void RepositionInstant(this UIGrid grid)
    {
        grid.Reposition();
    }

    /// <summary>
    /// Shows the sprite and fits it into a box of the given size; blank art is square, so it
    /// takes the smaller side.
    /// </summary>
    public static void SetSpriteKeepProportins(this UISprite sprite, string spriteName, int width, int height)
    {
        sprite.spriteName = spriteName;
        int side = Mathf.Min(width, height);
        sprite.width = side;
        sprite.height = side;
    }

    public static void SetSpriteKeepProportins(this UISprite sprite, string spriteName)
    {
        sprite.spriteName = spriteName;
    }
}
