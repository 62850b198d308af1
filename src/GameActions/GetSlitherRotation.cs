/*
 * Reads a slither head's rotation as Euler angles into a Vector3 variable, on entry and, when
 * everyFrame is set, each frame after.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace GameActions
{
    [ActionCategory("GameActions")]
    public class GetSlitherRotation : FsmStateAction
    {
        [RequiredField]
        public FsmGameObject slither;

        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmVector3 store;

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
            DoGetRotation();
            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoGetRotation();
        }

        /// <summary>
        /// Nothing is written while target is null, so store keeps its previous value.
        /// </summary>
        private void DoGetRotation()
        {
            if (target != null)
            {
                // Unity reports eulerAngles in degrees, each component in the 0 to 360 range.
                store.Value = target.Body.m_Head.rotation.eulerAngles;
            }
        }
    }
}
