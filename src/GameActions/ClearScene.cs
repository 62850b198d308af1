/*
 * Removes all slithers, all beans, or both from the running game scene, as set by two flags, then
 * finishes at once. Nothing happens when no InGameScene instance exists.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace GameActions
{
    [ActionCategory("GameActions")]
    public class ClearScene : FsmStateAction
    {
        public FsmBool clearSlithers;

        public FsmBool clearBeans;

        /// <summary>
        /// Both flags default to true, so a newly added action clears the whole scene.
        /// </summary>
        public override void Reset()
        {
            clearSlithers = true;
            clearBeans = true;
        }

        public override void OnEnter()
        {
            if (InGameScene.Inst != null)
            {
                if (clearSlithers.Value)
                {
                    InGameScene.Inst.DestroyAllSlithers();
                }
                if (clearBeans.Value)
                {
                    InGameScene.Inst.DestroyAllBean();
                }
            }
            Finish();
        }
    }
}
