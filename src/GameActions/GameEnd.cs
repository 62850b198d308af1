/*
 * Fires the scene's OnGameEnd event when an InGameScene instance exists, then finishes at once.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace GameActions
{
    [ActionCategory("GameActions")]
    public class GameEnd : FsmStateAction
    {
        public override void OnEnter()
        {
            if (InGameScene.Inst != null)
            {
                InGameScene.Inst.OnGameEnd.Invoke();
            }
            Finish();
        }
    }
}
