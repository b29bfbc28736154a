/*
 * A draggable battle card for either a player unit or a command. Initialize(unit) or
 * Initialize(command) sets the data and stats. The parameterless Initialize fills the visuals once
 * per enable. Update advances a deploy timer and turns the collider on only when the cooldown has
 * finished and the team has enough manpower. Drag clones copy the source card's data and destroy
 * themselves on release or drag end. A static StringBuilder formats numbers for all cards.
 */
using UnityEngine;
using ExtensionMethods;
using CharacterModule;
using WeaponModule;
using CommandModule;
using PlayerUnitsModule;
using PlayerCommandsModule;
using System.Text;

public class CardSelectionButton : UIDragDropItem {
	public CharacterManager.CharacterTypes _type;
	internal CharacterStat _stats;

	internal PlayerUnit _unit;
	public CommandManager.CommandTypes _typeCommand;
	internal CommandStat _statsCommand;
	internal PlayerCommand _command;

	public UIWidget _widget;
	public UISprite _icon;
	public UISprite _image;

	public UISprite _dtimage;

	public UISprite _bgImage;
	public UILabel _deployCost;
	public UILabel _cardLevel;
	public UISprite _otherbgImage;
	public UISprite _costBG;
	public UISprite _costIcon;
	public CardStars _stars;
	public UILabel _cardName;
	public Collider _buttonCollider;
	public UILabel _deployCountdown;
	/// <summary>
	/// Seconds since the last deploy. Initialize sets it to the full delay so a new card is ready
	/// at once, and ActivateTimeout resets it to 0.
	/// </summary>
	private float _nextDeployAvailable;
	public Vector2 insigniaIconSize = new Vector2(120, 120);

	/// <summary>
	/// Shared by every card. It is cleared before each use.
	/// </summary>
	private static StringBuilder sb = new StringBuilder();

	private bool _isClone;
	private bool _canDeploy;
	private bool _haveManPower;
	
	/// <summary>
	/// Runs on the drag copy. It copies the unit, or else the command, from the source card and
	/// sets both fills to full so the copy looks ready. It also shows the name in upper case.
	/// </summary>
	protected override void OnClone(GameObject source) {
		_isClone = true;
		_image.fillAmount = 1f;
		_bgImage.fillAmount = 1f;
		CardSelectionButton _oldButton = source ? source.GetComponent<CardSelectionButton>() : null;
		if(_oldButton) {
			if(_oldButton._unit) {
				_unit = _oldButton._unit;
				_type = _oldButton._type;
				_stats = _oldButton._stats;
			} else if(_oldButton._command) {
				_command = _oldButton._command;
				_typeCommand = _oldButton._typeCommand;
				_statsCommand = _oldButton._statsCommand;
			}
			if (_cardName != null) {
				_cardName.text = !_stats ? _statsCommand.Name.ToString ().ToUpper () : _stats.Name.ToString ().ToUpper ();
				NGUITools.SetActive(_cardName.gameObject, true);
			}
		}
	}

	protected override void OnPress(bool isPressed)
	{
		// Releasing a clone destroys it instead of passing the release to the base drag handling.
		if (_isClone && !isPressed)
		{
			Destroy(gameObject);
			return;
		}

		base.OnPress(isPressed);
	}

	/// <summary>
	/// HideBottom and UnHideBottom set the same widgets' alpha to 0 or 1. Only _otherbgImage may be
	/// missing.
	/// </summary>
	public void HideBottom() {
		_image.alpha = 0f;
		_bgImage.alpha = 0f;
		if (_otherbgImage != null) {
			_otherbgImage.alpha = 0f;
		}
		_icon.alpha = 0f;
		_deployCost.alpha = 0f;
		_cardLevel.alpha = 0f;
		_costBG.alpha = 0f;
		_costIcon.alpha = 0f;
		foreach (UISprite sprite in _stars.starSprites) {
			sprite.alpha = 0f;
		}
	}
	public void UnHideBottom() {
		_image.alpha = 1f;
		_bgImage.alpha = 1f;
		if (_otherbgImage != null) {
			_otherbgImage.alpha = 1f;
		}
		_icon.alpha = 1f;
		_deployCost.alpha = 1f;
		_cardLevel.alpha = 1f;
		_costBG.alpha = 1f;
		_costIcon.alpha = 1f;
		foreach (UISprite sprite in _stars.starSprites) {
			sprite.alpha = 1f;
		}
	}
	protected override void OnDragEnd() {
		if (_isClone)
			Destroy(gameObject);
		base.OnDragEnd();
	}
	
