/*
 * Passes a ShapeSampler to the scene so it lays out beans from that shape, along with the value
 * range and player-relative flag. Finishes at once.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace GameActions
{
    [ActionCategory("GameActions")]
    public class GenerateBeansFromShapeSP : FsmStateAction
    {
        public FsmFloat minVal;

        public FsmFloat maxVal;

        public FsmBool playerRelative;

        [ObjectType(typeof(ShapeSampler))]
        [RequiredField]
        public FsmObject shape;

        public override void Reset()
        {
            minVal = 0.2f;
            maxVal = 0.3f;
            shape = null;
        }

        public override void OnEnter()
        {
            if (InGameSceneSP.Inst != null)
            {
                // The as cast gives null for an object of another type, and then no beans are
                // generated.
                ShapeSampler shapeSampler = shape.Value as ShapeSampler;
                if (shapeSampler != null)
                {
                    InGameSceneSP.Inst.GenerateBeansFromShape(shapeSampler, minVal.Value, maxVal.Value, playerRelative.Value);
                }
            }
            Finish();
        }
    }
}
