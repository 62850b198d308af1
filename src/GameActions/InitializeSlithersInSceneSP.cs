/*
 * Fills the scene with initialCount slithers at once on entry. Each one is instantiated from the
 * prefab, parented under the scene, and given a random skin from skinIds if the list is non-empty.
 * It is then placed at a random point in a disc, pointed in a random direction, and named from the
 * random name table.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace GameActions
{
    [ActionCategory("GameActions")]
    public class InitializeSlithersInSceneSP : FsmStateAction
    {
        public FsmInt initialCount;

        [ArrayEditor(VariableType.Int, "skinID", 0, 0, 65536)]
        public FsmArray skinIds;

        public FsmFloat radius;

        public FsmVector2 centerOffset;

        [ObjectType(typeof(SlitherSP))]
        public FsmGameObject slitherPrefab;

        public override void Reset()
        {
            initialCount = 20;
            skinIds = null;
            slitherPrefab = null;
            radius = 20f;
            centerOffset = new FsmVector2();
        }

        public override void OnEnter()
        {
            if (InGameSceneSP.Inst != null)
            {
                for (int i = 0; i < initialCount.Value; i++)
                {
                    GameObject obj = Object.Instantiate(slitherPrefab.Value);
                    Vector2 v = InGameSceneSP.Inst.m_Border.position;
                    Vector2 v2 = v + centerOffset.Value;
                    // Example: border at (0,0), centerOffset (5,0) and radius 20 give spawn points
                    // within 20 units of (5,0).
                    Vector2 position = v2 + Random.insideUnitCircle * radius.Value;
                    Vector3 v3 = Quaternion.AngleAxis(Random.Range(0f, 360f), Vector3.forward) * Vector3.right;
                    SlitherSP component = obj.GetComponent<SlitherSP>();
                    component.transform.SetParent(InGameSceneSP.Inst.transform, false);
                    if (skinIds.Length > 0)
                    {
                        // The int Random.Range excludes its upper bound, so the index stays below
                        // Length. The skin is set before Initialize runs.
                        component.Body.m_SkinID = (int)skinIds.Get(Random.Range(0, skinIds.Length));
                    }
                    component.Initialize(position, v3);
                    // Each slither's name is drawn independently, so names can repeat.
                    component.Name = LocalResources.RandomNameTable[Random.Range(0, LocalResources.RandomNameTable.Count)].Name;
                }
            }
            Finish();
        }
    }
}
