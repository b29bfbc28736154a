/*
 * A singleton component that, on Awake, publishes itself and loads the static unit, command,
 * player unit, player command, company and building data. It also provides helpers for JSON
 * request bodies: one serializes a JSON object to UTF-8 bytes, and the other builds request
 * headers from the profile's auth headers plus the JSON content type and the exact body length.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using CharacterModule;
using CommandModule;
using PlayerUnitsModule;
using PlayerCommandsModule;
using CompanyModule;
using BuildingModule;

public class NetworkRequestManager : MonoBehaviour
{
    static NetworkRequestManager _instance;
    
    public static NetworkRequestManager Instance
    {
        get { return _instance; }
    }

    void Awake()
    {
        _instance = this;

        CharacterManager.LoadUnitStats();
        CommandManager.LoadCommandStats();
        PlayerUnitsManager.LoadPlayerUnits();
        PlayerCommandsManager.LoadPlayerCommands();
        CompanyManager.Init();
        BuildingManager.LoadBuildingStats();

        Network.logLevel = NetworkLogLevel.Full;
    }

	internal static string SERVER_URL = "http://203.0.113.10:3025";

	// #############################
	// ### CLASSES STATIC HELPER ###
	// #############################

	internal static byte[] ConvertJSONtoByteData (JSONObject bundle)
	{
		UTF8Encoding encoding = new UTF8Encoding();
		return encoding.GetBytes(bundle.ToString());
	}

	internal static Dictionary<string, string> GetWWWHeader(JSONObject bundle)
	{
		// ProfileManager.GetWWWHeader returns a fresh dictionary on each call, so adding these
		// keys here cannot collide with entries from an earlier request.
		Dictionary<string, string> header = ProfileManager.GetWWWHeader();
		header.Add("Content-Type", "application/json");
		// The length counts UTF-8 bytes, not characters, so a non-ASCII character such as "é"
		// counts as two; it must match the bytes ConvertJSONtoByteData produces.
		header.Add("Content-Length", ConvertJSONtoByteData(bundle).Length + string.Empty);
		return header;
	}
}
