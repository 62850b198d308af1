// Stand-in for PlayMaker's runtime (HutongGames.PlayMaker.Fsm, FsmStateAction and the PlayMakerFSM
// component): a machine of named states, each with its actions, and transitions on event names;
// "FINISHED" fires when every action of the active state has finished. The host builds machines
// with PlayMakerFSM.AddState/AddTransition.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker
{
    public abstract class FsmStateAction
    {
        // A new action gets its defaults from Reset, as when it is added to a state in the editor.
        public FsmStateAction() { Reset(); }

        public Fsm Fsm { get; internal set; }
        public GameObject Owner => Fsm?.GameObject;
        public bool Enabled { get; set; } = true;
        public bool Finished { get; internal set; }

        public void Finish() { Finished = true; }

        public virtual void Reset() { }
        public virtual void OnEnter() { }
        public virtual void OnUpdate() { }
        public virtual void OnExit() { }

        // Like the editor's serializer, leaves no public variable field null.
        internal void FillVariables()
        {
            foreach (var f in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                bool isVar = typeof(NamedVariable).IsAssignableFrom(f.FieldType) || f.FieldType == typeof(FsmOwnerDefault);
                if (isVar && !f.FieldType.IsAbstract && f.GetValue(this) == null) f.SetValue(this, Activator.CreateInstance(f.FieldType));
            }
        }
    }

    public class Fsm
    {
        internal class State
        {
            public string Name;
            public FsmStateAction[] Actions;
            public readonly Dictionary<string, string> Transitions = new Dictionary<string, string>();
        }

        public const string FinishedEvent = "FINISHED";

        internal readonly Dictionary<string, State> States = new Dictionary<string, State>();
        internal string StartState;
        internal PlayMakerFSM Component;
        private State m_Active;
        private int m_Transitions, m_Depth;

        public GameObject GameObject => Component != null ? Component.gameObject : null;
        public string ActiveStateName => m_Active?.Name;

        public GameObject GetOwnerDefaultTarget(FsmOwnerDefault ownerDefault)
        {
            if (ownerDefault == null || ownerDefault.OwnerOption == OwnerDefaultOption.UseOwner) return GameObject;
            return ownerDefault.GameObject?.Value;
        }

        public void Event(FsmEvent fsmEvent)
        {
            if (fsmEvent != null) Send(fsmEvent.Name);
        }

        internal void Send(string eventName)
        {
            if (m_Active == null || eventName == null) return;
            if (m_Active.Transitions.TryGetValue(eventName, out var to)) GoTo(to);
        }

        internal void Start()
        {
            if (m_Active == null && StartState != null) GoTo(StartState);
        }

        internal void Update()
        {
            var s = m_Active;
            if (s == null) return;
            int mark = m_Transitions;
            foreach (var a in s.Actions)
            {
                if (!a.Enabled || a.Finished) continue;
                a.OnUpdate();
                if (m_Transitions != mark) return;
            }
            CheckFinished();
        }

        private void CheckFinished()
        {
            if (m_Active == null) return;
            foreach (var a in m_Active.Actions) if (a.Enabled && !a.Finished) return;
            Send(FinishedEvent);
        }

        private void GoTo(string name)
        {
            if (!States.TryGetValue(name, out var next)) { Debug.LogError("PlayMakerFSM: no state " + name); return; }
            // States that finish at once and loop back to each other would never end.
            if (m_Depth > 100) { Debug.LogError("PlayMakerFSM: transition loop at state " + name); return; }
            m_Depth++;
            try
            {
                m_Transitions++;
                var prev = m_Active;
                m_Active = null; // events sent while leaving are ignored
                if (prev != null) foreach (var a in prev.Actions) if (a.Enabled) a.OnExit();
                m_Active = next;
                int mark = m_Transitions;
                foreach (var a in next.Actions) a.Finished = false;
                foreach (var a in next.Actions)
                {
                    if (!a.Enabled) continue;
                    a.OnEnter();
                    if (m_Transitions != mark) return;
                }
                CheckFinished();
            }
            finally { m_Depth--; }
        }
    }
}

public class PlayMakerFSM : MonoBehaviour
{
    private Fsm m_Fsm;

    // Instantiate deep-copies this (engine stand-in fields are all copied), so a copy has its own actions and variables.
    public Fsm Fsm => m_Fsm ?? (m_Fsm = new Fsm { Component = this });

    public string ActiveStateName => Fsm.ActiveStateName;

    /// <summary>Host: adds a state with its actions (in order); the first state added is the start state.</summary>
    public PlayMakerFSM AddState(string name, params FsmStateAction[] actions)
    {
        var fsm = Fsm;
        foreach (var a in actions) { a.Fsm = fsm; a.FillVariables(); }
        fsm.States[name] = new Fsm.State { Name = name, Actions = actions };
        if (fsm.StartState == null) fsm.StartState = name;
        return this;
    }

    public PlayMakerFSM AddTransition(string from, string eventName, string to)
    {
        Fsm.States[from].Transitions[eventName] = to;
        return this;
    }

    public void SendEvent(string eventName) => Fsm.Send(eventName);

    private void Start() => Fsm.Start();

    private void Update() => Fsm.Update();
}
