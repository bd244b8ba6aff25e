/*
 * Renders player portraits to PNG files. It steps through the player database by button or key and
 * dresses the shared PlayerModelCustomizer for the selected player, without handedness mirroring.
 * On request it renders _cam into a render texture and writes the image under Application.dataPath
 * in Resources/Portraits. _isBusy blocks browsing and new captures while a capture coroutine runs.
 * An attached PortraitCustomizer, when present, is initialised first, and its edited database copy
 * replaces the scene database.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class PortraitBuilder : MonoBehaviour
{
	public const string RESOURCES_FOLDER 	= "Resources";
	public const string PORTRAITS_FOLDER 	= "Portraits";

	public PlayerModelCustomizer	_playerModelCustomizer;
	public Camera					_cam;
	public Text						_nameTextBox;

	public int						_width = 256;
	public int						_height = 256;
	/// <summary>
	/// Starts at -1 so that the first OnNextPressed call, from Start, shows player 0.
	/// </summary>
	public int						_playerIdx = -1;

	protected PortraitCustomizer	_portraitCustomizer;
	protected PlayerDatabase		_playerDb;
	protected bool					_isBusy;
	protected Dictionary<int, Texture2D> _portraits = new Dictionary<int, Texture2D>();

	protected void Start()
	{
		_portraitCustomizer = GetComponent<PortraitCustomizer>();

		Animator animator = _playerModelCustomizer.GetComponentInChildren<Animator>();
		if (animator != null)
		{
			// A speed of 0 holds the facial morph layers at the normalized time set by
			// SetupPlayerModel.
			animator.speed = 0f;
		}

		// Init runs before OnNextPressed, so the customizer has its references when its fields are
		// filled.
		if (_portraitCustomizer != null)
		{
			_portraitCustomizer.Init();
		}

		OnNextPressed();
	}

	public void OnNextPressed()
	{
		if (_isBusy)
		{
			return;
		}

		_playerIdx++;
		// The index wraps past the end: with 10 players, index 9 steps to 0. OnPrevPressed wraps 0
		// back to 9.
		if (_playerIdx >= playerDb.numPlayers)
		{
			_playerIdx = 0;
		}

		if (_portraitCustomizer != null)
		{
			_portraitCustomizer.SetFieldsWithCurrentPlayerData(_playerIdx);
		}

		MakePortrait(playerDb.GetPlayerByIdx(_playerIdx), false);
	}

	public void OnPrevPressed()
	{
		if (_isBusy)
		{
			return;
		}

		_playerIdx--;
		if (_playerIdx < 0)
		{
			_playerIdx = playerDb.numPlayers - 1;
		}

		if (_portraitCustomizer != null)
		{
			_portraitCustomizer.SetFieldsWithCurrentPlayerData(_playerIdx);
		}

		MakePortrait(playerDb.GetPlayerByIdx(_playerIdx), false);
	}

	public void OnBuildAllPressed()
	{
		if (!_isBusy)
		{
			StartCoroutine(DoBuildAll());
		}
	}

	public void OnBuildCurrentPressed()
	{
		if (!_isBusy)
		{
			StartCoroutine(DoCapture(playerDb.GetPlayerByIdx(_playerIdx)));
		}
	}

	protected IEnumerator DoBuildAll()
	{
		_isBusy = true;

		for (int i = 0; i < playerDb.numPlayers; i++)
		{
			// Two frames per player give the capture started here time to run at end of frame
			// before the next player is set up.
			MakePortrait(playerDb.GetPlayerByIdx(i), true);
			yield return null;
			yield return null;
		}

		_isBusy = false;
	}

	public void MakePortrait(PlayerInfo playerInfo, bool doCapture)
	{
		if (_nameTextBox != null)
		{
			_nameTextBox.text = playerInfo._idx + ". " + playerInfo._firstName + " " + playerInfo._lastName + " : " + playerInfo._teamName;
		}

		// Passing false for doHandedness keeps the model unmirrored for portraits.
		_playerModelCustomizer.SetupPlayerModel(playerInfo, false);

		if (doCapture)
		{
			StartCoroutine(DoCapture(playerInfo));
		}
	}

	protected IEnumerator DoCapture(PlayerInfo playerInfo)
	{
		_isBusy = true;

		// Waiting for the end of the frame lets this frame's model changes take effect before
		// rendering.
		yield return new WaitForEndOfFrame();

		RenderTexture rt = new RenderTexture(_width, _height, 24);
		rt.antiAliasing = 8;
		_cam.targetTexture = rt;

		Texture2D capture = new Texture2D(_width, _height, TextureFormat.RGBA32, false);
		_cam.Render();
		// ReadPixels reads from the active render texture, so that texture is made active before
		// the read. Afterwards it is cleared along with the camera target.
		RenderTexture.active = rt;
		capture.ReadPixels(new Rect(0f, 0f, _width, _height), 0, 0);

		_cam.targetTexture = null;
		RenderTexture.active = null;
		Destroy(rt);

		byte[] bytes = capture.EncodeToPNG();
		// Player 42 is written as Portraits/42.png, which replaces any file already there.
		string filename = PortraitName(playerInfo._idx);
		File.WriteAllBytes(filename, bytes);

		_isBusy = false;
	}

	protected static string PortraitName(int idx)
	{
		return Path.Combine(Path.Combine(Path.Combine(Application.dataPath, RESOURCES_FOLDER), PORTRAITS_FOLDER), idx + ".png");
	}

	public PlayerDatabase playerDb
	{
		get
		{
			// The customizer's edited copy wins once it exists. Otherwise the scene's
			// PlayerDatabase is looked up once and cached.
			if (_portraitCustomizer != null && _portraitCustomizer.modifiedDatabase != null)
			{
				return _portraitCustomizer.modifiedDatabase;
			}

			if (_playerDb == null)
			{
				_playerDb = FindObjectOfType<PlayerDatabase>();
			}
			return _playerDb;
		}
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.Z))
		{
			OnPrevPressed();
		}

		if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.X))
		{
			OnNextPressed();
		}

		if (Input.GetKeyDown(KeyCode.Space))
		{
			OnBuildCurrentPressed();
		}
	}
}
