/*
 * Tracks UITweenElements that are tweening and when each will finish, and exposes the latest
 * finish time for elements anchored to PreviousTweenComplete. It also keeps a stack of
 * DisableTweening values, so a caller can switch tweening off for a stretch and restore the
 * earlier setting. The first instance to wake becomes Instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class UITweenManager : MonoBehaviour {

    private bool disableTweening;
    private float tweenCompleteTime;

    private class TweemingItem {

        public UITweenElement item;
        public float completeTime;

    }

	private static UITweenManager _instance;
	private List<TweemingItem> tweemings = new List<TweemingItem>();

    private Stack<bool> prev = new Stack<bool>();

	void Awake() {
        // Later instances leave the registered instance in place.
        if (_instance == null) {
			_instance = this;
        }
	}

    public void PushDisableTweening(bool disable) {
        // Each push saves the current value for the matching pop; a pop on an empty stack leaves
        // the value unchanged.
        prev.Push(disableTweening);
        this.disableTweening = disable;
    }

    public void PopDisableTweening() {
        if (prev.Count > 0) {
            this.disableTweening = (prev.Pop());
        }
    }

    public bool DisableTweening {
        get {
            return disableTweening;
        }
    }

    public float TweenCompleteTime {
        get {
            return tweenCompleteTime;
        }
    }

    public static float CurrentTime {
        get {
            // Using DOTween's own time-scale setting keeps element delays on the same clock as the
            // tweens they wait for.
            return DOTween.defaultTimeScaleIndependent ? Time.unscaledTime : Time.time;
        }
    }

	public static UITweenManager Instance {
		get {
			return _instance;
		}
	}

    void UpdateTweenCompleteTime() {
        // With nothing tracked this is 0, so a PreviousTweenComplete element gets a start time of
        // just m_DelayTime, normally already past, and starts on its next Update.
        tweenCompleteTime = 0.0f;
        for (int i = 0; i < tweemings.Count; i++) {
            tweenCompleteTime = Mathf.Max(tweenCompleteTime, tweemings[i].completeTime);
        }
    }

    public void AddTweening(UITweenElement item, float completeTime) {
        bool exist = false;
        for (int i = 0; i < tweemings.Count; i++) {
            if (tweemings[i].item == item) {
                // An element appears at most once; registering it again replaces its finish time.
                tweemings[i].completeTime = completeTime;
                exist = true;
                break;
            }
        }
        if (!exist) {
            TweemingItem ti = new TweemingItem();
            ti.item = item;
            ti.completeTime = completeTime;
            tweemings.Add(ti);
        }

        UpdateTweenCompleteTime();
    }

    public void RemoveTweening(UITweenElement item) {
        for (int i = 0; i < tweemings.Count; i++) {
            if (tweemings[i].item == item) {
                tweemings.RemoveAt(i);
                break;
            }
        }

        UpdateTweenCompleteTime();
    }
}
