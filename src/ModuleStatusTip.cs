/*
 * Shows new-fan and new-flower tips in the lobby. One second after each enable, it asks the server
 * for module statuses. Each returned status opens the matching tip when its count differs from the
 * last one shown. Fans use module 1 and flowers use module 2; other modules are ignored. A new
 * count also refreshes the relation data in LocalPlayerDatabase. The tips stay open until their
 * close handlers run.
 */
using GameMessages;
using UnityEngine;
using UnityEngine.UI;

public class ModuleStatusTip : MonoBehaviour
{
    public GameObject m_FansTipContainer;

    public Text m_FansTipText;
    //新粉丝数量

    public GameObject m_FlowerTipContainer;

    public Text m_FlowerTipText;
    //上次显示的粉丝数量
    private int lastNewFansCount;
    //上次显示的鲜花数量
    private int lastNewFlowersCount;

    private void Start()
    {
        m_FansTipContainer.SetActive(false);
        m_FlowerTipContainer.SetActive(false);
    }

    void RequestModuleStatus()
    {
        //登录签到等后发送
        if (GameHttpManager.Inst != null)
        {
       
            var req = new HttpRequestModuleStatus();
            GameHttpManager.Inst.Send<HttpResponseModuleStatus>(req, OnHttpRequestModuleStatus);
           
        }
    }

    private void OnEnable()
    {
        // The request is delayed one second and made once per enable, invoked by method name.
        // Resetting both counts to 0 means a first response with a zero count shows nothing, while
        // any other count shows its tip.
        Invoke("RequestModuleStatus",1f);
        GameRuntimeMP.NewFansNotificationState = null;
        lastNewFansCount = 0;
        lastNewFlowersCount = 0;
    }

    //消息数量的http回调
    private void OnHttpRequestModuleStatus(HttpResponseModuleStatus result)
    {
        //模块id的数组
        int[] modules = result.module;
        //模块状态（新粉丝，新鲜花）
        int[] status = result.status;
        // A response whose module and status arrays differ in length is ignored as a whole.
        if (modules.Length == status.Length)
        {
            for (int i = 0; i < modules.Length; i++)
            {
                switch (modules[i])
                {
                    case 1:
                        ShowNewFansTips(status[i]);
                        Debug.Log("OnHttpRequestModuleStatus:FANS");
                        break;
                    case 2:
                        ShowNewFlowersTips(status[i]);
                        Debug.Log("OnHttpRequestModuleStatus:FLOWERS");
                        break;
                }
            }
        }
    }

    /// <summary>
    /// 显示新粉丝提示
    /// </summary>
    void ShowNewFansTips(int count)
    {
        //如果粉丝数量和上一个缓存中的不一样
        if (count != lastNewFansCount)
        {
            // The fan count is also published to GameRuntimeMP.NewFansNotificationState, which
            // OnEnable resets to null.
            LocalPlayerDatabase.RefreshRelationCount();
            LocalPlayerDatabase.RefreshFollowList();
            lastNewFansCount = count;
            //刷新显示
            m_FansTipText.text = string.Format(Localization.NewFansFormat, count);
            //打开显示
            m_FansTipContainer.SetActive(true);
            GameRuntimeMP.NewFansNotificationState = ArrayUtility.Create(count, true);

        }
    }

    void ShowNewFlowersTips(int count)
    {

        // Repeating the same count does not reopen a tip that was closed. Only a changed count or
        // a new enable does.
        if (count != lastNewFlowersCount)
        {
            LocalPlayerDatabase.RefreshRelationCount();
            lastNewFlowersCount = count;
            m_FlowerTipText.text = string.Format(Localization.NewFlowersFormat, count);
            //打开显示
            m_FlowerTipContainer.SetActive(true);
        }

    }

    /// <summary>
    /// Closing does not reset lastNewFansCount, so the same count will not bring the tip back.
    /// </summary>
    public void CloseFansTip()
    {
        m_FansTipContainer.SetActive(false);
    }

    public void CloseFlowerTip()
    {

        m_FlowerTipContainer.SetActive(false);
    }
}
