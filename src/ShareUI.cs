/*
 * Runs the share screen. On entry it shows or hides the share and exchange tabs from the stored
 * settings flags, starts two downloads for a shortened link and a QR code image of the same share
 * page, and subscribes to share info changes for the reward counters. The short link goes into the
 * field that OnCopy puts on the clipboard, and the QR image path feeds m_TwoDimension.
 * OnExchageReward sends exchange codes and shows one tip per reward type received. OnExitUI
 * removes the subscription added on entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ShareUI : UIEventListener
{
    public InputField m_ShareLink;
    public InputField m_ExchangeCodeLink;
    public RemoteTexture m_TwoDimension;
    public Text m_NowShareInfo;
    public Text m_AllShareInfo;
    public UITabButton m_ShareButton;
    public UITabButton m_ExchangeButton;
    public UITabPage m_TabPage;

    [Serializable]
    public class TwoDimensionData
    {
        public string qr_filepath;
        public string qr_data;
        public string new_descr;
        public int new_version;
        public TwoDimensionData() { }
    }

    [Serializable]
    public class TwoDimensionResponse
    {
        public string msg;
        public TwoDimensionData data;
        /// <summary>
        /// Starts at -1, so only a reply that sets status to 0 counts as success in
        /// DownloadTwoDimensionURL.
        /// </summary>
        public int status = -1;

        public TwoDimensionResponse() { }
    }

    public override void OnEnterUI()
    {
        // 分享
        m_ShareButton.gameObject.SetActive(LocalPlayerDatabase.Settings.enableSharing);
        // 兑换
        m_ExchangeButton.gameObject.SetActive(LocalPlayerDatabase.Settings.enableExchange);

        // Selecting the default tab here resets the page each time it opens.
        m_TabPage.SetSelectedTabIndex(m_TabPage.m_DefaultTabIndex);

        // Share page address passed to both the link-shortening and the QR services below.
        string url = "http://game.example/index.html?account=" + WWW.EscapeURL(LocalPlayerDatabase.PlayerInfo.publicInfo.accountName + "&role_id=" + LocalPlayerDatabase.LoginInfo.roleID);

        string shortenURL = "http://50r.cn/urls/add.text?url=" + url;

        string twoDimensionURL = "http://api.wwei.cn/wwei.html?data=" + url + "&apikey=YOUR_API_KEY&logo=http://files.example/logo.jpg";

        StartCoroutine(DownloadSortURL(shortenURL)); //获取短链接的请求连上服务器, 需要一定的延时.在此提前预取减少显示延时


        StartCoroutine(DownloadTwoDimensionURL(twoDimensionURL)); //获取二维码连接的请求连上服务器, 需要一定的延时.在此提前预取减少显示延时

        // Subscribing before the refresh lets the refreshed values reach ChangeShareInfo.
        LocalPlayerDatabase.OnShareInfoChanged += ChangeShareInfo;
        LocalPlayerDatabase.RefreshShareInfo();
    }

    public override void OnExitUI()
    {
        // Matches the subscription made in OnEnterUI, so a closed screen stops receiving updates.
        LocalPlayerDatabase.OnShareInfoChanged -= ChangeShareInfo;
    }

    void ChangeShareInfo()
    {
        // Shown as today's reward count over the total that can be earned, for example "2/5".
        string nowShareString = LocalPlayerDatabase.ShareInfo.todayGetShareReward +"/"+ LocalPlayerDatabase.ShareInfo.allCanGetShareReward;
        m_NowShareInfo.text = nowShareString;
        m_AllShareInfo.text = string.Format(Localization.CountFormat, LocalPlayerDatabase.ShareInfo.allGetShareReward);
    }

    public void OnCopy()
    {
        ClipboardTool.CopyToSystemClipboard(m_ShareLink.text);

        UILobby.Current.ShowTips(Localization.TipsShareLinkCopySuccess);
    }

    public void OnExchageReward()
    {
        string exchangeCode = m_ExchangeCodeLink.text;
        // An empty code only shows a tip and sends nothing.
        if (string.IsNullOrEmpty(exchangeCode))
        {
            UILobby.Current.ShowTips(Localization.TipsInvalidExchangeCode);
        }
        else
        {
            GameMessages.HttpRequestExchangeRewards request = new GameMessages.HttpRequestExchangeRewards();
            request.exchangeCode = exchangeCode;
            GameHttpManager.Inst.Send(request, (response) => {
                // Each reward kind with a positive amount gets its own tip, so a code that grants
                // coins and diamonds shows two tips; player info is refreshed in every case.
                if (response.rewardCoin > 0)
                {
                    UILobby.Current.ShowTips(string.Format(Localization.TipsExchangeRewardFormat, response.rewardCoin, Localization.Coin));
                }

                if (response.rewardDiamond > 0)
                {
                    UILobby.Current.ShowTips(string.Format(Localization.TipsExchangeRewardFormat, response.rewardDiamond, Localization.Diamond));
                }
                if (response.rewardCoupon > 0)
                {
                    UILobby.Current.ShowTips(string.Format(Localization.TipsExchangeRewardFormat, response.rewardCoupon, Localization.Coupon));
                }

                LocalPlayerDatabase.RefreshPlayerInfo();
            });
        }
    }

    IEnumerator DownloadTwoDimensionURL(string url)
    {
        using (WWW download = new WWW(url))
        {
            // Yielding the WWW waits for the download to finish before its fields are read.
            yield return download;

            // On error nothing changes, and the QR image stays as it was.
            if (string.IsNullOrEmpty(download.error))
            {
                TwoDimensionResponse response = download.text.ParseJson<TwoDimensionResponse>();
                if (response.status == 0)
                {
                    string qrURL = response.data.qr_filepath;
                    m_TwoDimension.SetTexture(qrURL);
                }
            }
        }
    }

    IEnumerator DownloadSortURL(string url)
    {
        using (WWW download = new WWW(url))
        {
            yield return download;

            if (string.IsNullOrEmpty(download.error))
            {
                // The shortener's reply body is the link itself; until it arrives, copying takes
                // whatever the field already holds.
                string sortURL = download.text;
                m_ShareLink.text = sortURL;
            }
        }
    }

}
