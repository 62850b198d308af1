/*
 * Copies a slither's head position into a Vector2 variable, once on entry or every frame while
 * everyFrame is set.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace GameActions
{
    [ActionCategory("GameActions")]
    public class GetSlitherPosition : FsmStateAction
    {
        [RequiredField]
        public FsmGameObject slither;

        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmVector2 store;

        public bool everyFrame;

        private Slither target;

        public override void Reset()
        {
            slither = null;
            store = null;
            everyFrame = true;
        }

        /// <summary>
        /// The Slither component is found only here, so changing the slither variable mid-state has
        /// no effect until the state is entered again.
        /// </summary>
        public override void OnEnter()
        {
            target = null;
            if (slither.Value != null)
            {
                target = slither.Value.GetComponent<Slither>();
            }
            DoGetPosition();
            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoGetPosition();
        }

        private void DoGetPosition()
        {
            if (target != null)
            {
                // The Vector3 head position narrows to Vector2, dropping z. Without a Slither
                // component, store is left alone.
                store.Value = target.Body.m_Head.position;
            }
        }
    }
}
