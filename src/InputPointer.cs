using UnityEngine;

/// <summary>
/// Reads pointer input from the first touch on mobile when any touch is present. Otherwise it uses
/// mouse button 0, including on mobile with no active touches.
/// </summary>
public class InputPointer
{
    public static Vector2 position
    {
        get
        {
            if (Application.isMobilePlatform && Input.touchCount > 0)
            {
                var touch = Input.GetTouch(0);
                return touch.position;
            }
            return Input.mousePosition;
        }
    }
    
    public static bool pressing
    {
        get
        {
            if (Application.isMobilePlatform && Input.touchCount > 0)
            {
                var touch = Input.GetTouch(0);
                // Began, Moved and Stationary count as held; Ended and Canceled do not.
                return touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary || touch.phase == TouchPhase.Began;
            }
            return Input.GetMouseButton(0);
        }
    }
 
		
	public static bool pressDown
	{
		get
		{
			if (Application.isMobilePlatform && Input.touchCount > 0)
			{
                return Input.GetTouch(0).phase == TouchPhase.Began;
			}
			return Input.GetMouseButtonDown(0);
		}
	}

	public static bool pressUp
	{
		get
		{
			if (Application.isMobilePlatform && Input.touchCount > 0)
			{
				var touch = Input.GetTouch(0);
				// Only Ended counts, so a canceled touch never reports a release.
				return touch.phase == TouchPhase.Ended;
			}
			return Input.GetMouseButtonUp(0);
		}
	}
}
