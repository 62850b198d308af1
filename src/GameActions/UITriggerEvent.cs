/*
 * Turns pointer callbacks from a UI object into FSM events while the state is active. OnEnter
 * subscribes five handlers to the object's EventTriggerListener, and OnExit removes the same five.
 * Each handler sends its matching event. OnEnter never calls Finish, so the action stays active
 * until the state exits.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using HutongGames.PlayMaker;

namespace GameActions
{
	[ActionCategory("GameActions")]
	public class UITriggerEvent : FsmStateAction
	{
		[RequiredField]
		[CheckForComponent(typeof(UIBehaviour))]
		public FsmGameObject gameObject;

		public FsmEvent onPointerDown;
		public FsmEvent onPointerUp;
		public FsmEvent onPointerEnter;
		public FsmEvent onPointerExit;
		public FsmEvent onPointerClick;
		
		/// <summary>
		/// Cached so that OnExit unsubscribes from the same listener that OnEnter used, even if the
		/// gameObject variable changes in between.
		/// </summary>
		EventTriggerListener m_EventTriggerListener;
		
		public override void Reset()
		{
			gameObject = null;
			onPointerDown = null;
		}

		public override void OnEnter()
		{
			GameObject go = gameObject.Value;
			if (go != null)
			{
				m_EventTriggerListener = EventTriggerListener.Get(go);
				m_EventTriggerListener.onDown += OnPointerDown;
				m_EventTriggerListener.onClick += OnPointerClick;
				m_EventTriggerListener.onUp += OnPointerUp;
				m_EventTriggerListener.onEnter += OnPointerEnter;
				m_EventTriggerListener.onExit += OnPointerExit;
			}
		}
		
		public override void OnExit()
		{
			// Null when the target was null at entry, so there is nothing to unsubscribe.
			if (m_EventTriggerListener != null)
			{
				m_EventTriggerListener.onDown -= OnPointerDown;
				m_EventTriggerListener.onClick -= OnPointerClick;
				m_EventTriggerListener.onUp -= OnPointerUp;
				m_EventTriggerListener.onEnter -= OnPointerEnter;
				m_EventTriggerListener.onExit -= OnPointerExit;
			}
			
			base.OnExit();
		}
		
		void OnPointerDown()
		{
			Fsm.Event(onPointerDown);
		}

		void OnPointerUp()
		{
			Fsm.Event(onPointerUp);
		}
		
		void OnPointerEnter()
		{
			Fsm.Event(onPointerEnter);
		}
		
		void OnPointerExit()
		{
			Fsm.Event(onPointerExit);
		}
		
		void OnPointerClick()
		{
			Fsm.Event(onPointerClick);
		}
	}
}
