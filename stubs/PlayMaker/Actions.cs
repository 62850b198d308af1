// Stand-in for PlayMaker's own basic actions that the host's machines use (HutongGames.PlayMaker.Actions:
// Wait, FloatCompare, SendEvent, SetPosition); the game's GameActions hold none of them.
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    /// <summary>Finishes after time seconds and sends finishEvent, if any.</summary>
    public class Wait : FsmStateAction
    {
        public FsmFloat time;
        public FsmEvent finishEvent;
        float m_Start;
        public override void Reset() { time = 1f; finishEvent = null; }
        public override void OnEnter() { m_Start = Time.time; }
        public override void OnUpdate()
        {
            if (Time.time - m_Start < time.Value)
                return;
            Finish();
            Fsm.Event(finishEvent);
        }
    }

    /// <summary>Sends lessThan, equal or greaterThan by comparing float1 with float2.</summary>
    public class FloatCompare : FsmStateAction
    {
        public FsmFloat float1, float2;
        public FsmEvent lessThan, equal, greaterThan;
        public bool everyFrame;
        public override void OnEnter() { Compare(); if (!everyFrame) Finish(); }
        public override void OnUpdate() { Compare(); }
        void Compare()
        {
            float d = float1.Value - float2.Value;
            Fsm.Event(d < 0 ? lessThan : d > 0 ? greaterThan : equal);
        }
    }

    /// <summary>Sends an event to another machine.</summary>
    public class SendEvent : FsmStateAction
    {
        public PlayMakerFSM target;
        public string eventName;
        public override void OnEnter() { if (target != null) target.SendEvent(eventName); Finish(); }
    }

    /// <summary>Moves a GameObject to a world position, every frame.</summary>
    public class SetPosition : FsmStateAction
    {
        public FsmGameObject gameObject;
        public FsmVector3 vector;
        public override void OnUpdate() { if (gameObject.Value != null) gameObject.Value.transform.position = vector.Value; }
    }
}
