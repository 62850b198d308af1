/*
 * Drives one entry in the skin store: UpdateInfo fills in name, ownership state, background, price
 * and expiry time, and renders a still preview of the skin into a render texture owned by this
 * entry. Highlight state lives in the attached UISelectableButton, and while highlighted, Update
 * renders an animated preview every frame. Buying first checks each currency against the price,
 * then hands the skin and a callback to the confirmation popup through static fields of
 * BuySkinConfirmUI.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoreSkinItem : MonoBehaviour
{
    public Text m_SkinName;
    public Image m_Background;
    public StoreItemCost m_CostNum;
    public GameObject m_ExpiredTime;
    public GameObject m_OwnedState;
    public GameObject m_UsingState;
    public GameObject m_BuyState;
    public GameObject m_Hightlight;
    public RawImage m_Preview;
    public UIPopup m_BuyConfirm;

    public Sprite m_OwnedBackground;
    public Sprite m_NotOwnedBackground;

    private GameMessages.SkinStoreItemInfo m_PreviewSkin;
    private float m_LastRefreshTime;
    private StoreSkinUI m_Library;
    private RenderTexture m_PreviewTarget;
    private int m_PreviewSkinId;
    private UISelectableButton m_SelectableButton;

    private void Awake()
    {
        Rect rect = m_Preview.rectTransform.rect;
        // Sized once from the preview rect at Awake, with a 16-bit depth buffer; later changes to
        // the rect's size don't resize it.
        m_PreviewTarget = new RenderTexture((int)rect.width, (int)rect.height, 16);
        m_Preview.texture = m_PreviewTarget;
        m_SelectableButton = GetComponent<UISelectableButton>();
    }

    private void OnDestroy()
    {
        // The preview target goes with its item; destroying a render texture releases it.
        Destroy(m_PreviewTarget);
    }

    private void Update()
    {
        bool isSkinOwned = m_OwnedState.activeSelf || m_UsingState.activeSelf;
        // Owned entries refresh the remaining time at most once per second; realtimeSinceStartup
        // is unaffected by Time.timeScale.
        if (isSkinOwned && Time.realtimeSinceStartup - m_LastRefreshTime > 1.0f)
        {
            UpdateExpiredTime();
        }
        // The highlighted entry re-renders each frame with animation on, while UpdatePreview
        // renders still frames.
        if (m_IsHighlight)
        {
            SkinPreview.Inst.SetAnimating(true);
            SkinPreview.Inst.Render(m_PreviewTarget, m_PreviewSkin.skinID);
        }
    }

    public void UpdateInfo(StoreSkinUI library, GameMessages.SkinStoreItemInfo skin)
    {
        // Entries are reused by StoreSkinUI, so all three state objects are switched off before
        // exactly one is turned back on.
        ResetState();

        m_Library = library;
        m_PreviewSkin = skin;

        SkinInfo skinData = LocalResources.SkinTable.Get(skin.skinID);
        m_SkinName.text = skinData.Name;
        // Using takes precedence over owned; both show the owned background.
        if (IsSkinUsing())
        {
            m_UsingState.SetActive(true);
            m_Background.sprite = m_OwnedBackground;
        }
        else if (IsSkinOwned())
        {
            m_OwnedState.SetActive(true);
            m_Background.sprite = m_OwnedBackground;
        }
        else
        {
            m_BuyState.SetActive(true);
            m_Background.sprite = m_NotOwnedBackground;
        }
        m_CostNum.SetCost(skin);
        UpdateExpiredTime();

        UpdatePreview();
    }

    void ResetState()
    {
        m_OwnedState.SetActive(false);
        m_UsingState.SetActive(false);
        m_BuyState.SetActive(false);
    }

    public void OnHighlight()
    {
        m_Library.SetHighlight(this);
    }

    /// <summary>
    /// A negative time left hides the countdown; zero or more shows it. The refresh time is stored
    /// in both cases, which paces the checks in Update.
    /// </summary>
    void UpdateExpiredTime()
    {
        int time = GetExpiredTimeLeft();
        if (time >= 0)
        {
            m_ExpiredTime.SetActive(true);
            m_ExpiredTime.GetComponentInChildren<UITimeText>().SetTime(time);
        }
        else
        {
            m_ExpiredTime.SetActive(false);
        }
        m_LastRefreshTime = Time.realtimeSinceStartup;
    }

    void UpdatePreview()
    {
        // Re-renders only when the skin ID differs from the last one rendered here, and then as a
        // still frame.
        if (m_PreviewSkinId != m_PreviewSkin.skinID)
        {
            m_PreviewSkinId = m_PreviewSkin.skinID;

            SkinPreview.Inst.SetAnimating(false);
            SkinPreview.Inst.Render(m_PreviewTarget, m_PreviewSkin.skinID);
        }
    }

    /// <summary>
    /// Prefers the expiry of the player's owned copy of the skin, falling back to the store entry's
    /// value when the skin isn't in the owned list.
    /// </summary>
    int GetExpiredTimeLeft()
    {
        GameMessages.SkinInfo[] ownedSkins = LocalPlayerDatabase.PlayerInfo.skinsOwned;
        for (int i = 0; i < ownedSkins.Length; i++)
        {
            if (ownedSkins[i].skinID == m_PreviewSkin.skinID)
            {
                return ownedSkins[i].expiredTime;
            }
        }
        return m_PreviewSkin.expiredTime;
    }

    public bool IsSkinOwned()
    {
        return LocalPlayerDatabase.IsSkinOwned(m_PreviewSkin.skinID);
    }

    public bool IsSkinUsing()
    {
        return LocalPlayerDatabase.PlayerInfo.currentSkin.skinID == m_PreviewSkin.skinID;
    }

    public void OnBuyClicked()
    {
        string NoEnoughTips = Localization.TipsNoEnoughMoney;

        // Checks coin, then diamond, then coupon, and reports only the first currency that falls
        // short.
        if (LocalPlayerDatabase.PlayerInfo.gold < m_PreviewSkin.costCoin)
        {
            UILobby.Current.ShowTips(string.Format(NoEnoughTips, Localization.Coin), 1);
        }
        else if (LocalPlayerDatabase.PlayerInfo.diamonds < m_PreviewSkin.costDiamond)
        {
            UILobby.Current.ShowTips(string.Format(NoEnoughTips, Localization.Diamond), 1);
        }
        else if (LocalPlayerDatabase.PlayerInfo.coupons < m_PreviewSkin.costCoupon)
        {
            UILobby.Current.ShowTips(string.Format(NoEnoughTips, Localization.Coupon), 1);
        }
        else
        {
            // The confirm screen gets the skin and the callback through static fields, set before
            // the popup opens; OnBuyConfirmed runs from that callback.
            BuySkinConfirmUI.Info = m_PreviewSkin;
            BuySkinConfirmUI.OnConfirmed = OnBuyConfirmed;
            UILobby.Current.Popup(m_BuyConfirm);
        }
    }

    public void OnUseClicked()
    {
        // Once the change is done, this entry takes the highlight, which un-highlights all others
        // through StoreSkinUI.SetHighlight.
        LocalPlayerDatabase.ChangeSkin(m_PreviewSkin.skinID, delegate
        {
            OnHighlight();
        });
    }

    void OnBuyConfirmed()
    {
        // The name is looked up before the purchase request; the success callback closes the popup
        // and shows it in the tip.
        string skinName = LocalResources.SkinTable.Get(m_PreviewSkin.skinID).Name;

        LocalPlayerDatabase.BuySkin(m_PreviewSkin.skinID, delegate
        {
            m_BuyConfirm.GoBack();
            UILobby.Current.ShowTips(string.Format(Localization.TipsBuySkinSucceed, skinName), 1);
        });
    }

    /// <summary>
    /// Reads and writes the selection of the UISelectableButton found in Awake.
    /// </summary>
    public bool m_IsHighlight
    {
        get { return m_SelectableButton.m_IsSelected; }
        set { m_SelectableButton.Select(value); }
    }
}
