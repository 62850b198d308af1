/*
 * Makes an AI slither weave. On entry it tweens a steering vector back and forth between the head
 * direction rotated by the left angle and by the right angle. Every update sends the current
 * vector to the controller, until the body is dying. The tween runs until the state exits.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using DG.Tweening;

namespace GameActions
{
	[ActionCategory("GameActions")]
	public class SlitherAISlithering : FsmStateAction
	{
		[RequiredField]
		[CheckForComponent(typeof(SlitherController))]
		public FsmOwnerDefault gameObject;
		
		public FsmFloat directionAngleLeft;
		public FsmFloat directionAngleRight;
		
		public FsmFloat duration;
		
		SlitherController m_Controller;

		/// <summary>
		/// A direction vector, not an angle; the tween writes it and DoSlithering reads it.
		/// </summary>
		private Vector2 m_CurrentAngle;

		private Tween m_Tween;

		public override void Reset()
		{
			gameObject = null;
			directionAngleLeft = 30f;
			directionAngleRight = -30f;
			duration = 0.5f;
		}
		
		public override void OnEnter()
		{
			var go = Fsm.GetOwnerDefaultTarget(gameObject);
			if (go != null)
			{
				m_Controller = go.GetComponent<SlitherController>();

				// Both bounds are fixed from the heading at state entry, so the sweep does not
				// follow later turns.
				var currentDirection = m_Controller.Body.m_Head.up;
				Vector2 dleft = Quaternion.AngleAxis(directionAngleLeft.Value, Vector3.forward) * currentDirection;
				Vector2 dright = Quaternion.AngleAxis(directionAngleRight.Value, Vector3.forward) * currentDirection;

				m_CurrentAngle = dleft;
				
				// Yoyo with endless loops sweeps the steering vector between the two bounds; the
				// defaults swing from 30° left to 30° right every 0.5 s, until the state exits.
				m_Tween = DOTween.To(()=> m_CurrentAngle, x=> m_CurrentAngle = x, dright, duration.Value).SetLoops(-1, LoopType.Yoyo);
			}

			DoSlithering();
		}
		
		public override void OnUpdate()
		{
			DoSlithering();
		}

		public override void OnExit()
		{
			// Stops the endless tween so it no longer writes m_CurrentAngle after the state ends.
			m_Tween.Kill();
		}
		
		void DoSlithering()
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
			
			m_Controller.SetTargetDirection(m_CurrentAngle, false);
		}
	}
}
