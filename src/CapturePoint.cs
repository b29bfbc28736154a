/*
 * Networked behaviour with no sync variables of its own; its serialization hooks only pass through
 * to the base class.
 */
using UnityEngine;
using UnityEngine.Networking;

public class CapturePoint : NGNetworkBehaviour 
{
	#pragma warning disable 414
	
	private void UNetVersion()
	{
	}
	
	public override bool OnSerialize(NetworkWriter writer, bool forceAll)
	{
		bool ret = base.OnSerialize(writer, forceAll);
		return ret;
	}

	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		base.OnDeserialize(reader, initialState);
	}

	#pragma warning restore 414
}
