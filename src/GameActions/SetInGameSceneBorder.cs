/*
 * Sets the InGameSceneSP border radius on entry, 50 by default, then finishes. Without a scene
 * instance it only finishes.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace GameActions
{
    [ActionCategory("GameActions")]
    public class SetInGameSceneBorder : FsmStateAction
    {
        public FsmFloat radius;

        public override void Reset()
        {
            radius = 50f;
        }

        public override void OnEnter()
        {
            if (InGameSceneSP.Inst != null)
            {
                InGameSceneSP.Inst.SetBorderRadius(radius.Value);
            }
            Finish();
        }
    }
}
