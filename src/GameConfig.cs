/*
 * Holds game-wide tunables loaded from the server's key/value rows: LoadConfig routes each row
 * into a named static field, a stored JSON node, the damage multiplier matrix, or one of three
 * lookup tables by value kind. Readers use the typed GetConfigValue overloads with a default,
 * GetDamage to combine category strength with the matrix, and GetRankCost or GetFreeChestData for
 * the stored nodes. Before LoadConfig runs, every getter returns its default and the static fields
 * keep their initial values.
 */
using System.Collections.Generic;
using CharacterModule;
using CommandModule;

public class GameConfig
{
    internal static bool _gameConfigLoaded = false;

    /// <summary>
    /// One table per value kind; GetConfigValue picks the table by the type of the default passed,
    /// so a string key read with a float default is not found.
    /// </summary>
    static Dictionary<string, float> _configValues = new Dictionary<string, float>();
    static Dictionary<string, string> _stringConfigValues = new Dictionary<string, string>();
    static Dictionary<string, JSONObject> _jsonConfigValues = new Dictionary<string, JSONObject>();

    static JSONObject _rankCosts;
    static JSONObject _freeChestData;

    public static int PVP_START_SUPPLY = 300;
    public static float BASE_SUPPLY_REGEN = 10;
    public static int BASE_SUPPLY_CAP = 5;
    public static int CAPTURE_POINT_GENERATION = 3;
    public static int SUPPLY_GAIN_INCREASE_TIME = 60;
    public static float RANKED_BATTLE_DURATION = 180f;

    public static System.Action OnGameConfigLoaded;

    public static float GetConfigValue(string key, float defaultValue)
    {
        float returnValue;
        if (_configValues.TryGetValue(key, out returnValue))
        {
            return returnValue;
        }
        return defaultValue;
    }

    public static string GetConfigValue(string key, string defaultValue)
    {
        string returnValue;
        if (_stringConfigValues.TryGetValue(key, out returnValue))
        {
            return returnValue;
        }
        return defaultValue;
    }

    public static JSONObject GetConfigValue(string key, JSONObject defaultValue)
    {
        JSONObject returnValue;
        if (_jsonConfigValues.TryGetValue(key, out returnValue))
        {
            return returnValue;
        }
        return defaultValue;
    }

    public static void LoadConfig(JSONObject j)
    {
        JSONObject j_value = null;
        // Each row is read as an object with a key and a value; rows with an empty or missing key
        // are skipped.
        for (int i = 0; i < j.Count; ++i)
        {
            JSONObject row = j[i];
            string k = row.GetString("key", string.Empty);
            if (string.IsNullOrEmpty(k)) continue;
            // Only the numeric table is checked here, so a repeated numeric key keeps its first
            // value, while repeated named keys below are applied again and the later row wins.
            if (_configValues.ContainsKey(k))
            {
                continue;
            }

            if (!row.HasField("value"))
            {
                continue;
            }
            j_value = row["value"];

            // Hard code some values.
            if (k.CompareTo("RANK_COST") == 0)
            {
                _rankCosts = j_value;
            }
            else if (k.CompareTo("FREE_CHEST_STACK") == 0)
            {
                _freeChestData = j_value;
            }
            else if (k.CompareTo("PVP_START_SUPPLY") == 0)
            {
                // A non-numeric value for these named settings is ignored and the field keeps its
                // current value; the cast to int truncates, so 2.9 becomes 2.
                if (j_value.IsNumber)
                {
                    PVP_START_SUPPLY = (int)j_value.n;
                }
            }
            else if (k.CompareTo("CAPTURE_POINT_GENERATION") == 0)
            {
                if (j_value.IsNumber)
                {
                    CAPTURE_POINT_GENERATION = (int)j_value.n;
                }
            }
            else if (k.CompareTo("BASE_SUPPLY_REGEN") == 0)
            {
                if (j_value.IsNumber)
                {
                    BASE_SUPPLY_REGEN = j_value.n;
                }
            }
            else if (k.CompareTo("BASE_SUPPLY_CAP") == 0)
            {
                if (j_value.IsNumber)
                {
                    BASE_SUPPLY_CAP = (int)j_value.n;
                }
            }
            else if (k.CompareTo("SUPPLY_GAIN_INCREASE_TIME") == 0)
            {
                if (j_value.IsNumber)
                {
                    SUPPLY_GAIN_INCREASE_TIME = (int)j_value.n;
                }
            }
            else if (k.CompareTo("RANKED_BATTLE_DURATION") == 0)
            {
                if (j_value.IsNumber)
                {
                    RANKED_BATTLE_DURATION = j_value.n;
                }
            }
            else if (k.CompareTo("UNIT_DAMAGE_MATRIX") == 0)
            {
                // Rebuilds the matrix from this row, so a second UNIT_DAMAGE_MATRIX row replaces
                // the first.
                InitializeDamageMatrix(row.GetField("value"));
            }
            else
            {
                // Values that are not a number, string or array, such as objects or booleans, are
                // dropped without notice.
                if (j_value.IsNumber && !_configValues.ContainsKey(k))
                {
                    _configValues.Add(k, row.GetFloat("value", 0.0f));
                }
                else if (j_value.IsString && !_stringConfigValues.ContainsKey(k))
                {
                    _stringConfigValues.Add(k, row.GetString("value", string.Empty));
                }
                else if (j_value.IsArray && !_jsonConfigValues.ContainsKey(k))
                {
                    _jsonConfigValues.Add(k, j_value);
                }
            }
        }

        // The flag and callback fire once after all rows are processed, even when every row was
        // skipped.
        _gameConfigLoaded = true;
        if (OnGameConfigLoaded != null)
        {
            OnGameConfigLoaded();
        }
    }

