/*
 * Makes an AI slither wander. Each time a random interval has elapsed, it sends a new heading: the
 * current head direction rotated by a random angle within ±directionAngleRange. It finishes once
 * the body is dying.
 */
using System;
using UnityEngine;
using HutongGames.PlayMaker;

namespace GameActions
{
	[ActionCategory("GameActions")]
	public class SlitherAIWander : FsmStateAction
	{
		[RequiredField]
		[CheckForComponent(typeof(SlitherController))]
		public FsmOwnerDefault gameObject;
		
		public FsmFloat directionAngleRange;
		public FsmFloat intervalMin;
		public FsmFloat intervalMax;
		
		SlitherController m_Controller;
		
		/// <summary>
		/// Both fields start at 0 and keep their values across state entries. On re-entry, a new
		/// heading waits until the last interval has run out.
		/// </summary>
		float m_LastThinkTime;
		float m_ThinkInterval;
		
		public override void Reset()
		{
			gameObject = null;
			directionAngleRange = 360;
			intervalMin = 0.5f;
			intervalMax = 2f;
		}
		
		public override void OnEnter()
		{
			var go = Fsm.GetOwnerDefaultTarget(gameObject);
			if (go != null)
			{
				m_Controller = go.GetComponent<SlitherController>();
			}
			
			DoWander();
		}
		
		public override void OnUpdate()
		{
			DoWander();
		}
		
		void DoWander()
		{
			if (m_Controller == null)
			{
				return;
			}
			
			if (m_Controller.Body.Dying)
			{
				Finish();
				return;
			}
			
			if (Time.time - m_LastThinkTime > m_ThinkInterval)
			{
				var currentDirection = m_Controller.Body.m_Head.up;
				// The default range of ±360° allows any heading.
				var trackDirection = Quaternion.AngleAxis(UnityEngine.Random.Range(-directionAngleRange.Value, directionAngleRange.Value), Vector3.forward) * currentDirection;
				m_Controller.SetTargetDirection(trackDirection, false);
				
				UpdateThinkInterval();
				
				m_LastThinkTime = Time.time;
			}
		}

		void UpdateThinkInterval()
		{
			// Float Random.Range includes both ends, so the defaults give 0.5–2 s between turns.
			m_ThinkInterval = UnityEngine.Random.Range(intervalMin.Value, intervalMax.Value);
		}
	}
}
