using UnityEngine;

public class MinimapDot : NGBehaviour 
{
	
	[System.NonSerialized]
	public Character target;
	public UISprite sprite;
	public UISprite playerSprite;



	/// <summary>
	/// Runs in LateUpdate so it reads the target's position after it has moved this frame.
	/// </summary>
	void LateUpdate()
	{
		if(target)
		{
			if(sprite)
			{
				// Hides the dot while its target is inactive and skips the position update.
				if(!target.cachedGameObject.activeSelf)
				{
					if(NGUITools.GetActive(sprite.cachedGameObject))
					{
						NGUITools.SetActive(sprite.cachedGameObject, false);
					}
					
					return;
				}else
				{
					if(!NGUITools.GetActive(sprite.cachedGameObject))
					{
						NGUITools.SetActive(sprite.cachedGameObject, true);
					}
				}
			}
			
			
			Vector3 dotPos = target.cachedTransform.position;
			// Confine the radar to a square.
			dotPos.x = Mathf.Clamp(dotPos.x, -playAreaSizeX, playAreaSizeX);
			
			dotPos.z = Mathf.Clamp(dotPos.z, -playAreaSizeY, playAreaSizeY);
			
			
			
			// World x and z are clamped to ±25, scaled to -1..1, then to ±115 UI units; world z
			// becomes UI y. For example, x = 10 gives 46.
			dotPos.x = dotPos.x/playAreaSizeX;
			dotPos.z = dotPos.z/playAreaSizeY;
			
			dotPos.y = dotPos.z;
			dotPos.z = 0;
			
			dotPos.x = dotPos.x * mapAreaSizeX;
			dotPos.y = dotPos.y * mapAreaSizeY;

			cachedTransform.localPosition = dotPos;
		}
	}

	const float playAreaSizeX = 25; // edge to edge = 50 units x and z  assuming a 50x50 unit large map area.
	const float playAreaSizeY = 25;
	const float mapAreaSizeX = 115; // the mini radar 2d interface sized area given in the NGUI editor.
	const float mapAreaSizeY = 115;
}
