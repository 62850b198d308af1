/*
 * Fades in each active child of m_Content that has a CanvasGroup, staggered row by row in a grid
 * or one item at a time. OnContentObjChanged gathers those groups and sets them hidden. Show and
 * hide requests run at once, or are queued until m_InitialDelay seconds after Start and then run
 * from Update. UpdateColumn works out the row length once from child positions, and that count
 * sets each item's delay and the total Duration reported to UITweenElement.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class UITweenContent : UITweener {

    public enum Mode {
        PerRow,
        PerItem
    }

	public Mode m_Mode;
    public float m_From;
    public float m_To = 1.0f;
    public float m_DurationForward = 0.5f;
    public float m_IntervalForward = 0.1f;
    public float m_DurationBackward = 0.5f;
    public float m_IntervalBackward = 0.1f;

    public float m_InitialDelay = 0.1f;

    public Transform m_Content;
    public bool m_DeActiveOnComplete = true;

    /// <summary>
    /// Once set, the column count is kept for the life of this component, even when
    /// OnContentObjChanged rebuilds the item list.
    /// </summary>
    private bool columnCalculated = false;
	private int m_Column = 1;	//此值不可能=0
    private Queue<Delegates.VoidCallback> m_DelayedCalls = new Queue<Delegates.VoidCallback>();

	private List<CanvasGroup> items = new List<CanvasGroup>();
    private UITweenElement te;
	private float m_InitialDelayCounter;

	void Start() {
		m_InitialDelayCounter = Time.time;
		OnContentObjChanged(false);
	}

	void Update() {
        if (IsAfterInitialDelay()) {
            while (m_DelayedCalls.Count > 0) {
				Delegates.VoidCallback call = m_DelayedCalls.Dequeue();
				call();
            }
        }
    }

    bool IsAfterInitialDelay() {
        return Time.time - m_InitialDelayCounter > m_InitialDelay;
    }

    private void DoActiveUI() {

    	UpdateColumn();

	    for (int i = 0; i < items.Count; i++) {
	    	items[i].DOKill(false);
			// The delay grows per row: with 3 columns, items 0 to 2 start at once, items 3 to 5
			// after one m_IntervalForward, and so on.
			items[i].DOFade(m_To, m_DurationForward).SetDelay(m_IntervalForward * (i / m_Column));
		}

    }

	/// <summary>
    /// 更新列数
    /// </summary>
	private void UpdateColumn(){
		if(m_Mode == Mode.PerRow){//Grid Layout计算列数
	    	if (!columnCalculated) {
	    		//此位置计算的，是没有其他UITweenContent脚本并且Content Size Fitter引起Pading
				//有其他UITweenContent脚本且座位Content Size Fitter时则此方式无法计算
	    		int index = 0;
		    	float firstRowPosY = 0.0f;
		    	foreach (Transform child in m_Content) {
	                if (!child.gameObject.activeSelf) {
	                    continue;
	                }

		    		RectTransform rt = child.GetComponent<RectTransform>();
			    	if (rt.rect.height == 0) {//高度为0时无法计算列数
			    		continue;
			    	}

			    	if (index == 0) {
			    		firstRowPosY = rt.anchoredPosition.y;
			    	} else {
			    		// A child whose Y differs from the first row's by more than half its
			    		// height starts a new row, so index then equals the first row's length:
			    		// items at Y 0, 0, 0, -100 with height 100 give 3 columns.
			    		if (Mathf.Abs(rt.anchoredPosition.y - firstRowPosY) > rt.rect.height * 0.5f) {
			    			// If every item sits in one row the loop ends without setting this; the
			    			// row's length is used below and the count is tried again next call.
			    			m_Column = index;
			    			columnCalculated = true;
			    			break;
			    		}
			    	}

		            index ++;
		        }
		        // All items in one row fade together.
		        if (!columnCalculated && index > 0) {
		        	m_Column = index;
		        }
	    	}
	    }
	    else if(m_Mode == Mode.PerItem)
        {
	    	if (!columnCalculated) {
				m_Column = 1;
		        columnCalculated = true;	
	    	}
        }
	}

    private void DoDeActiveUI() {
    	
    	UpdateColumn();

        Tween t = null;
		for (int i = 0; i < items.Count; i++) {
			// Reversed row so the last rows fade out first.
			int j = (items.Count - 1) / m_Column - i / m_Column;
	    	items[i].DOKill(false);
			// With 7 items and 3 columns, (7-1)/3 is 2, so items 0 to 2 wait two intervals and
			// item 6 starts at once.
			Tween t2 = items[i].DOFade(m_From, m_DurationBackward).SetDelay(m_IntervalBackward * j);
			// Item 0 is in the first row, which has the longest delay, so its fade ends last and
			// marks the end of the whole hide.
			if (i == 0) {
				t = t2;
			}
		}

		if (t != null && m_DeActiveOnComplete) {
			t.OnComplete(()=>{
				if (!te.IsActive) {
                    this.gameObject.SetActive(false);
                }
			});
		}

    }

    /// <summary>
    /// 获取Content节点的数量
    /// </summary>
    /// <param name="snap"></param>
    public void OnContentObjChanged(bool snap)
    {
        //gird符合某些条件会调整大小导致Content obj变化
        items.Clear();
        foreach (Transform child in m_Content)
        {
            if (!child.gameObject.activeSelf)
            {
                continue;
            }

            CanvasGroup v = child.GetComponent<CanvasGroup>();
            if (v != null)
            {
                // Every gathered item starts hidden, so a rebuild during display blanks the items
                // until the next show or a snap.
                v.alpha = m_From;
                items.Add(v);
            }

			//将cavasGroup动画完成后的一些参数处理还原
			var auto = child.gameObject.GetComponent<UIAutoDestoryTweens>();
			// The component is added to every active child that lacks it, whether or not the child
			// has a CanvasGroup.
			if(auto == null)
				child.gameObject.AddComponent<UIAutoDestoryTweens>();
        }

		if (snap)
			CompleteUI (true);
    }

    public override void OnActiveUI(UITweenElement te) {
        this.te = te;
        if (IsAfterInitialDelay()) {
            DoActiveUI();
        } else {
            m_DelayedCalls.Enqueue(DoActiveUI);
        }
    }

    public override void OnDeActiveUI(UITweenElement te) {
        this.te = te;
        if (IsAfterInitialDelay()) {
            DoDeActiveUI();
        } else {
            m_DelayedCalls.Enqueue(DoDeActiveUI);
        }
    }

    public override void CompleteUI(bool toActive) {
        for (int i = 0; i < items.Count; i++) {
        	items[i].DOKill(false);
			items[i].alpha = toActive ? m_To : m_From;
		}
    }

    public override float Duration(bool toActive) {
    	// Example: 7 items in 3 columns make 3 rows (partial last row included), so showing takes
    	// 2 × 0.1 + 0.5 = 0.7 seconds with the defaults.
    	UpdateColumn();
    	// A last row that is only partly filled still counts as a row.
    	if (toActive) {
        	//双向int的比例相反，以active为标准 
        	return ((items.Count + m_Column - 1) / m_Column - 1) * m_IntervalForward + m_DurationForward;
    	} else {
        	return ((items.Count + m_Column - 1) / m_Column - 1) * m_IntervalBackward + m_DurationBackward;
    	}
    }
}
