/*
 * Builds a lookup of chest definitions from a JSON list, keyed by each chest's id. ChestConfig
 * parses every list element into a ChestData and answers queries by id, while ChestData turns one
 * element into fields and maps the currency text onto the InGameCurrency enum.
 */
using System.Collections.Generic;

public class ChestConfig
{
    private Dictionary<string, ChestData> _config;

    public ChestConfig()
    {

    }

    public ChestConfig(JSONObject j)
    {
        _config = new Dictionary<string, ChestData>();
        for (int i = 0; i < j.list.Count; ++i)
        {
            ChestData data = new ChestData(j.list[i]);
            // Dictionary.Add throws ArgumentException on a repeated key, so two entries with the
            // same chest_id stop construction.
            _config.Add(data.Id, data);
        }
    }

    public Dictionary<string, ChestData> GetData()
    {
        return _config;
    }

    public ChestData GetChestData(string id)
    {
        if (_config != null && _config.ContainsKey(id))
        {
            return _config[id];
        }
        // Unknown ids, and a config built by the empty constructor, give a fresh empty ChestData
        // rather than null.
        return new ChestData();
    }
}

public class ChestData
{
    public string Id;
    public string Name;
    public string ContentDescription;
    public InGameCurrency Currency;
    public int Cost;
    public int FreeInterval;

    public ChestData()
    {

    }

    public ChestData(JSONObject j)
    {
        Id = j.GetString("chest_id", string.Empty);
        Name = j.GetString("name", string.Empty);
        // Turns the two-character sequence backslash-n in the JSON text into a real line break.
        ContentDescription = j.GetString("content_description", string.Empty).Replace("\\n", "\n");
        Cost = j.GetInt("cost", 9999);
        FreeInterval = j.GetInt("free_interval", 0);
        string currencyString = j.GetString("currency", string.Empty);
        // Matching is exact and case-sensitive; any other text, including a missing key, yields
        // NONE.
        switch (currencyString)
        {
            case "GOLDEN_KEYS":
                {
                    Currency = InGameCurrency.GOLDEN_KEYS;
                }
                break;
            case "SILVER_KEYS":
                {
                    Currency = InGameCurrency.SILVER_KEYS;
                }
                break;
            case "GOLD":
                {
                    Currency = InGameCurrency.GOLD;
                }
                break;
            case "FREE":
                {
                    Currency = InGameCurrency.FREE;
                }
                break;
            default:
                {
                    Currency = InGameCurrency.NONE;
                }
                break;
        }
    }
}
