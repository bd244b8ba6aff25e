/*
 * Moves a UI marker along a curved iTween path from one screen position to another, then applies
 * its effect on arrival. The effect is an attack, gem charge or buff on a PlayerCard, or a gem
 * swap on Match3Board. One of the three Init methods must run first: each sets the position, kind
 * and target, then calls InitMove, which builds the path and names OnArrive as the completion
 * message. OnArrive fires the stored callback once and hands the object back through
 * Match3Board.flyaways.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class FlyToPos : MonoBehaviour {

	public enum eType
	{
		Attack,
		Charge,
		Other,
		ReplaceGem,
		Buff,
	}

	public const float SPEED = 2600f;
	/// <summary>
	/// Seconds iTween takes to cover the whole path.
	/// </summary>
	public const float TIME = 0.6f;

	public Text _label;
	public Image _image;

    [SerializeField]
    private ParticleColorChanger particleColorChanger;

	/// <summary>
	/// Callbacks added by Init pile up until OnArrive invokes them once and clears the field.
	/// </summary>
	public System.Action onArrive;

	protected float _strength;
	protected RectTransform _rectTransform;

	protected PlayerCard _targetPlayerCard;
	protected Match3Gem _targetGem;
	protected eGemType _gemType;
	protected eGemBonusType _bonusType;
	protected int _countdown = -1;
	protected eType _type;

	/// <summary>
	/// True only when a label exists and holds non-empty text; InitMove uses the result to show or
	/// hide _image.
	/// </summary>
	bool UseImage(Text label)
	{
		if(label == null)
		{
			return false;
		}

		if(string.IsNullOrEmpty(label.text))
		{
			return false;
		}

		return true;
	}

    public void Init(eType type, float strength, Vector3 fromPos, Vector3 toPos, eGemType gemType, string text = "", PlayerCard playerCard = null, System.Action onArrive = null)
    {			
    	this.gameObject.SetActive(true);

    	if(onArrive != null)
    	{
    		// Added with += rather than assigned, so a second Init before arrival keeps the first
    		// callback as well.
    		this.onArrive += onArrive;
    	}
    	this.rectTransform.position = fromPos;
		_type = type;
		_targetGem = null;
		_gemType = gemType;
		_targetPlayerCard = playerCard;

		_strength = strength;
		if(_image != null)
		{
			// Other markers show the buff icon; every other kind shows the sprite at the gem
			// type's index.
			if(type == eType.Other)
			{
				_image.sprite = Match3Board.board._buffIcon;
			}
			else
			{
				_image.sprite = Match3Board.board._gemSprites[(int)gemType];
			}
		}

		if(_label != null)
		{
			_label.text = text;
		}

		InitMove(toPos);
	}

	public void InitForGemReplace(Vector3 fromPos, Vector3 toPos, Match3Gem gemToReplace, eGemType gemType, eGemBonusType bonusType, int countdown = -1, string text = "")
	{
		this.gameObject.SetActive(true);
		this.rectTransform.position = fromPos;
		_type = eType.ReplaceGem;
		_targetGem = gemToReplace;
		_gemType = gemType;
		_bonusType = bonusType;
		_countdown = countdown;
		_targetPlayerCard = null;
		_strength = 1f;
		if(_image != null)
		{
			_image.sprite = Match3Board.board._gemSprites[(int)gemType];
		}

		if(_label != null)
		{
			_label.text = text;
		}

		InitMove(toPos);
	}

	public void InitForBuff(Vector3 fromPos, Vector3 toPos, float strength, int countdown, PlayerCard targetPlayerCard, string text = "")
	{
		this.gameObject.SetActive(true);
		this.rectTransform.position = fromPos;
		_type = eType.Buff;
		_targetGem = null;
		_countdown = countdown;
		_targetPlayerCard = targetPlayerCard;
		_strength = strength;
		if(_image != null)
		{
			if(strength > 0f)
			{
				_image.sprite = Match3Board.board._buffIcon;
			}
			else
			{
				_image.sprite = Match3Board.board._debuffIcon;
			}
		}

		if(_label != null)
		{
			_label.text = text;
		}

		InitMove(toPos);
	}

	protected void InitMove(Vector3 toPos)
	{
		_image.gameObject.SetActive(UseImage(_label));		

		var color = Match3Gem._gemColors[_gemType];
        particleColorChanger.TintParticles(color, false);

		// The bend point sits 80% of the way to the target; with fromPos (0,0) and toPos (100,0)
		// it starts at (80,0).
		Vector3 targetPos = rectTransform.position * .2f + toPos * .8f;

		// toMid is 20% of the from-to vector, (-20,0) in that example. Scaled by 0.15 to 0.4 and
		// rotated 90 degrees about the forward axis, it pushes the bend 3 to 8 units sideways, and
		// a coin flip picks the side.
		var toMid = targetPos - toPos;
		if(Random.Range(0f, 1f) < 0.5f)
		{
			targetPos += MathUtil.RotatedVector (toMid * Random.Range(0.15f, 0.4f), 90f, Vector3.forward);
		}
		else
		{
			targetPos -= MathUtil.RotatedVector(toMid * Random.Range(0.15f, 0.4f), 90f, Vector3.forward);
		}

		List<Vector3> positions = new List<Vector3>();
		positions.Add(targetPos);
		positions.Add(toPos);

		Hashtable args = new Hashtable();
		args.Add("path", positions.ToArray());
		args.Add("time", TIME);
		args.Add("easetype", iTween.EaseType.easeInSine);
		args.Add("islocal", false);
		args.Add("oncompletetarget", gameObject);
		// iTween sends OnArrive to this gameObject when the path finishes.
		args.Add("oncomplete", "OnArrive");

		iTween.MoveTo(base.gameObject, args);
	}

	public void OnArrive()
	{
		switch(_type)
		{
		case eType.Attack:
			if(_targetPlayerCard != null)
			{
				_targetPlayerCard.OnAttackArrived(_strength, _gemType);
			}
			break;
		case eType.Charge:
			if(_targetPlayerCard != null)
			{
				// Charge strength is rounded to a whole gem count, so 2.6 becomes 3.
				_targetPlayerCard.OnGemArrived(Mathf.RoundToInt(_strength), _gemType);
			}
			break;
		case eType.Other:

			break;
		case eType.ReplaceGem:
			// Board coordinates are the target gem's boardPos rounded to ints; this case needs
			// _targetGem, which only InitForGemReplace sets.
			Match3Board.board.ReplaceGem(Mathf.RoundToInt(_targetGem.boardPos.x), Mathf.RoundToInt(_targetGem.boardPos.y), _gemType, _bonusType, _countdown);
			break;
		case eType.Buff:
			if(_targetPlayerCard != null)
			{
				_targetPlayerCard.OnBuffArrived(_strength);
			}
			break;
		default:
			break;
		}
		if (onArrive != null)
		{
			onArrive();
			// Cleared after invoking, so a later Init starts with no leftover callbacks.
			onArrive = null;
		}
		Match3Board.flyaways.ReturnFlyToPos(this);
	}

	public RectTransform rectTransform
	{
		get
		{
			// Looked up once and cached on first access.
			if(_rectTransform == null)
			{
				_rectTransform = GetComponent<RectTransform>();
			}
			return _rectTransform;
		}
	}
}
