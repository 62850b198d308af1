/*
 * Moves a text item left at m_Speed units per second until its right edge passes x = 0, then
 * destroys it.
 */
using UnityEngine;

public class InGameBulletSreenItem : MonoBehaviour
{
    private RectTransform m_RectTransform;
    public float m_Speed = 500;
    void Start()
    {
        m_RectTransform = transform.GetComponent<RectTransform>();
    }

    // Update is called once per frame
    void Update()
    {
        if (m_RectTransform.anchoredPosition.x + m_RectTransform.rect.width >= 0)
        {
            // Scaled by frame time, so at 500 and 0.02 s per frame the item moves 10 units.
            var moveX = m_Speed * Time.deltaTime;
            m_RectTransform.anchoredPosition -= new Vector2(moveX, 0);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
