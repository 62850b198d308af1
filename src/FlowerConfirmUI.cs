/*
 * Confirm dialog for sending a flower, showing the coin cost when enabled. Confirming runs
 * OnConfirmed, stores the remember toggle in PlayerPrefs as 1 or 0, and closes the popup.
 * IsFlowerAutoConfirm reads that stored flag back, so the dialog shows until a confirm is made
 * with the toggle on.
 */
using UnityEngine;
using UnityEngine.UI;

public class FlowerConfirmUI : MonoBehaviour
{
    private const string PREF_FLOWER_AUTO_CONFIRM_KEY = "FlowerAutoConfirm";
    private const int DEF_FLOWER_AUTO_CONFIRM_KEY = 0;

    public Toggle m_RememberToggle;
    public Text m_Text;
    
    public Delegates.VoidCallback OnConfirmed;
	
	private void OnEnable()
	{
		m_Text.text=string.Format(Localization.FlowerConfirmFormat,LocalPlayerDatabase.Settings.flowerCostCoin);
	}
	

    public void OnConfirmedClicked()
    {
        if(OnConfirmed!=null)
        {
            OnConfirmed();
        }
        // The toggle is saved only on confirm, and after the callback has run. The default of 0
        // means the dialog appears on first use.
        PlayerPrefs.SetInt(PREF_FLOWER_AUTO_CONFIRM_KEY, m_RememberToggle.isOn?1:0);
        GetComponent<UIPopup>().GoBack();
    }
	
	public static bool IsFlowerAutoConfirm()
	{
        return PlayerPrefs.GetInt(PREF_FLOWER_AUTO_CONFIRM_KEY, DEF_FLOWER_AUTO_CONFIRM_KEY) != 0;
	}
}
