/*
 * Marks a guide step complete. When that guide has an exchange code, it also claims the reward
 * through an HTTP sequence before the state finishes. An already completed guide finishes at once.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace GameActions
{
    [ActionCategory("GameActions")]
    public class GuideComplete : FsmStateAction
    {
        public int guideID;

        public override void Reset()
        {
            guideID = 0;
        }

        public override void OnEnter()
        {
            if (!LocalPlayerDatabase.IsGuideComplete(guideID))
            {
                GameHttpSequence gameHttpSequence = new GameHttpSequence();
                // Steps are queued as lambdas that run only when Run is called. They read the
                // guideID field at that time.
                gameHttpSequence.Add(() => LocalPlayerDatabase.SetGuide(guideID));
                if (!string.IsNullOrEmpty(LocalResources.GuideTable.Get(guideID).ExchangeCode))
                {
                    gameHttpSequence.Add(() => RequestGuideReward());
                }
                // Finish is passed for both callbacks that Run takes, so either outcome ends the
                // action.
                gameHttpSequence.Run(base.Finish, base.Finish);
            }
            else
            {
                Finish();
            }
        }

        private GameMessages.HttpAsyncCallback RequestGuideReward()
        {
            GameMessages.HttpRequestExchangeRewards httpRequestExchangeRewards = new GameMessages.HttpRequestExchangeRewards();
            httpRequestExchangeRewards.exchangeCode = LocalResources.GuideTable.Get(guideID).ExchangeCode;
            return GameHttpManager.Inst.Send(httpRequestExchangeRewards, delegate (GameMessages.HttpResponseExchangeRewards response)
            {
                // The reward response is kept in GameRuntimeMP.GuideRewards for other code to
                // read.
                GameRuntimeMP.GuideRewards = response;
            }, null);
        }
    }
}