	/// <summary>
	/// Hides the card for a null or NONE unit. Stats are looked up by type, rank and level, and the
	/// timer is set to the full DeployDelay so the card can deploy right away.
	/// </summary>
	internal void Initialize(PlayerUnit unit) {
		// hide this button since the type is empty
		if(unit == null || unit.Type == CharacterManager.CharacterTypes.NONE) {
			NGUITools.SetActive(gameObject, false);
			return;
		}
		NGUITools.SetActive(gameObject, true);
		_unit = unit;
		_type = _unit.Type;
		if(!_widget) {
			_widget = GetComponent<UIWidget>();
		}
		this._stats = CharacterManager.GetCharacterStats( _type, _unit.Rank, _unit.Level );

		if(_stats != null) {
			_nextDeployAvailable = _stats.DeployDelay;
		}
	}
	/// <summary>
	/// Command version of the method above. It uses Cooldown as the full delay.
	/// </summary>
	internal void Initialize(PlayerCommand command) {
		// hide this button since the type is empty
		if(command == null || command.Type == CommandManager.CommandTypes.NONE) {
			NGUITools.SetActive(gameObject, false);
			return;
		}
		NGUITools.SetActive(gameObject, true);
		_command = command;
		_typeCommand = _command.Type;
		if(!_widget) {
			_widget = GetComponent<UIWidget>();
		}
		this._statsCommand = CommandManager.GetCommandStats( _typeCommand, _command.Rank, _command.Level );
		if(_statsCommand != null) {
			_nextDeployAvailable = _statsCommand.Cooldown;
		}
	}
	/// <summary>
	/// Clearing the flag on every enable makes the visuals refresh with the current data.
	/// </summary>
	void OnEnable(){
		Initialized = false;
		Initialize();
	}
	bool Initialized;
	/// <summary>
	/// Fills the icon, card art, damage emblem, cost, stars and level once. It returns early
	/// without data, without stats, or on a clone, and Update keeps calling it until it runs. The
	/// emblem always uses _type, even on a command card.
	/// </summary>
	void Initialize(){
		if(Initialized)
		{
			return;
		}

		if(_unit == null && _command == null) {
			return;
		}
		if(_stats == null && _statsCommand == null) {
			return;
		}
		if(_isClone)
		{
			return;
		}
		Initialized = true;
		if(_icon) {
			if(_unit) {
				_icon.SetSpriteKeepProportins(PlayerUnitsManager.GetUnitInsigniaSprite(_type), (int)insigniaIconSize.x, (int)insigniaIconSize.y);
			} else {
				_icon.SetSpriteKeepProportins(PlayerCommandsManager.GetCommandInsigniaSprite(_typeCommand), (int)insigniaIconSize.x, (int)insigniaIconSize.y);
			}
		}
		if(_image) {
			if(_unit) {
				_image.spriteName = PlayerUnitsManager.GetCardSprite(_type);
			} else {
				_image.spriteName = PlayerCommandsManager.GetCardSprite(_typeCommand);
			}
		}

		if(_dtimage) {
			_dtimage.spriteName = DamageType.GetEmblem(_type);
			_dtimage.color = DamageType.GetColorOfEmblem(_type);
		}
		if(_deployCost) {
			sb.Length = 0;
			sb.AppendNumber(!_stats ? _statsCommand.DeployCost : _stats.Deploycost, false, false);
			_deployCost.text = sb.ToString();
		}
		if(_stars){
			_stars.SetStars(_unit ? _unit.Rank : _command.Rank, 7, true);
		}
		if(_cardLevel) {
			sb.Length = 0;
			sb.AppendNumber(_unit ? _unit.Level : _command.Level, false, false);
			_cardLevel.text = sb.ToString();
		}
	}
	/// <summary>
	/// Cooldown example: with DeployDelay 10, four seconds after ActivateTimeout the fill is 0.4,
	/// the countdown shows ceil(10 - 4) = 6, and alpha is 0.5. Once the timer reaches the delay it
	/// is clamped there, so the card stays ready.
	/// </summary>
	void Update() {
		if(_unit == null && _command == null) {
			return;
		}
		if(_stats == null && _statsCommand == null) {
			return;
		}
		if(_isClone)
		{
			return;
		}

		if(Initialized == false)
		{
			Initialize();
		}
		_nextDeployAvailable += Time.deltaTime;
		if(_widget && MatchManager.instance) {
			
			if(_nextDeployAvailable < (!_stats ? _statsCommand.Cooldown : _stats.DeployDelay)) {
				_widget.alpha = 0.5f;
				var _fill = _nextDeployAvailable/(!_stats ? _statsCommand.Cooldown : _stats.DeployDelay);
				_image.fillAmount = _fill;
				_bgImage.fillAmount = _fill;

					if(_deployCountdown) {
						if(!_deployCountdown.GetActive()) {
							_deployCountdown.SetActive(true);
						}
						sb.Length = 0;
						sb.AppendNumber(Mathf.CeilToInt((!_stats ? _statsCommand.Cooldown : _stats.DeployDelay) - _nextDeployAvailable), false, false);
						_deployCountdown.text = sb.ToString();
					}

				_canDeploy = false;
			} else {
				_nextDeployAvailable = !_stats ? _statsCommand.Cooldown : _stats.DeployDelay;
				_image.fillAmount = 1f;
				_bgImage.fillAmount = 1f;
				if(_deployCountdown && _deployCountdown.GetActive()) {
					_deployCountdown.SetActive(false);
				}
				_canDeploy = true;
			}

			Squad _playerSquad = Squad.playerInstance;
			// Team -1 means there is no player squad, which counts as not enough manpower. With
			// enough manpower, alpha rises by 2 per second up to 1.
			int _team = _playerSquad ? _playerSquad.team : -1;
			if(_team == -1 || MatchManager.instance.GetManPower(_team) < (!_stats ? _statsCommand.DeployCost : _stats.Deploycost)) {
				_widget.alpha = 0.5f;
				_haveManPower = false;
			} else {
				_widget.alpha = Mathf.Min(1f, _widget.alpha + Time.deltaTime * 2f);
				_haveManPower = true;
			}
			// The collider, and so dragging, is enabled only when the card is off cooldown and the
			// team can pay its cost.
			if(_haveManPower && _canDeploy) {
				if(_buttonCollider)
				{
					_buttonCollider.enabled = true;
				}
			} else {
				if(_buttonCollider)
				{
					_buttonCollider.enabled = false;
				}
			}
		}
	}

	/// <summary>
	/// Restarts the cooldown only when the delay is positive, so cards with zero delay stay usable.
	/// </summary>
	internal void ActivateTimeout() {
		if((!_stats ? _statsCommand.Cooldown : _stats.DeployDelay) > 0f) {
			_nextDeployAvailable = 0f;
			if(_buttonCollider)
			{
				_buttonCollider.enabled = false;
			}
		}
	}
}
