/*
 * Shows loading progress as a percentage and as a row of tile objects that change as progress
 * climbs in steps of 0.1. Each tile has a child 0 shown at rest and a child 1 shown once its step
 * is reached, and Start hides every child 1. SetProgress marks the current tile and deactivates
 * every tile before it. At full progress it deactivates the first nine tiles and shows the start
 * icon.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class LoadingAnim : MonoBehaviour {
    public List<GameObject> objectList;//加载动画九个图片

    public Text m_ProgressText;//加载进度

    public GameObject m_StartIcon;//开始的图标


    void Start()
    {
        for (int i = 0; i < (objectList.Count); i++)
        {
            GameObject obj = objectList[i];
            // Each tile needs at least two children, because indexes 0 and 1 are used.
            obj.transform.GetChild(1).gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// 设置进度和画图
    /// </summary>
    public void SetProgress(float progress)
    {
        // The percentage is truncated, so 0.456 shows as 45%.
        m_ProgressText.text = string.Format("{0}%", (int)(progress * 100));
        // Below 0.1 only the text changes. For example, 0.35 falls in the third band, so tile 2
        // switches to child 1 and tiles 0 and 1 are deactivated.
        if (progress >= 0.1 && progress < 0.2)
        {
            m_StartIcon.SetActive(false);
            SetGo(0);
        }
        else if (progress >= 0.2 && progress < 0.3)
        {
            SetGo(1);
            m_StartIcon.SetActive(false);
            RemoveGo(0, 1);
        }
        else if (progress >= 0.3 && progress < 0.4)
        {
            SetGo(2);
            m_StartIcon.SetActive(false);
            RemoveGo(0, 2);
        }
        else if (progress >= 0.4 && progress < 0.5)
        {
            SetGo(3);
            m_StartIcon.SetActive(false);
            RemoveGo(0, 3);
        }
        else if (progress >= 0.5 && progress < 0.6)
        {
            SetGo(4);
            m_StartIcon.SetActive(false);
            RemoveGo(0, 4);
        }
        else if (progress >= 0.6 && progress < 0.7)
        {
            SetGo(5);
            m_StartIcon.SetActive(false);
            RemoveGo(0, 5);
        }
        else if (progress >= 0.7 && progress < 0.8)
        {
            SetGo(6);
            m_StartIcon.SetActive(false);
            RemoveGo(0, 6);
        }
        else if (progress >= 0.8 && progress < 0.9)
        {
            SetGo(7);
            m_StartIcon.SetActive(false);
            RemoveGo(0, 7);
        }
        else if (progress >= 0.9 && progress < 1)
        {
            SetGo(8);
            m_StartIcon.SetActive(false);
            RemoveGo(0, 8);
        }
        else if (progress >= 1)
        {
            // RemoveGo(0, 9) reads indexes 0 through 8, so objectList must hold at least nine
            // entries.
            m_StartIcon.SetActive(true);
            RemoveGo(0, 9);
        }
        
    }

    /// <summary>
    /// 设置背景图
    /// </summary>
    void SetGo(int num)
    {
        GameObject obj = objectList[num];
        obj.transform.GetChild(0).gameObject.SetActive(false);
        obj.transform.GetChild(1).gameObject.SetActive(true);
    }

    /// <summary>
    /// 移除背景图
    /// </summary>
    void RemoveGo(int curNum,int endNum)
    {
        // endNum is exclusive, so RemoveGo(0, 3) deactivates tiles 0, 1 and 2.
        for (int i = curNum; i < endNum; i++)
        {
            GameObject go = objectList[i]; 
            go.SetActive(false);
        }
    }
}
