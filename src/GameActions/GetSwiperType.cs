/*
 * Stores the game settings' SwiperType enum as its integer value in an int variable, then
 * finishes.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace GameActions
{
    [ActionCategory("GameActions")]
    public class GetSwiperType : FsmStateAction
    {
        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmInt store;

        public override void OnEnter()
        {
            store.Value = (int)GameSettings.Inst.SwiperType;
            Finish();
        }
    }
}
