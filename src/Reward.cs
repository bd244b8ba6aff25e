[System.Serializable]
public class Reward {
  public enum eRewardType
  {
    Chest, Card, Coin, Gem, Consumable, Xp
  }

  public eRewardType _type = eRewardType.Card;
  public int rewardValue;

  //THIS IS A FUNCTION TO CLONE THIS REWARD
  public Reward Clone()
  {
    // The clone is shallow, and since every field is a value type each copy is separate.
    return (Reward)this.MemberwiseClone();
  }

}
