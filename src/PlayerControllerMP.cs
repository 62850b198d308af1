/*
 * Streams local input to the server. Turn and accelerate states are resent whenever m_SendInterval
 * of game time has passed, and immediate changes are sent at once, which restarts that interval.
 * Outside team mode it tests its own head against the border and other bodies every frame and
 * reports its death. Witness mode skips all sending and checks.
 */
using GameMessages;
using UnityEngine;

public class PlayerControllerMP : PlayerController
{
    public float m_SendInterval = 0.1f;
    
    float mSendTurnTime;
    float mSendAccelerateTime;
    bool mDead;

    void Update()
    {
        base.Update();
        if (GameRuntimeMP.WitnessMode)
        {
            return;
        }
        if (InGameSceneMP.Inst.GameTime - mSendTurnTime > m_SendInterval)
        { 
            SendTurn(GetTargetDirection());
        }
        if (InGameSceneMP.Inst.GameTime - mSendAccelerateTime > m_SendInterval)
        { 
            SendAccelrate(GetAccelarating());
        }
        if (!GameRuntimeMP.TeamMode)
        {
            CheckDie();
        }
    }

    /// <summary>
    /// The border is checked first and reports killer 0, the same value OverlapAnyOtherSlitherBody
    /// returns for no hit. mDead stops a second report.
    /// </summary>
    void CheckDie()
    {
        if (!mDead)
        {
            var body = Body;
            if (InGameSceneMP.Inst.OverlapBorder(body, 0))
            {
                Die(0);
            }
            else
            {
                uint dieID = InGameSceneMP.Inst.OverlapAnyOtherSlitherBody(body, 0);
                if (dieID != 0)
                {
                    Die(dieID);
                }
            }
        }
    }

    void Die(uint killerID)
    {
        var cmd = new CmdDie();
        cmd.killer = killerID;
        GameNetManager.Inst.Send(cmd);
        Body.Die();
        mDead = true;
        Debug.Log("Die");
    }

    void SendTurn(Vector2 dir)
    {
        var cmd = new CmdTurn();
        cmd.targetDir = dir;
        GameNetManager.Inst.Send(cmd);
        mSendTurnTime = InGameSceneMP.Inst.GameTime;
    }

    void SendAccelrate(bool start)
    {
        var cmd = new CmdAccelarate();
        cmd.start = start;
        GameNetManager.Inst.Send(cmd);
        mSendAccelerateTime = InGameSceneMP.Inst.GameTime;
    }

    public override void SetAccelarating(bool a)
    {
        // Only an actual change is sent, so repeated calls with the same state produce no message.
        if (GetAccelarating() != a)
        {
            SendAccelrate(a);
            base.SetAccelarating(a);
        } 
    }

    public override void SetTargetDirection(Vector2 direction, bool immediate)
    {
        if (immediate)
        { 
            SendTurn(direction);
        }
        base.SetTargetDirection(direction, immediate);
    }
}
