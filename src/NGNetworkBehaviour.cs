using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The networked twin of NGBehaviour: caches the transform and gameObject lookups. The Unity null
/// check fetches them again after the object is destroyed.
/// </summary>
public class NGNetworkBehaviour : NetworkBehaviour
{
	Transform mTrans;
	GameObject mGO;

	public Transform cachedTransform
	{
		get
		{
			if (mTrans == null)
			{
				mTrans = transform;
			}
			return mTrans;
		}
	}

	public GameObject cachedGameObject
	{
		get
		{
			if (mGO == null)
			{
				mGO = gameObject;
			}
			return mGO;
		}
	}
}
