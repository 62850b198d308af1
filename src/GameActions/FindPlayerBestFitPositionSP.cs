/*
 * Picks a spawn point for the player. From a base point it tries up to tryLimitCount random points
 * in ever wider circles, clamping each inside a shrunken border. It stops at the first point clear
 * of every slither's padded bounding box. The chosen point, or the last one tried if none was
 * clear, goes to store before the state finishes.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;

namespace GameActions
{
    [ActionCategory("GameActions")]
    public class FindPlayerBestFitPositionSP : FsmStateAction
    {
        public FsmVector2 optimalPosition;

        public FsmFloat randomOffset;

        public FsmFloat bestFitSpace;

        public FsmFloat safeBorderFactor;

        public FsmInt tryLimitCount;

        [UIHint(UIHint.Variable)]
        public FsmVector2 store;

        public override void Reset()
        {
            optimalPosition = new FsmVector2();
            randomOffset = 5f;
            bestFitSpace = 2f;
            safeBorderFactor = 0.8f;
            tryLimitCount = 5;
            store = null;
        }

        public override void OnEnter()
        {
            // The base is optimalPosition when the joystick has input and
            // PlayerControllerSP.MainAIPosition when it is empty.
            Vector2 vector = ((!PlayerControllerSP.JoystickEmpty) ? optimalPosition.Value : PlayerControllerSP.MainAIPosition);
            int num = 0;
            Vector2 vector2 = vector;
            List<Slither> slithers = InGameSceneSP.Inst.Slithers;
            while (num++ < tryLimitCount.Value)
            {
                // The search radius grows by bestFitSpace per attempt, so defaults 5 and 2 give
                // radii 5, 7, 9, 11 and 13. With tryLimitCount zero or less, the loop never runs
                // and the unclamped base is stored.
                vector2 = ConfineInBorder(vector + Random.insideUnitCircle * (randomOffset.Value + (float)(num - 1) * bestFitSpace.Value));
                if (IsPositionFit(vector2, slithers))
                {
                    break;
                }
            }
            store.Value = vector2;
            Finish();
        }

        private Vector2 ConfineInBorder(Vector2 position)
        {
            // The allowed distance is m_Radius times safeBorderFactor, and zero or less disables
            // clamping. With radius 50 and factor 0.8, a point 50 units out is pulled back to 40
            // on the same ray.
            float num = InGameSceneSP.Inst.m_Radius * safeBorderFactor.Value;
            if (num <= 0f)
            {
                return position;
            }
            Vector2 v = InGameSceneSP.Inst.m_Border.position;
            Vector2 vector = position - v;
            if (vector.magnitude > num)
            {
                return v + vector.normalized * num;
            }
            return position;
        }

        /// <summary>
        /// Each slither's box grows in size by bestFitSpace, half on each side, before the
        /// containment test.
        /// </summary>
        private bool IsPositionFit(Vector2 position, List<Slither> slithers)
        {
            for (int i = 0; i < slithers.Count; i++)
            {
                Bounds bounds = slithers[i].Body.BoundingBox;
                bounds.Expand(bestFitSpace.Value);
                if (bounds.Contains(position))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
