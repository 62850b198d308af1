/*
 * PlayMaker action that casts its integer to a swiper input type, saves it to the player settings
 * and finishes immediately.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace GameActions
{
	[ActionCategory("GameActions")]
	public class SetSwiperType : FsmStateAction
	{
		public FsmInt swiperType;
		
		public override void OnEnter()
		{
			GameSettings.Inst.SwiperType = (SwiperInputType)swiperType.Value;
			GameSettings.Inst.SavePlayerSettings();
			
			Finish();
		}
	}
}
