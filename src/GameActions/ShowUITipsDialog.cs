/*
 * PlayMaker action that shows or hides the lobby tip dialog once, on state entry, and then
 * finishes.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace GameActions
{
	[ActionCategory("GameActions")]
	public class ShowUITipsDialog : FsmStateAction
	{
		public FsmBool show;
		public FsmFloat duration;
		public FsmString message;
		public FsmVector2 offset;
		public FsmBool flip;
		public FsmGameObject anchorTarget;

		public override void Reset()
		{
			show = false;
			flip = false;
			duration = 0f;
			message = null;
			offset = new FsmVector2();
			anchorTarget = null;
		}
		
		public override void OnEnter()
		{
			// With no current lobby nothing is shown, but the action still finishes.
			if (UILobby.Current != null)
			{
				if (show.Value)
				{
					RectTransform rt = null;
					// The anchor is optional. rt stays null when there is no target, and also when
					// the target has no RectTransform.
					if (anchorTarget.Value != null)
					{
						rt = anchorTarget.Value.GetComponent<RectTransform>();
					}

					UILobby.Current.ShowTipDialog(message.Value, offset.Value, duration.Value, rt, flip.Value);
				}
				else
				{
					UILobby.Current.HideTipDialog();
				}
			}
			Finish();
		}
	}
}
