/*
 * Network-driven slither. Head syncs store the latest SlitherHeadInfo and push size, head, speed,
 * skin and accelerating to the body, and body syncs replace its points. The stat properties read
 * the stored head info and return 0 before the first head sync.
 */
using UnityEngine;
using GameMessages;

public class SlitherMP : Slither
{
    SlitherHeadInfo mHeadInfo;

    void Awake()
    {
        base.Awake();
    }

    public void Sync(SlitherHeadInfo info)
    {
        // An unknown skin id is replaced on the incoming info object itself, so the stored head
        // info carries the fallback id of the first skin table row.
        if (LocalResources.SkinTable.Find(info.skinID) == null)
            info.skinID = LocalResources.SkinTable[0].Id;
        mHeadInfo = info;
        m_Body.SetHead(info.width, info.length, info.head, info.speed, info.skinID, info.accelarating);
    }

    public void Sync(SlitherBodyInfo info)
    {
        m_Body.SetBody(info.points);
    }

    public override float Radius { get { return mHeadInfo != null ? mHeadInfo.width : 0; } }
    public override float Length { get { return mHeadInfo != null ? mHeadInfo.length : 0; } }
    public override float Score { get { return mHeadInfo != null ? mHeadInfo.score : 0; } }
    public override int Rank { get { return mHeadInfo != null ? mHeadInfo.playerRank : 0; } }   
    public override int KillCount { get { return mHeadInfo != null ? mHeadInfo.continueKillCount : 0; } }
    public override int TotalKill { get { return mHeadInfo != null ? mHeadInfo.totalKillCount : 0; } }
    public override uint ID { get { return mHeadInfo != null ? mHeadInfo.id : 0; } }
}
