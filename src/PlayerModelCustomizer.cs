/*
 * Dresses a player model from a PlayerInfo record. SetupPlayerModel first hides every head, hair
 * and beard object. It then re-enables the ones picked by 1-based model numbers and tints their
 * material instances from Game.colorSettings. Next it sets the facial morph layers and can mirror
 * the model for handedness. Last, it picks team colors and a logo from the user's team data, the
 * onboarding choices or the current game, and writes them into the jersey, leg, equipment, number
 * decal and logo materials. ShouldFlip decides the mirroring and is asked again for the decal and
 * logo UVs, so they match the transform.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PlayerModelCustomizer : MonoBehaviour
{
	/// <summary>
	/// These lists are indexed by the PlayerInfo model number minus one. A number of 0 selects no
	/// entry, so every object in a list can end up inactive.
	/// </summary>
	public List<GameObject>		_heads = new List<GameObject>();
	public List<GameObject>		_hairs = new List<GameObject>();
	public List<GameObject>		_beards = new List<GameObject>();
	/// <summary>
	/// Equipment, jersey, leg and logo colors are written through sharedMaterial. Every renderer
	/// that shares one of these materials therefore shows the colors from the last SetupPlayerModel
	/// call.
	/// </summary>
	public List<Renderer> 		_equipmentRenders = new List<Renderer>();
	public Renderer				_jerseyRenderer;
	public Renderer				_legRenderer;
	public Renderer 			_decalRenderer;
	public List<Renderer>		_logoRenderers = new List<Renderer>();
	
	/// <summary>
	/// SetupPlayerModel maps head model n to the normalized morph time (count - (n - 1)) / count.
	/// </summary>
	public int 					_numHeadMorphFrames = 17;
	protected int[,]			_head = new int[4,2] {{1,2},{3,4},{5,6},{7,8}};
	
	/// <summary>
	/// _isUserTeam switches team colors and logo to the user's own data. _isGoalie picks the goalie
	/// jersey texture.
	/// </summary>
	public bool					_isUserTeam;
	public bool 				_isGoalie;

	[SerializeField]
	private AnimationEventHandler animationEventHandler;
	
	/// <summary>
	/// These shader property names are shared with PortraitCustomizer. Hair and beard materials
	/// also take their tint through SKIN_COLOR.
	/// </summary>
	public const string SKIN_COLOR 		= "_SkinColor";
	public const string BEARD_COLOR 	= "_BeardColor";
	public const string EYEBROW_COLOR 	= "_EyebrowColor";
	public const string EYE_COLOR 		= "_EyeColor";
	public const string COLOR 			= "_Color";

	/// <summary>
	/// Passes the callback to the serialized animation event handler, and does nothing when no
	/// handler is assigned.
	/// </summary>
	public void SetAnimationEventAction(Action action)
	{
		if(animationEventHandler != null)
		{
			animationEventHandler.SetAction(action);
    	}
	}
	
	/// <summary>
	/// With doHandedness false, the x scale and the logo UVs are left as they are and the decal
	/// flip flag is set to 0.
	/// </summary>
	public void SetupPlayerModel( PlayerInfo playerInfo, bool doHandedness = true )
	{
		//DEACTIVATE ALL HEADS
		foreach (GameObject thisHead in _heads) {
			thisHead.SetActive(false);
		}
		
		//DEACTIVATE ALL HAIRS
		foreach (GameObject thisHair in _hairs) {
			thisHair.SetActive(false);
		}
		
		//DEACTIVATE ALL BEARDS
		foreach (GameObject thisBeard in _beards) {
			thisBeard.SetActive(false);
		}

		//NOW ACTIVATE THE CORRECT ONES
		if(playerInfo._headModel > 0 && playerInfo._headModel-1 < _heads.Count) {
			_heads[playerInfo._headModel-1].SetActive(true);

			// .material gives this head its own material instance, so these colors affect only
			// this model.
			Material currentHeadMaterial = _heads[playerInfo._headModel-1].GetComponent<Renderer>().material;	
			currentHeadMaterial.SetColor(SKIN_COLOR, colorSettings.GetSkinTone(playerInfo._skinTone));	
			currentHeadMaterial.SetColor(EYE_COLOR, colorSettings.GetEyeColor(playerInfo._eyeColor));	
			currentHeadMaterial.SetColor(EYEBROW_COLOR, colorSettings.GetHairColor(playerInfo._eyebrowColor));

			// With no beard mesh, the head's beard channel gets stubble: the hair color weighted
			// by _stubbleColorWeight, blended with skin. For example, weight 0.3, black hair and
			// skin (1, 0.8, 0.6) give (0.7, 0.56, 0.42), and alpha is forced to 1. With a beard
			// mesh, the channel is plain skin.
			if (playerInfo._facialHairModel == 0) 
			{
				//Set head model with "Stubble" renderer to mix the beard and skin colors
				Color beardColor = colorSettings.GetHairColor (playerInfo._facialHairColor) * colorSettings._stubbleColorWeight + colorSettings.GetSkinTone(playerInfo._skinTone) * (1f - colorSettings._stubbleColorWeight);
				beardColor.a = 1f;
				currentHeadMaterial.SetColor (BEARD_COLOR, beardColor);

			} else {
				currentHeadMaterial.SetColor (BEARD_COLOR, colorSettings.GetSkinTone(playerInfo._skinTone));
			}
		}

		if(playerInfo._hairStyle > 0 && playerInfo._hairStyle-1 < _hairs.Count) {
			_hairs[playerInfo._hairStyle-1].SetActive(true);
			
			Material currentHairMaterial = _hairs[playerInfo._hairStyle-1].GetComponent<Renderer>().material;
			currentHairMaterial.SetColor(SKIN_COLOR, colorSettings.GetHairColor(playerInfo._hairColor));
		}
		
		if(playerInfo._facialHairModel >= 1 && playerInfo._facialHairModel-1 < _beards.Count) {
			_beards[playerInfo._facialHairModel-1].SetActive(true);

			Material currentBeardMaterial = _beards[playerInfo._facialHairModel-1].GetComponent<Renderer>().material;
			currentBeardMaterial.SetColor(SKIN_COLOR, colorSettings.GetHairColor(playerInfo._facialHairColor));
		}
		
		// Head model 1 gives frame 17 and normalized time 17/17 = 1. Head model 3 gives 15/17,
		// about 0.88.
		int morphFrame = _numHeadMorphFrames - (playerInfo._headModel-1);
		Animator animator = GetComponentInChildren<Animator>();
		if(animator != null) 
		{
			//0 is base layer
			//1 is head morph layer
			float height = (float)morphFrame / (float)_numHeadMorphFrames;
			animator.Play("FacialMorph",1,height);

			//2 is eye morph layer
			height = (float)morphFrame / (float)_numHeadMorphFrames;
			animator.Play("FacialMorph",2,height);
		}
		
		if(doHandedness) {
			// Taking Abs before negating makes repeated calls give the same result: a mirrored
			// model stays mirrored instead of toggling back.
			if(ShouldFlip(playerInfo)) {
				Vector3 scale = transform.localScale;
				scale.x = Mathf.Abs(scale.x) * -1f;
				transform.localScale = scale;	
			} else {
				Vector3 scale = transform.localScale;
				scale.x = Mathf.Abs(scale.x);
				transform.localScale = scale;	
			}
		}

		TeamColorInfo colorInfo = null;

		Texture logoTexture = null;

		// Team data from the team builder wins when present; otherwise the onboarding color and
		// logo choices are used. Negative ids leave the colors or the logo null.
		if (_isUserTeam)
		{
			//CUSTOM USER TEAM - TEAM BUILDER
			if (Game.userInfo._customUserTeam != null) 
			{
				if (Game.userInfo._customUserTeam.logo_id >= 0) 
				{
					logoTexture = colorSettings.GetLogoTexture(Game.userInfo._customUserTeam.logo_id);
				} 
				else 
				{
					Debug.LogError("Custom User Team - Not setting up logoTexure because Game.userInfo._customUserTeam.logo_id < 0");
				}

				if (Game.userInfo._customUserTeam.jersey_id >= 0) 
				{
					colorInfo = colorSettings.GetColorsFromTeamIdx(Game.userInfo._customUserTeam.jersey_id);
				} 
				else 
				{
					Debug.LogError("Custom User Team - Not setting up color because Game.userInfo._customUserTeam.jersey_id < 0");
				}
			} 
			else 
			{
				//CUSTOM TEAM - ONBOARDING
				if (Game.userInfo.userColorName >= 0) 
				{
					colorInfo = colorSettings.GetColorsForUserTeam (Game.userInfo.userColorName);
				}
				
				if (Game.userInfo.userLogoName >= 0) 
				{
					logoTexture = colorSettings.GetLogoForUserTeam (Game.userInfo.userLogoName);
				}
			}
		} 
		else 
		{	
			// With no running Hockey game, colors come from the player's team name; otherwise they
			// come from the current game's jersey index.
			if(Hockey.game == null) 
			{
				colorInfo = colorSettings.GetColorsFromTeamName(playerInfo._teamName);
			} 
			else
			{
				colorInfo = colorSettings.GetColorsFromTeamIdx(Game.currentGameInfo._teamJerseyIdx);
			}
			
			// The logo needs both Game.instance and Game.currentGameInfo, and each one that is
			// missing is logged on its own.
			if (Game.instance != null && Game.currentGameInfo != null) 
			{
				if (Game.currentGameInfo._teamLogoIdx >= 0) 
				{
					logoTexture = colorSettings.GetLogoTexture(Game.currentGameInfo._teamLogoIdx);
				} 
				else 
				{
					Debug.LogError("Not setting up logoTexure because Game.currentGameInfo._teamLogoIdx < 0");
				}
			} 
			else 
			{
				if (Game.instance == null) 
				{
					Debug.LogError("Not setting up logoTexure because Game.instance == null");
				}

				if (Game.currentGameInfo == null) 
				{
					Debug.LogError("Not setting up logoTexure because Game.currentGameInfo == null");
				}
			}
		}

		// With no colorInfo, no team material is touched, so renderers keep their earlier colors
		// and logo objects keep their active state.
		if (colorInfo != null) 
		{
			foreach (Renderer renderer in _equipmentRenders) 
			{
				renderer.sharedMaterial.SetColor ("_MainColor", colorSettings.GetJerseyColor (colorInfo._jerseySleeve2));
				renderer.sharedMaterial.SetColor ("_ColorR", colorSettings.GetJerseyColor (colorInfo._pantColor));
				renderer.sharedMaterial.SetColor ("_ColorG", colorSettings.GetJerseyColor (colorInfo._sockColor));
				renderer.sharedMaterial.SetColor ("_ColorB", colorSettings.GetJerseyColor (colorInfo._jerseyPrimary));
			}
			
			if (_legRenderer != null) 
			{
				_legRenderer.sharedMaterial.SetColor ("_MainColor", colorSettings.GetJerseyColor (colorInfo._jerseyPrimary));
				_legRenderer.sharedMaterial.SetColor ("_ColorR", colorSettings.GetJerseyColor (colorInfo._pantColor));
				_legRenderer.sharedMaterial.SetColor ("_ColorG", colorSettings.GetJerseyColor (colorInfo._sockColor));
				_legRenderer.sharedMaterial.SetColor ("_ColorB", colorSettings.GetJerseyColor (colorInfo._jerseyTorso1));
			}

			if (_jerseyRenderer != null) 
			{
				// Goalies get a separate jersey mask texture for the same jersey style.
				_jerseyRenderer.sharedMaterial.SetTexture ("_MaskTex", _isGoalie ? colorSettings.GetGoalieJerseyTexture(colorInfo._jerseyStyle) : colorSettings.GetJerseyTexture(colorInfo._jerseyStyle));
				
				_jerseyRenderer.sharedMaterial.SetColor("_MainColor", colorSettings.GetJerseyColor(colorInfo._jerseyPrimary));
				_jerseyRenderer.sharedMaterial.SetColor("_WaistStripeColorA", colorSettings.GetJerseyColor(colorInfo._jerseyTorso2));
				_jerseyRenderer.sharedMaterial.SetColor("_WaistStripeColorB", colorSettings.GetJerseyColor(colorInfo._jerseyTorso1));
				_jerseyRenderer.sharedMaterial.SetColor("_SleeveStripeColorA", colorSettings.GetJerseyColor(colorInfo._jerseySleeve1));
				_jerseyRenderer.sharedMaterial.SetColor("_SleeveStripeColorB", colorSettings.GetJerseyColor(colorInfo._jerseySleeve2));
				_jerseyRenderer.sharedMaterial.SetColor("_ShoulderColorA", colorSettings.GetJerseyColor(colorInfo._jerseyShoulder1));
				_jerseyRenderer.sharedMaterial.SetColor("_ShoulderColorB", colorSettings.GetJerseyColor(colorInfo._jerseyShoulder2));

			}
			
			if(_decalRenderer != null) {
				// Material 0 takes the sleeve digit colors and material 2 the main digit colors.
				// Both use the same digits font texture.
				_decalRenderer.materials[0].SetTexture ("_MainTex", colorSettings.GetDigitsFontTexture(colorInfo._digitsFont));
				_decalRenderer.materials[2].SetTexture ("_MainTex", colorSettings.GetDigitsFontTexture(colorInfo._digitsFont));
				_decalRenderer.materials[0].SetColor("_ColorR", colorSettings.GetJerseyColor(colorInfo._digitsColorSleeveShadow));
				_decalRenderer.materials[0].SetColor("_ColorG", colorSettings.GetJerseyColor(colorInfo._digitsColorSleeveOutline));
				_decalRenderer.materials[0].SetColor("_ColorB", colorSettings.GetJerseyColor(colorInfo._digitsColorSleeveMain));
				_decalRenderer.materials[2].SetColor("_ColorR", colorSettings.GetJerseyColor(colorInfo._digitsColorShadow));
				_decalRenderer.materials[2].SetColor("_ColorG", colorSettings.GetJerseyColor(colorInfo._digitsColorOutline));
				_decalRenderer.materials[2].SetColor("_ColorB", colorSettings.GetJerseyColor(colorInfo._digitsColorMain));
				
				//digitsCount => must always be 1 or 2
				int digitsCount = 	playerInfo._number < 10 ? 1 : 2;
				// This is 1 only when the model was mirrored above, so it matches the negated x
				// scale.
				int flipNum = 		(ShouldFlip(playerInfo) && doHandedness) ? 1 : 0;
				foreach(Material mat in _decalRenderer.materials) 
				{
					// Only materials that expose both digit properties get the number. Other
					// materials in the array are left as they are.
					if(mat.HasProperty("_DigitsCount") && mat.HasProperty("_Number")) 
					{
						mat.SetInt("_DigitsCount", 	digitsCount);
						mat.SetInt("_Number", 		playerInfo._number);
						mat.SetInt("_FlipUV", 		flipNum);
					}
				}
			}


			foreach (Renderer renderer in _logoRenderers) 
			{
				
				// With no logo texture, each logo object is hidden; a found logo makes it active
				// again.
				if (logoTexture == null) 
				{
					renderer.gameObject.SetActive(false);
				} 
				else 
				{
					renderer.gameObject.SetActive(true);
					
					renderer.sharedMaterial.SetTexture ("_MaskTex", logoTexture);
					
					renderer.sharedMaterial.SetColor ("_MainColor", colorSettings.GetJerseyColor (colorInfo._logoPrimary));
					renderer.sharedMaterial.SetColor ("_ColorR", colorSettings.GetJerseyColor (colorInfo._logoSecondary));
					renderer.sharedMaterial.SetColor ("_ColorG", colorSettings.GetJerseyColor (colorInfo._logo4));
					renderer.sharedMaterial.SetColor ("_ColorB", colorSettings.GetJerseyColor (colorInfo._logo3));
					
					// A scale of -1 with an offset of 1 maps u to 1 - u, for example 0.25 to 0.75,
					// which mirrors the logo. .material gives this renderer its own instance, so
					// the flip applies to this model only.
					if (doHandedness) {
						if (ShouldFlip (playerInfo)) {
							renderer.material.SetTextureScale ("_MaskTex", new Vector2 (-1f, 1f));
							renderer.material.SetTextureOffset ("_MaskTex", Vector2.right);
						} else {
							renderer.material.SetTextureScale ("_MaskTex", new Vector2 (1f, 1f));
							renderer.material.SetTextureOffset ("_MaskTex", Vector2.zero);
						}
					}
				}
			}

		}
	}
	
	/// <summary>
	/// Returns true for a skater shooting L or a goalie shooting R. Since &amp;&amp; binds tighter
	/// than ||, a goalie shooting L or a skater shooting R gives false.
	/// </summary>
	protected bool ShouldFlip (PlayerInfo playerInfo)
	{
		return (playerInfo._shoots == "L" && playerInfo._posType != PlayerInfo.ePosType.G || 
		        playerInfo._shoots == "R" && playerInfo._posType == PlayerInfo.ePosType.G);
	}
	
	/// <summary>
	/// Reads Game.colorSettings on every access; nothing is cached here.
	/// </summary>
	public PlayerModelColorSettings colorSettings {
		get {
			return Game.colorSettings;
		}
	}
}
