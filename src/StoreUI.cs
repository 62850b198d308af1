/*
 * Shows the player's coin, diamond and coupon balances, filling them once at Start and again on
 * every player-info change until destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoreUI : MonoBehaviour
{
    public Text m_CoinText;
    public Text m_DiamondText;
    public Text m_CouponText;

    void Start()
    {
        LocalPlayerDatabase.OnPlayerInfoChanged += OnPlayerInfoChanged;
        OnPlayerInfoChanged();
    }

    private void OnDestroy()
    {
        LocalPlayerDatabase.OnPlayerInfoChanged -= OnPlayerInfoChanged;
    }

    void OnPlayerInfoChanged()
    {
        GameMessages.HttpResponsePlayerInfo playerInfo = LocalPlayerDatabase.PlayerInfo;
        // Before player info has loaded, all three balances show 0.
        if (playerInfo != null)
        {
            m_CoinText.text = playerInfo.gold.ToString();
            m_DiamondText.text = playerInfo.diamonds.ToString();
            m_CouponText.text = playerInfo.coupons.ToString();
        }
        else
        {
            m_CoinText.text = "0";
            m_DiamondText.text = "0";
            m_CouponText.text = "0";
        }
    }
}
