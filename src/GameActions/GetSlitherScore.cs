/*
 * Copies a slither's Score into a float variable, once on entry or every frame while everyFrame is
 * set, so the FSM can react to score changes.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace GameActions
{
    [ActionCategory("GameActions")]
    public class GetSlitherScore : FsmStateAction
    {
        [RequiredField]
        public FsmGameObject slither;

        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmFloat store;

        public bool everyFrame;

        private Slither target;

        public override void Reset()
        {
            slither = null;
            store = null;
            everyFrame = true;
        }

        public override void OnEnter()
        {
            if (slither.Value != null)
            {
                target = slither.Value.GetComponent<Slither>();
            }
            // The first read happens on entry, so store is valid before the first OnUpdate.
            DoGetScore();
            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoGetScore();
        }

        private void DoGetScore()
        {
            if (target != null)
            {
                store.Value = target.Score;
            }
        }
    }
}
