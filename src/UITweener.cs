/*
 * Base contract for tweens driven by a required UITweenElement: animate in, animate out, jump to
 * an end state, and report a duration.
 */
using UnityEngine;

[RequireComponent(typeof(UITweenElement))]
public abstract class UITweener : MonoBehaviour
{
    public abstract void OnActiveUI(UITweenElement te);
    public abstract void OnDeActiveUI(UITweenElement te);
    public abstract void CompleteUI(bool isActive);
    public abstract float Duration(bool isActive);
}
