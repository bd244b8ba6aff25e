using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

/// <summary>
/// Team name, logo and colour editor; changes are limited by MaxNumOfTeamNameChangeAllowed.
/// </summary>
public class UITeamEdit : MonoBehaviour {
	public int MaxNumOfTeamNameChangeAllowed = 2; //Update this number when we change LINE FEATURE ANNOUNCEMENT NOTIFICATION

	public List<Button> _logos = new List<Button>();
	public List<Button> _colors = new List<Button>();

	public GameObject _currentLogo;

	// This text is the main teamname UI text that is seen at the top of the screen that shows the team name.
	public Text _teamName;
	public Text _warningMsg;
	public Text _panelTitle;

	// This InputField text box is the text that shows what you are typing in real time. 
	// It also shows the team name when populating this Form.
	public InputField _teamNameInput;

	int _logoIndex;
	int _colorIndex;

	public Button _confirm; //comming from Unit
	public Button _cancel; //comming from Unity Inspector

	public GameObject _colorPanel;

	public Material _userLogoMaterial;

	// Use this for initialization
	public void Awake() {
		if (Game.mainScreen.inputEvents != null) {
			Game.mainScreen.inputEvents.OnCallTeamEdit += new MainScreenEvents.CallTeamEdit( Show );
		}

		_teamName.text = Game.userInfo.userName;
		

	}
	void Start () {
		// A count of 0 means the team is being created, so it can't be cancelled.
		if(Game.userInfo.teamNameChangeCount == 0){
			_cancel.gameObject.SetActive(false);
		}else{
			_cancel.gameObject.SetActive(true);
		}

		_teamNameInput.onEndEdit.AddListener(delegate{
			LockInput(_teamNameInput);
		});
	}

	//https://docs.unity3d.com/ScriptReference/UI.InputField-onValueChanged.html
    // Checks if there is anything entered into the input field.
 	private void LockInput(InputField input)
    {
		// Names are not checked while the team is first being created.
		if(Game.userInfo.teamNameChangeCount == 0){  // LINE FEATURE ANNOUNCEMENT NOTIFICATION - USER CANNOT CHANGE THEIR TEAM NAME MORE THAN 2 TIMES
			return;
		}

        if (input != null)
        {
            if (input.text.Length == 0) {
				// Show a popup if no teamname is specified
				Game.mainScreen.PopupWindow.Show(LocalizationUtil.GetString("MISSING_TEAMNAME_TITLE"), LocalizationUtil.GetString("MISSING_TEAMNAME_MSG"), true, false, false, 
					null, null, null, "OK", "OK");
			} else if ( Game.profanityFilter != null) {
				string word = Game.profanityFilter.containBadWord( input.text );
				if ( word != null ) {
					Debug.Log( "UITeamEdit  - user provided team name [" + input.text + "] contains bad word [" + word + "]" );
					// Show a popup if team name contains a bad word (NUDITY-MURDER-NATIONS)
					Game.mainScreen.PopupWindow.Show( LocalizationUtil.GetString( "BAD_TEAMNAME_TITLE" ), LocalizationUtil.GetString( "BAD_TEAMNAME_MSG" ), true, false, false, 
						null, null, null, "OK", "OK" );
					return;
				}
			}
		}
    }

	public void Show(){
		gameObject.SetActive (true);
		_cancel.gameObject.SetActive(Game.userInfo.teamNameChangeCount != 0);
		
		// Set the input textbix with the team name on the forom
		_teamName.transform.parent.GetComponentInChildren<InputField>().text = Game.userInfo.userName;

		_logoIndex = Game.userInfo.userLogoName;
		_colorIndex = Game.userInfo.userColorName;

		SelectLogo ( _logoIndex );
		SelectColor ( _colorIndex );
		
		// LINE FEATURE ANNOUNCEMENT NOTIFICATION - DISPLAY THE TEAM UPDATE TEXT
		int changeTeamCount = Game.userInfo.teamNameChangeCount;

		Debug.LogWarning( "UITeamEdit  - teamNameChangeCount is "+changeTeamCount );
		if(changeTeamCount > 0){
		   
			_panelTitle.text = LocalizationUtil.GetString("EDIT_YOUR_TEAM");
			
			// With a limit of 2 and one change already made, one change remains and the
			// single-change message is shown.
			if(MaxNumOfTeamNameChangeAllowed > changeTeamCount){
				int availableChanges = MaxNumOfTeamNameChangeAllowed-changeTeamCount;
				if(availableChanges == 1){
					_warningMsg.text = LocalizationUtil.GetString("CHANGE_YOUR_TEAM_NAME_ONCE_WARNING");
				}else{
					_warningMsg.text = "You can only change your team name "+(MaxNumOfTeamNameChangeAllowed-changeTeamCount)+" more times!!";
				}
			}else{
				_warningMsg.text = LocalizationUtil.GetString("TEAM_EDIT_LIMIT_REACHED");
				// this effectively locks the input text box on the form.
				_teamNameInput.GetComponent<InputField>().interactable = false;
			}
		}else{
			_panelTitle.text = LocalizationUtil.GetString("CREATE_TEAM_TITLE");
			_warningMsg.text = string.Empty;
		}
	}

