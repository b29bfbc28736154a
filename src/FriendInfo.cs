/*
 * Builds a friend record from JSON: "_id" as Id, "score" as Medals.
 */
using System;
using UnityEngine;

public class FriendInfo
{
	public string Id = string.Empty;
	public Int32 Medals = 0;
	
	public FriendInfo(JSONObject data)
	{
		Id = data.GetString("_id", string.Empty);
		Medals = data.GetInt("score", 0);
	}
}
