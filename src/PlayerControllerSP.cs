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
		DiePoint = m_Slither.m_Head.position;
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
}
