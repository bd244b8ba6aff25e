/*
 * Shows one leaderboard entry's rank, name and trophy count and reports taps with that entry.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardCell : MonoBehaviour {
	public Text _rankText;
	public Image _playerImage;
	public Text _playerText;
	public Text _trophyText;
	public Image _trophyImage;

	public delegate void DidSelectCellDelegate(LeaderboardItem item);
	
	public event DidSelectCellDelegate DidSelectCellListeners;

	private LeaderboardItem _item;

	public void InitLeaderboardCell(LeaderboardItem item)
	{
		_item = item;

		_rankText.text = item.Rank.ToString();
		_playerText.text = item.PlayerName;
		_trophyText.text = item.TrophieCount.ToString();
	}

	/// <summary>
	/// Passes the item from the last InitLeaderboardCell to listeners; does nothing when none are
	/// subscribed.
	/// </summary>
	public void DidSelectCell()
	{
		if (DidSelectCellListeners != null)
		{
			DidSelectCellListeners(_item);
		}
	}
}
