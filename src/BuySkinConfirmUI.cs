/*
 * A confirm box for buying a skin, fed through static fields that a caller sets before showing it:
 * OnEnable fills in the name and cost from Info, and the button runs OnConfirmed.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuySkinConfirmUI : MonoBehaviour
{

    public Text m_SkinName;
    public StoreItemCost m_CostNum;

    /// <summary>
    /// Being static, these are shared by every instance and stay set until they are overwritten.
    /// </summary>
    public static GameMessages.SkinStoreItemInfo Info;
    public static Delegates.VoidCallback OnConfirmed;

    public void OnEnable()
    {
        if (Info != null)
        {
            m_SkinName.text = LocalResources.SkinTable.Get(Info.skinID).Name;
            m_CostNum.SetCost(Info);
        }
    }

    /// <summary>
    /// 点击购买时
    /// </summary>
    public void OnConfirmedClicked()
    {
        if (OnConfirmed != null)
        {
            OnConfirmed();
        }
    }
}
