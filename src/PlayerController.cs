/*
 * Base for the local player's controller. It registers itself as Inst, forces its body to render
 * and starts with a black screen. Update fades the screen in once the body has at least two server
 * points; on the first frame the body is dying, it sends the FSM die event and runs OnDie, which
 * invokes OnPlayerDead.
 */
using UnityEngine;
using DG.Tweening;

public abstract class PlayerController : SlitherController
{
    static public Delegates.VoidCallback OnPlayerDead;
    static public PlayerController Inst;

    public string m_FsmDieEventName = "PLAYER DIE";
    bool spawned;
    bool dead;

    protected virtual void Awake()
    {
        base.Awake();
        Inst = this;
        Body.ForceRender = true;
        spawned = false;
        dead = false;
        InGameUI.Inst.SetBlack();
    }
    
    protected void Update()
    {
        if (!spawned && Body.ServerPoints != null && Body.ServerPoints.Length > 1)
        {
            InGameUI.Inst.FadeScreen();
            spawned = true;
        }

        if (!dead && Body.Dying)
        {
            PlayMakerFSM inGameFSM = InGameScene.Inst.GetComponent<PlayMakerFSM>();
            if (inGameFSM != null)
            {
                inGameFSM.SendEvent(m_FsmDieEventName);
            }
            OnDie();
            dead = true;
        }
        base.Update();
    }

    protected virtual void OnDie()
    {
        if (OnPlayerDead != null)
            OnPlayerDead();
    }
}
