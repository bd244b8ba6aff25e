/*
 * Drives the playoff result panel, filling the map name label from a localized league key when the
 * component starts. Show activates the panel, spins the god rays if assigned, and either reveals
 * the trophy, win text and map name or hides them. Both animations are coroutines that run only
 * while the object stays active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIPlayoffWin : MonoBehaviour
{
    void Start()
    {
        // The key joins "LEAGUE_" with the highest unlocked map index, so index 3 gives
        // "LEAGUE_3".
        string mapLocalizeKey = "LEAGUE_" + Game.userInfo.hiUnlockedMapIdx;
        _mapName.text = LocalizationUtil.GetString( mapLocalizeKey, null );
    }

    public void Show( bool didWin )
    {
        gameObject.SetActive( true );

        if ( _godRays != null )
        {
            // The rotation ends on its own once the object is deactivated, because its loop checks
            // activeSelf every frame.
            StartCoroutine( "RotateGodRays" );
        }

        if ( didWin && _trophy != null )
        {
            _trophy.gameObject.SetActive( true );
            _winText.gameObject.SetActive(true);
            _mapName.gameObject.SetActive(true);
            StartCoroutine( "ShowTrophy" );
        }
        else
        {
            if ( _trophy != null ) _trophy.gameObject.SetActive( false );
            _winText.gameObject.SetActive( false );
            _mapName.gameObject.SetActive( false );
        }
    }

    private IEnumerator ShowTrophy()
    {
        Vector3 finalScale = new Vector3( 1.0f, 1.0f, 1.0f );
        Vector3 minScale = new Vector3( 0.85f, 0.85f, 1.0f );
        bool grow = false;
        // Settle phase: Unity's vector inequality tolerates tiny differences, so easing 10% per
        // frame toward full size ends. A starting x scale at or below 0.95 skips straight to the
        // pulse.
        while ( _trophy.localScale != finalScale )
        {
            if ( !( _trophy.localScale.x > 0.95f ) )
            {
                break;
            }

            _trophy.localScale = Vector3.Lerp( _trophy.localScale, finalScale, 0.1f );

            yield return null;
        }

        // Pulses the trophy by easing 2% of the gap per frame, shrinking until x drops below 0.87,
        // then growing until x passes 0.98; from 1.0 the first step gives 0.997.
        while ( gameObject.activeSelf )
        {
            if ( grow )
            {
                _trophy.localScale = Vector3.Lerp( _trophy.localScale, finalScale, 0.02f );
                if ( _trophy.localScale.x > 0.98f )
                {
                    grow = false;
                }
            }
            else
            {
                _trophy.localScale = Vector3.Lerp( _trophy.localScale, minScale, 0.02f );
                if ( _trophy.localScale.x < 0.87f )
                {
                    grow = true;
                }
            }
            yield return null;
        }
    }

    private IEnumerator RotateGodRays()
    {
        while ( gameObject.activeSelf )
        {
            // Turns a quarter degree per frame about z, so the speed follows the frame rate.
            _godRays.Rotate( Vector3.forward, 0.25f );
            yield return null;
        }
    }

    public UnityEngine.RectTransform _godRays;
    public UnityEngine.RectTransform _trophy;

    public UnityEngine.UI.Text _mapName;
    public UnityEngine.UI.Text _winText;
}
