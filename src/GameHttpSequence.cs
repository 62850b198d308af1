/*
 * Runs queued HTTP steps one after another: each step's success starts the next, the last step's
 * success calls the outer success handler, and any step's failure calls the outer failure handler.
 */
using System;
using System.Collections.Generic;
using GameMessages;

public class GameHttpSequence
{
    /// <summary>
    /// A step starts its request only when invoked and returns that request's callback.
    /// </summary>
    public delegate HttpAsyncCallback SequenceCallback();

    List<SequenceCallback> preparation = new List<SequenceCallback>();
    int iPrepare;
    HttpAsyncCallback cachedCallBack;

    public void Add(SequenceCallback prepare)
    {
        preparation.Add(prepare);
    }


    public HttpAsyncCallback Run(Delegates.VoidCallback onSuccess = null,
            Delegates.VoidCallback onFailure = null)
    {
        cachedCallBack = new HttpAsyncCallback();
        cachedCallBack.onSuccess = onSuccess;
        cachedCallBack.onFailure = onFailure;
        iPrepare = 0;

        InvokeNext();

        return cachedCallBack;
    }

    void InvokeNext()
    {
        if (iPrepare < preparation.Count)
        {
            HttpAsyncCallback callback = preparation[iPrepare].Invoke();
            // Compared before iPrepare++, so the check tests the step just started; the last step
            // takes cachedCallBack.onSuccess as it stands now.
            callback.onSuccess += iPrepare == preparation.Count - 1 ?
                cachedCallBack.onSuccess : (Delegates.VoidCallback)InvokeNext;
            // Read when the step fails, so a handler added after Run (an outer sequence's) is reached.
            callback.onFailure += () => { if (cachedCallBack.onFailure != null) cachedCallBack.onFailure(); };
            iPrepare++;
        }
    }
}