	public void Hide(){
		gameObject.SetActive (false);
	}

	public void UpdateTeamName(string value)
	{
		_teamName.text = value;
	}

	public void SelectLogo (int logoIndex) {
		_userLogoMaterial.SetTexture("_MaskTex", Game.colorSettings._userLogos[logoIndex]);
		_logoIndex = logoIndex;
	}

	public void SelectColor (int colorIndex) {
		TeamColorInfo color = Game.colorSettings.GetColorsForUserTeam(colorIndex);
		_userLogoMaterial.SetColor("_MainColor", Game.colorSettings.GetJerseyColor (color._logoPrimary));
		_userLogoMaterial.SetColor("_ColorR", Game.colorSettings.GetJerseyColor (color._logoSecondary));
		_userLogoMaterial.SetColor("_ColorG", Game.colorSettings.GetJerseyColor (color._logo4));
		_userLogoMaterial.SetColor("_ColorB", Game.colorSettings.GetJerseyColor (color._logo3));

		_colorIndex = colorIndex;
	}

	public void Confirm()
	{
		if(_teamName == null) {
			return;
		}
		
		//High Level Logic
		// if the user provided team name is null - Show a popup and return
		// if the user provided team name is empty - show a popup and return
		// CHeck the profanity filter - if it has a bad word show a popup and return - 
		// There new user name to the user info's user name.
		// send score to leader board
		
		if (_teamName.text == null){
			
			Debug.LogWarning("UITeamEdit  - _teamName.text  is null - something is wrong " );
			return;
			
		} else if (_teamName.text.Length == 0) {
			
			// Show a popup if no teamname is specified
			Game.mainScreen.PopupWindow.Show(LocalizationUtil.GetString("MISSING_TEAMNAME_TITLE"), LocalizationUtil.GetString("MISSING_TEAMNAME_MSG"), true, false, false, 
				null, null, null, "OK", "OK");
			return;
			
		}
		
		Debug.Log("UITeamEdit  - _teamName.text  is ["+ _teamName.text + "]" );
		
		bool userIsUpdatingUserName = false;
		// A null name counts as a change, so the first name also adds to teamNameChangeCount.
		if(Game.userInfo.userName == null){
			// if the name is first time name this is not a name change
			// it may be allowed to due to automatic randomization fo the user name.
			userIsUpdatingUserName = true;
		}else if(_teamName.text != Game.userInfo.userName){
			// Only if the entered name is different from the previously assigned name - we count this as a team name change
			userIsUpdatingUserName = true;
		}
			
		// The profanity check runs before anything is written, so a rejected name leaves the user
		// info unchanged.
		if ( Game.profanityFilter != null) {
			string word = Game.profanityFilter.containBadWord( _teamName.text );
			if ( word != null ) {
				Debug.Log( "UITeamEdit  - user provided team name [" + _teamName.text + "] contains bad word [" + word + "]" );
				// Show a popup if team name contains a bad word (NUDITY-MURDER-NATIONS)
				Game.mainScreen.PopupWindow.Show( LocalizationUtil.GetString( "BAD_TEAMNAME_TITLE" ), LocalizationUtil.GetString( "BAD_TEAMNAME_MSG" ), true, false, false, 
					null, null, null, "OK", "OK" );
				return;
			}
		}
		
		Game.userInfo.userName = _teamName.text;
		
		if( userIsUpdatingUserName ){
			
			// we are considering any user name randomization as a user name change
			Game.userInfo.teamNameChangeCount = Game.userInfo.teamNameChangeCount + 1;
		}

		// The logo is saved only when a current logo object is assigned; the colour is always
		// saved.
		if( _currentLogo != null ){
			Game.userInfo.userLogoName = _logoIndex;
		}

		Game.userInfo.userColorName = _colorIndex;
		
		// Saved before the views refresh and before the leaderboard gets the new profile.
		Game.userInfo.SaveUserInfo();
		
		Game.mainScreen.gameinfo.UpdateUserInfo();
		UINewsViewer fm = FindObjectOfType<UINewsViewer>();
		if(fm != null){
			fm.UpdateUserInfo();
		}
		
		// DO A USER DB UPDATE
		Game.userInfo.SubmitXPWithLineUpToLeaderboard( ( bool success ) => {
			if( !success ) {
				Debug.LogWarning( "Failed to update leaderboard with changes of user profile" );
			}
        });
		

		gameObject.SetActive (false);
		
		// The follow-up tutorial story starts only when the first one is done and the second has
		// not run yet.
		if(PlayerPrefs.GetInt("FTMS_2") == 0 && PlayerPrefs.GetInt("FTMS") == 1){

					Game.Tutorial.tutController.StartStory(Game.mainScreen._tutManager.stories.FTMS_2, "FTMS_2", null);
					Game.analyticsManager.AM_TutorialCompleted("CreateTeam");
		}
	}

	public void Cancel()
	{
		gameObject.SetActive (false);
	}
}
