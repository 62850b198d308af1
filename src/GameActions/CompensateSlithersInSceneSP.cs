/*
 * Tops the scene up with at most one new slither per compensateInterval while it holds fewer than
 * compensateCount slithers. Each spawn point is random within a disc around the border centre.
 * IsPositionFit rejects points near the player. A rejected point just waits for the next interval,
 * because m_LastTime is already updated. The action never finishes and works only from OnUpdate.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;

namespace GameActions
{
    [ActionCategory("GameActions")]
    public class CompensateSlithersInSceneSP : FsmStateAction
    {
        public FsmFloat compensateInterval;

        public FsmInt compensateCount;

        [ArrayEditor(VariableType.Int, "skinID", 0, 0, 65536)]
        public FsmArray skinIds;

        public FsmFloat radiusFactor;

        public FsmFloat bestFitSpace;

        [ObjectType(typeof(SlitherSP))]
        public FsmGameObject slitherPrefab;

        private float m_LastTime;

        public override void Reset()
        {
            compensateInterval = 1f;
            compensateCount = 20;
            skinIds = null;
            slitherPrefab = null;
            radiusFactor = 0.6f;
            bestFitSpace = 4f;
        }

        public override void OnUpdate()
        {
            if (InGameSceneSP.Inst == null)
            {
                return;
            }
            if (Time.time - m_LastTime < compensateInterval.Value)
            {
                return;
            }
            m_LastTime = Time.time;
            List<Slither> slithers = InGameSceneSP.Inst.Slithers;
            if (slithers.Count < compensateCount.Value)
            {
                Vector2 v = InGameSceneSP.Inst.m_Border.position;
                // Disc radius is m_Radius times radiusFactor, so 50 × 0.6 gives points within 30
                // units of the centre.
                Vector2 vector = v + Random.insideUnitCircle * InGameSceneSP.Inst.m_Radius * radiusFactor.Value;
                if (!IsPositionFit(vector))
                {
                    return;
                }
                // Random unit heading in the XY plane, made by rotating Vector3.right about the Z
                // axis.
                Vector3 v2 = Quaternion.AngleAxis(Random.Range(0f, 360f), Vector3.forward) * Vector3.right;
                GameObject obj = Object.Instantiate(slitherPrefab.Value);
                SlitherSP component = obj.GetComponent<SlitherSP>();
                // Passing false keeps the prefab's local transform values under the new parent
                // instead of its world placement.
                component.transform.SetParent(InGameSceneSP.Inst.transform, false);
                // An empty skin list leaves the prefab's own skin. Otherwise a random entry is
                // used, and the int Random.Range never returns its upper bound.
                if (skinIds.Length > 0)
                {
                    component.Body.m_SkinID = (int)skinIds.Get(Random.Range(0, skinIds.Length));
                }
                component.Initialize(vector, v2);
                component.Name = LocalResources.RandomNameTable[Random.Range(0, LocalResources.RandomNameTable.Count)].Name;
            }
        }

        /// <summary>
        /// Without a player every point fits. Bounds.Expand grows the box size by bestFitSpace,
        /// half on each side, so the default 4 keeps a 2-unit gap around the player's bounding box.
        /// </summary>
        private bool IsPositionFit(Vector2 position)
        {
            if (PlayerController.Inst == null)
            {
                return true;
            }
            Bounds bounds = PlayerController.Inst.Body.BoundingBox;
            bounds.Expand(bestFitSpace.Value);
            return !bounds.Contains(position);
        }
    }
}
