/*
 * Writes whether a guide step is complete into a bool variable, once by default or every frame
 * when everyFrame is set.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace GameActions
{
    [ActionCategory("GameActions")]
    public class IsGuideComplete : FsmStateAction
    {
        public int guideID;

        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmBool store;

        public bool everyFrame;

        public override void Reset()
        {
            guideID = 0;
            store = null;
            everyFrame = false;
        }

        public override void OnEnter()
        {
            store.Value = LocalPlayerDatabase.IsGuideComplete(guideID);
            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            store.Value = LocalPlayerDatabase.IsGuideComplete(guideID);
        }
    }
}
