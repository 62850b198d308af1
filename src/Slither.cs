/*
 * Abstract base for snakes. Subclasses supply the size, score, rank, kill and id figures. The base
 * caches the SlitherBody found on the same object and keeps the display name in step with the
 * GameObject name.
 */
using UnityEngine;

public abstract class Slither : MonoBehaviour
{
	public abstract float	Radius { get; }
	public abstract float	Length { get; }
	public abstract float	Score { get; }
	public abstract int		Rank { get; }
	public abstract int		KillCount { get; }
	public abstract int		TotalKill { get; }
	public abstract uint	ID { get; }

	protected SlitherBody	m_Body;
	protected string m_SlitherName = string.Empty;

	protected virtual void Awake()
	{
		m_Body = GetComponent<SlitherBody>();
		name = m_SlitherName;
	}

	public SlitherBody Body
	{
		get { return m_Body; }
	}

	public string Name
	{
		get { return m_SlitherName; }
		set
		{
			// Null and empty both normalise to an empty string on the component and the
			// GameObject.
			if (!string.IsNullOrEmpty(value))
			{
				m_SlitherName = value;
				name = value;
			}
			else
			{
				m_SlitherName = string.Empty;
				name = string.Empty;
			}
		}
	}
}
