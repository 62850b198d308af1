/*
 * Writes the scene's RemainingTime into a float variable on entry. Since everyFrame defaults to
 * true, it keeps updating each frame until the state exits.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace GameActions
{
    [ActionCategory("GameActions")]
    public class GetTimeLeft : FsmStateAction
    {
        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmFloat store;

        public bool everyFrame;

        public override void Reset()
        {
            store = null;
            everyFrame = true;
        }

        public override void OnEnter()
        {
            store.Value = InGameScene.Inst.RemainingTime;
            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            store.Value = InGameScene.Inst.RemainingTime;
        }
    }
}
