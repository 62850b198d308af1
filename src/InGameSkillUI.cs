/*
 * Deactivates its own GameObject at start in witness mode and leaves it active otherwise.
 */
using UnityEngine;

public class InGameSkillUI : MonoBehaviour
{
	void Start ()
    {
        gameObject.SetActive(!GameRuntimeMP.WitnessMode);
    }
}
