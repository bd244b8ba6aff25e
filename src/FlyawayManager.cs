/*
 * Keeps a reusable pool of FlyToPos animation objects so flying icons are not instantiated for
 * every effect. Init fills a queue with deactivated instances. Each Show method takes one from the
 * queue, growing the pool by one when it is empty, records it as active and passes it its
 * parameters. ReturnFlyToPos deactivates an instance and moves it from the active list back to the
 * queue, and isBusy reports whether any shown instance has not come back that way.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FlyawayManager : MonoBehaviour
{
    public GameObject _flyToPosPrefab;

    protected RectTransform _rectTransform;
    /// <summary>
    /// Number of instances Init creates up front; demand beyond this grows the pool one object at a
    /// time.
    /// </summary>
    public int _numToCache = 15;

    protected Queue<FlyToPos> _flyToPoses = new Queue<FlyToPos>();

    protected List<FlyToPos> _activeFlyToIcons = new List<FlyToPos>();

    public void Init()
    {
        for (int i = 0; i < _numToCache; i++)
        {
            ReturnFlyToPos(CreateFlyToPos());
        }
    }

    public FlyToPos CreateFlyToPos()
    {
        // New instances are parented under Match3Board.flyaways, which must exist before the first
        // call; the scale is reset after parenting so each one starts at 1 under that parent.
        GameObject flyToObj = Instantiate<GameObject>(this._flyToPosPrefab);
        flyToObj.transform.SetParent(Match3Board.flyaways.transform);
        flyToObj.transform.localScale = Vector3.one;
        FlyToPos flyToPos = flyToObj.GetComponent<FlyToPos>();
        // Adds the component when the prefab does not carry one, so a FlyToPos is always returned.
        if (flyToPos == null)
        {
            flyToPos = flyToObj.AddComponent<FlyToPos>();
        }
        return flyToPos;
    }

    public void ShowFlyToPos(FlyToPos.eType type,
                             float strength,
                             Vector3 fromPos,
                             Vector3 toPos,
                             eGemType gemType,
                             string text,
                             PlayerCard playerCard = null,
                             System.Action onArrive = null)
    {
        if (_flyToPoses.Count == 0)
        {
            _flyToPoses.Enqueue(CreateFlyToPos());
        }
        FlyToPos flyToPos = _flyToPoses.Dequeue();
        _activeFlyToIcons.Add(flyToPos);
        flyToPos.Init(type, strength, fromPos, toPos, gemType, text, playerCard, onArrive);
    }

    public void ShowFlyToPosForBuff(float strength, 
                                     int countdown,
                                     Vector3 fromPos, 
                                     Vector3 toPos, 
                                     PlayerCard playerCard)
    {
        if (_flyToPoses.Count == 0)
        {
            _flyToPoses.Enqueue(CreateFlyToPos());
        }
        FlyToPos flyToPos = _flyToPoses.Dequeue();
        _activeFlyToIcons.Add(flyToPos);

        // Zero counts as negative here: a strength of 0 gets the minus sign, which is then used as
        // a localization key.
        string strengthSign = strength > 0 ? "+" : "-";
        strengthSign = LocalizationUtil.GetString(strengthSign, null);
        flyToPos.InitForBuff(fromPos, toPos, strength, countdown, playerCard, strengthSign);
    }

    public void ShowFlyToPosForGemReplace(Vector3 fromPos, 
                                          Vector3 toPos, 
                                          Match3Gem gemToReplace, 
                                          eGemType gemType,
                                          eGemBonusType bonusType,
                                          int countdown = -1, 
                                          string text = "")
    {
        if (_flyToPoses.Count == 0)
        {
            _flyToPoses.Enqueue(CreateFlyToPos());
        }
        FlyToPos flyToPos = _flyToPoses.Dequeue();
        _activeFlyToIcons.Add(flyToPos);

        flyToPos.InitForGemReplace(fromPos, toPos, gemToReplace, gemType, bonusType, countdown, text);
    }

    public void ReturnFlyToPos(FlyToPos flyToPos)
    {
        flyToPos.gameObject.SetActive(false);
        // A duplicate return would put the same instance in the queue twice, so each shown
        // instance is returned once per use.
        _activeFlyToIcons.Remove(flyToPos);
        this._flyToPoses.Enqueue(flyToPos);
    }

    public int numTotalActiveFlyaways
    {
        get
        {
            return (_activeFlyToIcons.Count);
        }
    }

    public List<FlyToPos> activeFlyaways
    {
        get
        {
            // Returns the live list rather than a copy, so changes made by callers affect the busy
            // count.
            return _activeFlyToIcons;
        }
    }

    public bool isBusy
    {
        get
        {
            return numTotalActiveFlyaways > 0;
        }
    }

    public RectTransform rectTransform
    {
        get
        {
            if (_rectTransform == null)
            {
                _rectTransform = GetComponent<RectTransform>();
            }

            return _rectTransform;
        }
    }

}
