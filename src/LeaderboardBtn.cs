/*
 * Shows the top bar while the button is held and hides it on release or when the button is
 * disabled, unless the match is over. Each handler returns early when the room manager or top bar
 * is missing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class LeaderboardBtn : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {

	public void OnPointerDown(PointerEventData eventData)
	{
		if (!NetworkRoomManager.Instance || !TopBar.Instance)
		{
			return;
		}
		TopBar.Instance.Show();
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if (!NetworkRoomManager.Instance || !TopBar.Instance)
		{
			return;
		}
		TopBar.Instance.Hide();
	}

	void OnDisable()
	{
		if (!NetworkRoomManager.Instance || !TopBar.Instance || NetworkManager.matchOver)
		{
			return;
		}
		TopBar.Instance.Hide();
	}
}
