/*
 * Drives every UITweener on its GameObject as one unit, and chains the child elements listed in
 * m_Group. ActiveUI activates the object and picks a start time, either now or after the manager's
 * latest registered tween ends, plus m_DelayTime. It registers the resulting end time with
 * UITweenManager, and Update starts the tweeners once that start time passes, then shows the group
 * members. DeActiveUI starts the hide tweens at once and notes which group members are active;
 * they are snapped hidden when this object is disabled. With the manager's DisableTweening set,
 * both calls snap without animation.
 */
using UnityEngine;
using System.Collections.Generic;

public class UITweenElement : MonoBehaviour {

	public enum TimeAnchor {
		Now,
		PreviousTweenComplete
	}
	
	public TimeAnchor m_DelayAnchor;
	public float m_DelayTime;
	public AudioItem m_SoundActive;
	public AudioItem m_SoundDeActive;
	public List<UITweenElement> m_Group;

	private float delayTillTime = 0f;

	private bool delaying = false;
	/// <summary>
	/// OnEnable sets this to true, so an object enabled directly rather than through ActiveUI
	/// counts as shown and ActiveUI will not tween it in.
	/// </summary>
	private bool uiActive = false;

	private List<UITweener> tweeners = null;
	private List<UITweenElement> groupDeactive = new List<UITweenElement>();

	private UITweenManager manager;

	private Queue<Delegates.VoidCallback> m_DelayedCalls = new Queue<Delegates.VoidCallback>();

    private void Initialize() {
		if (tweeners == null) {
			tweeners = new List<UITweener>();
			this.GetComponents<UITweener>(tweeners);
        }
    }

    void Update() {
		// Snaps queued while tweening was disabled run here, after the object has been activated.
		while (m_DelayedCalls.Count > 0) {
			Delegates.VoidCallback call = m_DelayedCalls.Dequeue();
			call();
        }

		// The start time is in UITweenManager.CurrentTime units, so it follows the same clock as
		// the tweens.
		if (delaying && UITweenManager.CurrentTime - delayTillTime > 0) {
			delaying = false;
			DoActiveUI();
		}
    }

	void OnEnable() {
	    uiActive = true;
	}

	void OnDisable() {
		Initialize();
		// Group members noted by DeActiveUI are snapped hidden only once this object is actually
		// disabled, typically by a tweener's completion callback.
		for (int i = 0; i < groupDeactive.Count; i++) {
			groupDeactive[i].CompleteDeActiveUI();
		}
		if (manager != null) {
			// Removing the entry keeps a disabled element from holding back TweenCompleteTime for
			// others.
			manager.RemoveTweening(this);
		}
		groupDeactive.Clear();
		delaying = false;
		uiActive = false;
	}

    private void CompleteDeActiveUI() {
		Initialize();
		// Snapped hidden, the member counts as hidden, so a later ActiveUI shows it again.
		uiActive = false;
    	for (int i = 0; i < tweeners.Count; i++) {
			tweeners[i].CompleteUI(false);
		}
    }

    private void CompleteActiveUI() {
    	for (int i = 0; i < tweeners.Count; i++) {
			tweeners[i].CompleteUI(true);
		}
    }

    void DoActiveUI() {
    	for (int i = 0; i < tweeners.Count; i++) {
			tweeners[i].OnActiveUI(this);
		}
		for (int i = 0; i < m_Group.Count; i++) {
			if (m_Group[i].gameObject.activeInHierarchy) {
				m_Group[i].ActiveUI(manager);
			}
		}
    }

    float GetDuration(bool toActive) {
    	float duration = 0.0f;
    	for (int i = 0; i < tweeners.Count; i++) {
			// The element's duration is that of its longest tweener.
			duration = Mathf.Max(tweeners[i].Duration(toActive), duration);
		}
		return duration;
    }

	public void SetActiveUI(UITweenManager manager, bool active) {
		if (active) {
			this.ActiveUI(manager);
		} else {
			this.DeActiveUI(manager);
		}
	}

    public void ActiveUI(UITweenManager manager) {
    	this.manager = manager;

    	if (!Application.isPlaying) {
			uiActive = true;
    		this.gameObject.SetActive(true);
    		return;
    	}

	    Initialize();

		if (manager.DisableTweening) {
			uiActive = true;
			gameObject.SetActive(true);
			m_DelayedCalls.Enqueue(CompleteActiveUI);
		} else if (!uiActive) {
			SoundManager.PlayOnce(m_SoundActive);

        	uiActive = true;

			delaying = true;
			
			this.gameObject.SetActive(true);

			if (m_DelayAnchor == TimeAnchor.Now) {
				delayTillTime = UITweenManager.CurrentTime + m_DelayTime;
			} else {
				// Example: if the manager's latest tween ends at 2.0 and m_DelayTime is 0.1, this
				// element starts at 2.1, after the current transitions.
				delayTillTime = manager.TweenCompleteTime + m_DelayTime;
			}

			manager.AddTweening(this, delayTillTime + GetDuration(true));
		}
    }

    public void DeActiveUI(UITweenManager manager) {
    	this.manager = manager;

    	if (!Application.isPlaying) {
        	uiActive = false;
    		this.gameObject.SetActive(false);
    		return;
    	}

    	Initialize();

    	// Cancels a pending delayed start, so hiding before the delay ends never lets show tweens
    	// begin later.
    	delaying = false;

		if (manager.DisableTweening) {
			uiActive = false;
			gameObject.SetActive(false);
		} else if (uiActive) {
			SoundManager.PlayOnce(m_SoundDeActive);

			uiActive = false;

        	for (int i = 0; i < tweeners.Count; i++) {
				tweeners[i].OnDeActiveUI(this);
        	}

			for (int i = 0; i < m_Group.Count; i++) {
				if (m_Group[i].gameObject.activeInHierarchy) {
					groupDeactive.Add(m_Group[i]);
				}
			}

			manager.AddTweening(this, UITweenManager.CurrentTime + GetDuration(false));
		}
    }

    public void ToggleActiveUI(UITweenManager manager) {
    	if (manager == null) {
    		// A null manager falls back to the shared instance.
    		manager = UITweenManager.Instance;
    	}
		if (uiActive) {
			DeActiveUI(manager);
		} else {
			this.ActiveUI(manager);
		}		
    }

    public bool IsActive {
    	get {
    		this.Initialize();
			return uiActive;
		}
    }
}
