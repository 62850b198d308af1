/*
 * Shows this object only while the bullet screen setting is on and witness mode matches
 * m_WitnessPanel. It rechecks whenever that setting changes and drops its subscription on destroy.
 */
using UnityEngine;

public class InGameActiveStatus : MonoBehaviour
{
    public bool m_WitnessPanel;

    void Start()
    {
        if (GameSettings.Inst != null)
        {
            GameSettings.Inst.OnBulletScreenChanged += UpdateSettings;
        }
        UpdateSettings();
    }

    void OnDestroy()
    {
        if (GameSettings.Inst != null)
        {
            GameSettings.Inst.OnBulletScreenChanged -= UpdateSettings;
        }
    }

    void UpdateSettings()
    {
        if (m_WitnessPanel)
        {
            gameObject.SetActive(GameRuntimeMP.WitnessMode && GameSettings.Inst.BulletScreenStatus);
        }
        else
        {
            gameObject.SetActive(!GameRuntimeMP.WitnessMode && GameSettings.Inst.BulletScreenStatus);
        }
    }
}
