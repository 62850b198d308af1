/*
 * Base for components that UILobbyElement collects beneath itself and notifies on enter and exit;
 * both hooks do nothing unless overridden.
 */
using UnityEngine;

public class UIEventListener : MonoBehaviour
{
    virtual public void OnEnterUI() { }
    virtual public void OnExitUI() { }
}
