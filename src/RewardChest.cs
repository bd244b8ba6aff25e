using System.Collections.Generic;


[System.Serializable]
public class RewardChest {

  //TYPE ID MATCHES UP TO A CHEST IN THE PLAYER INFO
  public int  _typeId;
  /// <summary>
  /// Holds the rewards this chest grants; the list starts empty rather than null.
  /// </summary>
  public List<Reward> _rewards = new List<Reward> ();

}
