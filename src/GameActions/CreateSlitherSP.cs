/*
 * Spawns one slither from a prefab on state entry, pointing it along a random heading and placing
 * it behind center along that heading. The vectors can be taken in the player head's local frame.
 * It then stores the new object and finishes. Without an InGameSceneSP instance or a prefab,
 * nothing is spawned and store is left unchanged.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace GameActions
{
    [ActionCategory("GameActions")]
    public class CreateSlitherSP : FsmStateAction
    {
        public FsmVector2 center;

        public FsmFloat randomOffsetMin;

        public FsmFloat randomOffsetMax;

        public FsmFloat randomRotationMin;

        public FsmFloat randomRotationMax;

        public FsmBool playerRelative;

        public FsmString slitherName;

        [ObjectType(typeof(SlitherSP))]
        public FsmGameObject slitherPrefab;

        [UIHint(UIHint.Variable)]
        public FsmGameObject store;

        public override void Reset()
        {
            center = new FsmVector2();
            randomOffsetMin = 0f;
            randomOffsetMax = 0f;
            randomRotationMin = 0f;
            randomRotationMax = 0f;
            slitherPrefab = null;
            slitherName = null;
        }

        public override void OnEnter()
        {
            if (InGameSceneSP.Inst != null && slitherPrefab.Value != null)
            {
                GameObject gameObject = Object.Instantiate(slitherPrefab.Value);
                Vector2 vector = Quaternion.AngleAxis(Random.Range(randomRotationMin.Value, randomRotationMax.Value), Vector3.forward) * Vector3.right;
                // Position is center minus heading times a random offset, so the slither starts
                // behind center and faces it. Angle 0, offset 5 and center (0,0) give position
                // (-5,0) with heading (1,0).
                Vector2 vector2 = center.Value - vector * Random.Range(randomOffsetMin.Value, randomOffsetMax.Value);
                // In player-relative mode, the x and y of both vectors are read along the head's
                // right and up axes, with the head as origin. This branch reads
                // PlayerController.Inst directly.
                if (playerRelative.Value)
                {
                    Transform head = PlayerController.Inst.Body.m_Head;
                    vector2 = head.position + vector2.x * head.right + vector2.y * head.up;
                    vector = (vector.x * head.right + vector.y * head.up).normalized;
                }
                SlitherSP component = gameObject.GetComponent<SlitherSP>();
                component.transform.SetParent(InGameSceneSP.Inst.transform, false);
                // Initialize receives the final position and heading, after any player-relative
                // conversion.
                component.Initialize(vector2, vector);
                if (!string.IsNullOrEmpty(slitherName.Value))
                {
                    component.Name = slitherName.Value;
                }
                store.Value = gameObject;
            }
            Finish();
        }
    }
}