    #region Damage multiplier/matrix

    public static Dictionary<CharacterManager.CharacterTypes, Dictionary<CharacterManager.CharacterTypes, float>> damageMultiplierMatrix =
        new Dictionary<CharacterManager.CharacterTypes, Dictionary<CharacterManager.CharacterTypes, float>>();

    public static float GetDamage(float baseDamage, CharacterManager.CharacterTypes source, CharacterManager.CharacterTypes target)
    {
        // Damage is scaled twice: first by the category multiplier, then by the matrix entry for
        // this source and target if one exists. For example a BAZOOKA hitting an M4_SHERMAN at
        // base 100 becomes 80 after the Explosive-versus-ArmorPlating 0.8, and 120 if the matrix
        // held 1.5 for that pair.
        float strength = DamageType.CalculateStrength(DamageType.WhichTypeAmI(source), DamageType.WhichTypeAmI(target));
        baseDamage *= strength;
        Dictionary<CharacterManager.CharacterTypes, float> targetDictionary;
        if (!damageMultiplierMatrix.TryGetValue(source, out targetDictionary)) return baseDamage; // source unit doesn't has matrix.
        float multiplier;
        if (!targetDictionary.TryGetValue(target, out multiplier)) return baseDamage; // target unit doesn't has entry in source unit.
        return baseDamage * multiplier;
    }

    public static float GetDamage(float baseDamage, CommandManager.CommandTypes source, CharacterManager.CharacterTypes target)
    {
        return baseDamage;
    }

    static void InitializeDamageMatrix(JSONObject values)
    {
        // An absent value returns before Clear, so the existing matrix stays in place.
        if (!values) return;
        damageMultiplierMatrix.Clear();
        for (int i = 0; i < values.Count; ++i)
        {
            JSONObject entry = values[i];
            CharacterManager.CharacterTypes source = entry.GetEnum<CharacterManager.CharacterTypes>("source", CharacterManager.CharacterTypes.NONE);
            // Entries whose source reads as NONE, which is also the fallback passed for a missing
            // source, are skipped; a repeated source is overwritten by the later entry.
            if (source == CharacterManager.CharacterTypes.NONE) continue;
            JSONObject targetValues = entry.GetField("targets");
            if (!targetValues) continue;
            var dictionary = targetValues.ToFloatDictionary<CharacterManager.CharacterTypes>();
            if (damageMultiplierMatrix.ContainsKey(source))
            {
                damageMultiplierMatrix[source] = dictionary;
            }
            else
            {
                damageMultiplierMatrix.Add(source, dictionary);
            }
        }
    }

    #endregion

    // For specified rank, how much cost to unlock.
    public static int GetRankCost(int to_rank)
    {
        int returnValue = 0;
        if (_rankCosts != null)
        {
            for (int i = 0; i < _rankCosts.Count; ++i)
            {
                // Linear scan returning the cost of the first entry whose to field matches; no
                // match or no loaded table gives 0. Since a missing to field reads as 0, asking
                // for rank 0 can match such an entry.
                if (_rankCosts[i].GetInt("to", 0) == to_rank)
                {
                    returnValue = _rankCosts[i].GetInt("cost", 0);
                    break;
                }
            }
        }
        return returnValue;
    }

    public static JSONObject GetFreeChestData()
    {
        // Null until a FREE_CHEST_STACK row has been loaded.
        return _freeChestData;
    }
}
