using UnityEngine;
using UnityEngine.UI;

public class PlayerControllerSP : PlayerController
{
	public static PlayerControllerSP Inst;

	private SlitherSP m_SlitherSP;

	protected override void Awake()
	{
		Inst = this;

		IsDead = false;

		m_SlitherSP = gameObject.GetComponent<SlitherSP>();

		if (!string.IsNullOrEmpty(GameRuntimeMP.PlayerName))
			m_SlitherSP.Name = GameRuntimeMP.PlayerName;

		base.Awake();
	}

	protected override void OnDie()
	{
		// Captured before the base handler runs so the death position is available to readers of
		// DiePoint.
		DiePoint = Body.m_Head.position;
		IsDead = true;

		base.OnDie();
	}

	public override bool GetAccelarating()
	{
		// Score is scaled, so it is divided back to unscaled units before comparing with the base
		// score; boosting is refused at or below it.
		return m_SlitherSP.Score / InGameSceneSP.Inst.m_ScoreScale > m_SlitherSP.m_BaseScore &&
			base.GetAccelarating();
	}

	public static bool IsDead { get; set; }
	public static Vector2 DiePoint{ get; set; }

	/// <summary>
	/// True while no finger is on the steering control, read from its own press state.
	/// </summary>
	public static bool JoystickEmpty
	{
		get { return !Object.FindObjectOfType<SwipeController>().m_IsDowning; }
	}

	/// <summary>
	/// Head of the main computer snake: the living non-player snake with the highest score. The
	/// arena centre when there is none.
	/// </summary>
	public static Vector2 MainAIPosition
	{
		get
		{
			if (InGameSceneSP.Inst == null)
				return Vector2.zero;
			Vector2 pos = InGameSceneSP.Inst.m_Border.position;
			float best = float.MinValue;
			var slithers = InGameSceneSP.Inst.Slithers;
			for (int i = 0; i < slithers.Count; i++)
			{
				Slither s = slithers[i];
				if (s == null || s.GetComponent<PlayerController>() != null || s.Body == null || s.Body.Dying)
					continue;
				if (s.Score > best)
				{
					best = s.Score;
					pos = s.Body.m_Head.position;
				}
			}
			return pos;
		}
	}
}
