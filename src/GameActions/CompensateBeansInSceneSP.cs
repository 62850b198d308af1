/*
 * Every compensateInterval seconds, drops extra beans near each slither whose score is below a
 * threshold. The beans go on the border-centre side of its head. The action never calls Finish, so
 * it keeps running in OnUpdate while its state is active. m_LastTime holds the time of the last
 * batch and gates the next one.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;

namespace GameActions
{
    [ActionCategory("GameActions")]
    public class CompensateBeansInSceneSP : FsmStateAction
    {
        public FsmFloat compensateInterval;

        public FsmFloat compensateSlitherScore;

        public FsmFloat compensateRange;

        public FsmFloat minVal;

        public FsmFloat maxVal;

        public FsmInt count;

        private float m_LastTime;

        public override void Reset()
        {
            compensateInterval = 2f;
            compensateSlitherScore = 50f;
            compensateRange = 3f;
            minVal = 0.2f;
            maxVal = 0.2f;
            count = 2;
        }

        public override void OnUpdate()
        {
            if (InGameSceneSP.Inst == null)
            {
                return;
            }
            // m_LastTime starts at zero, so the first batch comes once Time.time reaches the
            // interval.
            if (Time.time - m_LastTime < compensateInterval.Value)
            {
                return;
            }
            m_LastTime = Time.time;
            List<Slither> slithers = InGameSceneSP.Inst.Slithers;
            for (int i = 0; i < slithers.Count; i++)
            {
                if (slithers[i].Score < compensateSlitherScore.Value)
                {
                    Vector2 vector = slithers[i].Body.m_Head.position;
                    // Unit vector from the border centre to the head. Unity returns a zero vector
                    // when the head sits on the centre, and the beans then scatter around the head
                    // itself.
                    Vector2 vector2 = (vector - (Vector2)InGameSceneSP.Inst.m_Border.position).normalized;
                    for (int j = 0; j < count.Value; j++)
                    {
                        // Example: head (10,0), border centre (0,0) and range 3 give direction
                        // (1,0), so each bean lands in a disc of radius 3 around (7,0), range
                        // units inward from the head.
                        Vector2 position = vector - (vector2 - Random.insideUnitCircle) * compensateRange.Value;
                        // With the default minVal and maxVal both 0.2, every bean gets value 0.2.
                        float value = Random.Range(minVal.Value, maxVal.Value);
                        InGameSceneSP.Inst.GenerateBean(position, value);
                    }
                }
            }
        }
    }
}
