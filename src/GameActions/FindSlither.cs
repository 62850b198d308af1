/*
 * Puts a slither GameObject into store. It takes the player's snake when isPlayer is set,
 * otherwise a scene slither found by name and then by id. Null is stored when nothing matches.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace GameActions
{
    [ActionCategory("GameActions")]
    public class FindSlither : FsmStateAction
    {
        public FsmInt slitherId;

        public FsmString slitherName;

        public FsmBool isPlayer;

        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmGameObject store;

        public override void Reset()
        {
            slitherId = 0;
            slitherName = null;
            isPlayer = false;
            store = null;
        }

        public override void OnEnter()
        {
            Slither slither = null;
            if (isPlayer.Value)
            {
                if (PlayerController.Inst != null)
                {
                    slither = PlayerController.Inst.Snake;
                }
            }
            else if (InGameScene.Inst != null)
            {
                // An empty name skips the name lookup. A name that finds nothing still falls back
                // to the id.
                if (!string.IsNullOrEmpty(slitherName.Value))
                {
                    slither = InGameScene.Inst.FindSlither(slitherName.Value);
                }
                if (slither == null)
                {
                    // The int id is cast to uint, so a negative value becomes a large unsigned
                    // one.
                    slither = InGameScene.Inst.FindSlither((uint)slitherId.Value);
                }
            }
            store.Value = (slither != null) ? slither.gameObject : null;
            Finish();
        }
    }
}
