/*
 * Shows one price for a store skin, picking the first nonzero cost among coin, diamond and coupon
 * and switching the icon state to match.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoreItemCost : MonoBehaviour
{
    public StoreItemCost()
    {
    }

    public void SetCost(GameMessages.SkinStoreItemInfo info)
    {
        Text text = GetComponentInChildren<Text>();
        UIStateImage image = GetComponentInChildren<UIStateImage>();
        const int CostCoinState = 0;
        const int CostDiamondState = 1;
        const int CostCouponState = 2;
        // If all three costs are zero, neither the text nor the icon is changed, so they keep what
        // they showed before.
        if (info.costCoin > 0)
        {
            text.text = info.costCoin.ToString();
            image.state = CostCoinState;
        }
        else if (info.costDiamond > 0)
        {
            text.text = info.costDiamond.ToString();
            image.state = CostDiamondState;
        }
        else if (info.costCoupon > 0)
        {
            text.text = info.costCoupon.ToString();
            image.state = CostCouponState;
        }
    }
}
