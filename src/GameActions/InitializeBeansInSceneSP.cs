/*
 * On entry, asks the scene for initialCount random beans with values between minVal and maxVal,
 * passing gaussianSigma through, then finishes. Does nothing without an InGameSceneSP instance.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace GameActions
{
    [ActionCategory("GameActions")]
    public class InitializeBeansInSceneSP : FsmStateAction
    {
        public FsmInt initialCount;

        public FsmFloat minVal;

        public FsmFloat maxVal;

        public FsmFloat gaussianSigma;

        public override void Reset()
        {
            initialCount = 2000;
            minVal = 0.2f;
            maxVal = 0.2f;
            gaussianSigma = 2f;
        }

        public override void OnEnter()
        {
            if (InGameSceneSP.Inst != null)
            {
                InGameSceneSP.Inst.GenerateRandomBeans(initialCount.Value, minVal.Value, maxVal.Value, gaussianSigma.Value);
            }
            Finish();
        }
    }
}
