/*
 * Component holding a PlayerInfo position type and a FePlayerCard reference as serialized fields.
 */
using UnityEngine;

public class OpponentPlayerTeamPos : MonoBehaviour
{
    public PlayerInfo.ePosType PosType;
    public FePlayerCard FePlayerCard;
}
