/*
 * Looks ahead of a slither for the arena border or another slither's body and sends
 * onCollisionDetect. For another slither it stores that slither's GameObject in store, and for the
 * border it stores null.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace GameActions
{
	[ActionCategory("GameActions")]
	public class SlitherCollisionDetect : FsmStateAction
	{
		[RequiredField]
		[CheckForComponent(typeof(SlitherBody))]
		public FsmOwnerDefault gameObject;
		
		public FsmFloat aheadDistance;

		[UIHint(UIHint.Variable)]
		public FsmGameObject store;

		public FsmEvent onCollisionDetect;

		private SlitherBody m_Body;

		public override void Reset()
		{
			gameObject = null;
			aheadDistance = 1.0f;
		}

		public override void OnEnter()
		{
			var go = Fsm.GetOwnerDefaultTarget(gameObject);
			if (go != null)
			{
				m_Body = go.GetComponent<SlitherBody>();
			}
			
			DoCheck();
		}
		
		public override void OnUpdate()
		{
			DoCheck();
		}
		
		void DoCheck()
		{
			if (m_Body == null || InGameScene.Inst == null)
			{
				return;
			}
			
			if (m_Body.Dying)
			{
				Finish();
				return;
			}
			
			// The border is checked first, so a null store after the event means the border was
			// hit.
			if (InGameScene.Inst.OverlapBorder(m_Body, aheadDistance.Value))
			{
				store.Value = null;
				Fsm.Event(onCollisionDetect);
				return;
			}

			// An id of 0 means no body overlaps.
			var id = InGameScene.Inst.OverlapAnyOtherSlitherBody(m_Body, aheadDistance.Value);
			if (id != 0)
			{
				var slither = InGameScene.Inst.FindSlither(id);
				if (slither != null)
				{
					// If the id no longer resolves to a slither, store keeps its previous value,
					// but the event is still sent.
					store.Value = slither.gameObject;
				}
				
				Fsm.Event(onCollisionDetect);
			}
		}
	}
}
