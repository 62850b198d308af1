/*
 * Steers an AI slither toward a single direction chosen at state entry, re-sending it every update
 * until the body is dying.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace GameActions
{
	[ActionCategory("GameActions")]
	public class SlitherAITurn : FsmStateAction
	{
		[RequiredField]
		[CheckForComponent(typeof(SlitherController))]
		public FsmOwnerDefault gameObject;
		
		public FsmFloat directionAngleRange;
		
		SlitherController m_Controller;

		private Vector2 m_TargetDirection;
		
		public override void Reset()
		{
			gameObject = null;
			directionAngleRange = 90f;
		}
		
		public override void OnEnter()
		{
			var go = Fsm.GetOwnerDefaultTarget(gameObject);
            if (go != null)
			{
				m_Controller = go.GetComponent<SlitherController>();
				// Without a controller, DoTurn returns at once every frame and the action never
				// finishes.
				if (m_Controller != null)
				{
					var currentDirection = m_Controller.Body.m_Head.up;
					// Rotates about the z axis. With the default 90°, a heading of (0,1) becomes
					// (-1,0), which is a left turn.
					m_TargetDirection = Quaternion.AngleAxis(directionAngleRange.Value, Vector3.forward) * currentDirection;
				}
			}

            DoTurn();
		}
		
		public override void OnUpdate()
		{
            DoTurn();
		}
		
		void DoTurn()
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
			
			m_Controller.SetTargetDirection(m_TargetDirection, false);
		}
	}
}
