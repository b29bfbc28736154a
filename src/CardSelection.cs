/*
 * Fills the battle card grid and turns a card dragged onto the field into a spawn. On enable,
 * tutorial play fills the slots with a fixed set of types. Otherwise each slot index is matched
 * against the BattleDeckPosition of the player's units, then commands. On drag end the drop point
 * is projected onto the ground plane and the unit or command is spawned. Then every card of the
 * same type has its cooldown restarted.
 */
using System.Collections.Generic;
using UnityEngine;

using CharacterModule;
using PlayerUnitsModule;
using CommandModule;
using PlayerCommandsModule;

public class CardSelection : MonoBehaviour {
	List<Transform> _cardSlots;
	public UIGrid _cardGrid;
	public void OnEnable() {
		if(_cardGrid) {
			_cardSlots = _cardGrid.GetChildList();
		}
		if(_cardSlots.Count > 0) {
			if (TutorialManager.Instance.IsInTutorial() == true)
			{
				// The NONE entry hides the fourth slot, because CardSelectionButton.Initialize
				// hides buttons with type NONE. The loop indexes _cardSlots up to four times, so
				// the grid needs at least four children.
				CharacterManager.CharacterTypes[] _unitTypes = {
					CharacterManager.CharacterTypes.LIGHT_INFANTRY, 
					CharacterManager.CharacterTypes.MORTAR, 
					CharacterManager.CharacterTypes.HEAVY_INFANTRY, 
					CharacterManager.CharacterTypes.NONE
				};

				for (var i = 0; i < _unitTypes.Length; ++i)
				{
					var _uiBtn = _cardSlots[i].GetComponent<CardSelectionButton>();
					var unit = new PlayerUnitsModule.PlayerUnit(_unitTypes[i]);
					_uiBtn.Initialize(unit);
				}
			}
			else
			{
				for(var i = 0; i < _cardSlots.Count; ++i) {
					var _uiBtn = _cardSlots[i].GetComponent<CardSelectionButton>();
					if(_uiBtn != null) {
						PlayerUnit _unit = GetPlayerUnitInSlot(i);
						PlayerCommand _command = GetPlayerCommandInSlot(i);
						// A unit wins over a command that shares the same deck position. A slot
						// with neither is hidden.
						if(_unit != null) {
							_uiBtn.Initialize(_unit);
						} else if(_command != null) {
							_uiBtn.Initialize(_command);
						} else if(_command == null && _unit == null){
							NGUITools.SetActive(_uiBtn.gameObject, false);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Linear scan that returns the first unit whose BattleDeckPosition equals the slot index, or
	/// null. GetPlayerCommandInSlot does the same for commands.
	/// </summary>
	PlayerUnit GetPlayerUnitInSlot(int slot) {
		var units = PlayerUnitsManager._playerunits;
		for(var i = 0; i < units.Count; ++i) {
			if(units[i].BattleDeckPosition == slot) {
				return units[i];
			}
		}
		return null;
	}
	PlayerCommand GetPlayerCommandInSlot(int slot) {
		var _commands = PlayerCommandsManager._playerCommands;
		for(var i = 0; i < _commands.Count; ++i) {
			if(_commands[i].BattleDeckPosition == slot) {
				return _commands[i];
			}
		}
		return null;
	}

	public void OnDragEnd(Transform obj) {
		if(!MatchManager.instance) {
			return;
		}
		// Drops are ignored before the match starts and while the result sequence plays.
		if(!MatchManager.instance.matchStarted || MatchManager.instance.resultSequence) {
			return;
		}
		Vector3 _screenPos = UICamera.currentCamera.WorldToScreenPoint(obj.position);
		// if ypos is lower than 200 the user aborted the drag
		if(_screenPos.y < 200f) {
			return;
		}
		CardSelectionButton _cardBtn = obj.GetComponent<CardSelectionButton>();

		if(_cardBtn && _cardBtn._unit != null) {
			SpawnUnit(_cardBtn._unit, _screenPos);
		} else if(_cardBtn && _cardBtn._command != null) {
			SpawnCommand(_cardBtn._command, _screenPos);
		}
		// Matching uses the unit type, or otherwise the command type. NONE never counts as a
		// match, so unit cards and command cards do not restart each other's cooldown.
		foreach(Transform cell in _cardGrid.transform) {
			var otherBtn = cell.gameObject.GetComponentInChildren<CardSelectionButton>();
			if(otherBtn) {
				if(otherBtn._type != CharacterManager.CharacterTypes.NONE && otherBtn._type == _cardBtn._type)
				{
					otherBtn.ActivateTimeout();
				}
				else if(otherBtn._typeCommand != CommandManager.CommandTypes.NONE && otherBtn._typeCommand == _cardBtn._typeCommand)
				{
					otherBtn.ActivateTimeout();
				}
			}
		}
	}

	/// <summary>
	/// Paratroopers spawn where they were dropped. Other units spawn at their team's side via
	/// FindNearestSpawnPos, and the drop point is still passed as the second argument.
	/// </summary>
	void SpawnUnit(PlayerUnit unit, Vector2 pos) {
		var _worldPos = ScreenToWorldPlane(pos);
		var _spawnPos = _worldPos;
		if(unit.Type != CharacterManager.CharacterTypes.PARATROOPER) {
			_spawnPos = FindNearestSpawnPos(_worldPos);
		}
		Squad.playerInstance.SpawnSquadAt(unit, _spawnPos, _worldPos);
	}
	void SpawnCommand(PlayerCommand command, Vector2 pos){
	
		var _worldPos = ScreenToWorldPlane(pos);
		
		Squad.playerInstance.SpawnCommandAt(command, _worldPos);
	}

	/// <summary>
	/// Casts a ray from the main camera through the screen point onto the plane y = 0. If the ray
	/// does not hit the plane, Vector3.zero is returned.
	/// </summary>
	internal Vector3 ScreenToWorldPlane(Vector3 pos) {
		var _worldPos = Vector3.zero;

		Plane plane = new Plane(Vector3.up, Vector3.zero);
		var ray = Camera.main.ScreenPointToRay(pos);
		float distance;
		if (plane.Raycast(ray, out distance)) {
			_worldPos = ray.GetPoint(distance);
		}
		return _worldPos;
	}

	/// <summary>
	/// Keeps y and z of the drop point and moves x to -50 for team 0, or to 50 for any other team
	/// or when there is no player squad. For example, team 0 dropping at (12, 0, 8) spawns at (-50,
	/// 0, 8).
	/// </summary>
	internal Vector3 FindNearestSpawnPos(Vector3 pos) {
		var _dirToCenter = !Squad.playerInstance || Squad.playerInstance.team != 0 ? -1 : 1;
		return new Vector3(_dirToCenter > 0 ? -50f : 50f, pos.y, pos.z);
	}
}
