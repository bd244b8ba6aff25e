/*
 * Holds a session id made once with `Guid.NewGuid` in `Start`; Game stamps it on each matchup
 * result it starts.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;

public class GameSession : MonoBehaviour
{
    private Guid _gameSessionId;

    public Guid GameSessionId
    {
        get
        {
            return _gameSessionId;
        }
    }


    void Start()
    {
        _gameSessionId = Guid.NewGuid();
    }
}
