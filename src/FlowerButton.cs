/*
 * Sends a flower to the player set through SetFlowerInfo, after checking the player's gold against
 * the configured coin cost. When the remembered auto-confirm flag from FlowerConfirmUI is set, it
 * sends at once and spawns a "-cost" marker under the button. Otherwise it opens the confirm popup
 * and hands SendFlower to it as the confirm callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class FlowerButton : MonoBehaviour
{
    public UIPopup m_FlowerConfirmUI;
    public Delegates.VoidCallback OnFlowerSent;
    public GameObject m_CoinCost;

    private uint flowerTargetID;
    private string flowerTargetName;

    public void Awake()
    {
        GetComponentInChildren<Button>().onClick.AddListener(OnClicked);
    }

    /// <summary>
    /// Must be called before the button is clicked. Until then the target ID stays 0 and the name
    /// stays null.
    /// </summary>
    public void SetFlowerInfo(uint roleID, string accountName)
    {
        flowerTargetID = roleID;
        flowerTargetName = accountName;
    }

    private void OnClicked()
    {
		if(LocalPlayerDatabase.PlayerInfo.gold<LocalPlayerDatabase.Settings.flowerCostCoin)
		{
			UILobby.Current.ShowTips(string.Format(Localization.TipsNoEnoughMoney,Localization.Coin), 1);
			return;
		}
        if(FlowerConfirmUI. IsFlowerAutoConfirm())
        {
            // Builds the floating cost label from the m_CoinCost prefab. With a cost of 5 the
            // label reads "-5".
            var go = Instantiate(m_CoinCost);
            go.transform.SetParent(this.transform,false);
            go.GetComponentInChildren<Text>().text = "-"+LocalPlayerDatabase.Settings.flowerCostCoin.ToString();
			
            SendFlower();
        }
		else
		{
            UILobby.Current.Popup(m_FlowerConfirmUI);
            // CurrentPopup is read right after Popup, so the callback lands on the confirm dialog
            // that was just opened.
            UILobby.Current.CurrentPopup().GetComponent<FlowerConfirmUI>().OnConfirmed=SendFlower;
		}
		
    }

    private void SendFlower()
    {
        LocalPlayerDatabase.SendFlower(flowerTargetID, () =>
        {
            UILobby.Current.ShowTips(string.Format(Localization.TipsFlowerSent, flowerTargetName), 1);
            if (OnFlowerSent != null) OnFlowerSent();
        });
    }
}
