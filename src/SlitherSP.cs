/*
 * Simulates one snake as a list of points with the head at index 0. Score is held in raw units,
 * and the scene's curves turn it into width and length, which set how many points exist. Each
 * Update while alive advances the points in whole physics steps, drains score while boosting, eats
 * beans in a cone ahead of the head, and tests border and body hits. On a hit it dies, and it is
 * destroyed a second later. It joins the scene list on Start and leaves on destroy.
 */
using UnityEngine;
using System.Collections.Generic;

public class SlitherSP : Slither {

	public float m_InitialScore = 1;
	public float m_BaseScore = 1;

	public float m_FrameStep = 1;
	public float m_PhysicsTimeStep = 0.1f;

	/// <summary>
	/// x scales half the radius, y adds a flat reach, and z is the full cone angle in degrees.
	/// UpdateCollision and the gizmo both use these values.
	/// </summary>
	public Vector3 m_DevourParams = new Vector3(2.5f, 0.3f, 90);

	private SlitherController	m_Controller;

	private int					m_Rank;
	private int					m_KillCount;
	private float				m_Score;

	private List<Vector2>		m_Points = new List<Vector2>();
	private float				m_Radius;
	private float				m_Length;

	private float				m_StartTime;
	private float				m_LastBeanTime;

	private uint				m_PlayerID;
	/// <summary>
	/// Static counter shared by all snakes, so ids start at 1 and rise with each new snake.
	/// </summary>
	private static uint			g_PlayerIDCount;

	public List<Vector2> Points
	{
		get { return m_Points; }
	}

	public override float Radius
	{
		get { return m_Radius;	}
	}

	public override float Length 
	{
		get { return m_Length; }
	}

	public override float Score
	{
		// Raw score times the scene scale; for example, raw 1 with scale 100 reads 100.
		get { return m_Score * InGameSceneSP.Inst.m_ScoreScale; }
	} 

	public override int Rank 
	{
		get { return m_Rank; }
	}

	public override int KillCount
	{
		get { return m_KillCount; }
	}

	public override int TotalKill
	{
		get { return InGameSceneSP.Inst.GetTotalKill(m_PlayerID); }
	} 

	public override uint ID
	{
		get { return m_PlayerID; }
	}

	protected override void Awake()
	{
		base.Awake();

		m_Controller = GetComponent<SlitherController>();
		m_PlayerID = ++g_PlayerIDCount;
	}

	private void Start()
	{
		m_StartTime = Time.time;
		InGameSceneSP.Inst.AddSlither(this);
	}

	private void OnDestroy()
	{
		InGameSceneSP.Inst.RemoveSlither(this);
	}

	private void Update()
	{
		if (!m_Body.Dying && !InGameScene.Inst.GameOver)
		{
			UpdateBodyPoints();
			UpdateCollision();
		}
	}

	public void Initialize(Vector2 point, Vector2 dir)
	{
		m_Body.m_Head.rotation = Quaternion.FromToRotation(Vector3.up, dir);
		m_Body.m_Head.position = point;

		m_Score = m_InitialScore;

		m_Radius = InGameSceneSP.Inst.m_ScoreToWidth.Evaluate(m_Score);
		m_Length = InGameSceneSP.Inst.m_ScoreToLength.Evaluate(m_Score);

		m_Points.Clear();
		int pointCount = CalculatePointCount();
		float segmentLength = SegmentLength();
		for (int i = 0; i < pointCount; ++i)
		{
			// Lays points backwards from the head along -dir, one segment length apart.
			float offset = i * segmentLength;
			Vector2 p = point - offset * dir;
			m_Points.Add(p);
		}

		m_Body.SetHead(Radius, Length, m_Points[0], dir, m_Body.m_SkinID, false);
		m_Body.SetBody(m_Points.ToArray());
	}

	private void UpdateBodyPoints()
	{
		bool isChanged = false;

		if (m_Body.Accelarating)
		{
			// Drain per second. The defaults give 2 × 0.3 / 0.3 = 2 raw units, while the tail
			// beans return 0.3 every 0.3 s.
			float score = InGameSceneSP.Inst.m_AccelarateScoreRatio * InGameSceneSP.Inst.m_AccelarateScoreLost / InGameSceneSP.Inst.m_AccelarateScoreInterval;
			SubScore(score * Time.deltaTime);

			if (Time.time - m_LastBeanTime > InGameSceneSP.Inst.m_AccelarateScoreInterval)
			{
				uint beanID = InGameSceneSP.Inst.GenerateBean(m_Points[m_Points.Count - 1], InGameSceneSP.Inst.m_AccelarateScoreLost);
				InGameSceneSP.Inst.SetBeanFromSlither(beanID, m_Body.m_SkinID);

				m_LastBeanTime = Time.time;
			}

			isChanged = true;
		}

		Vector2 linearVel = m_Body.ServerSpeed;

		float time = Time.time - m_StartTime;
		// The step shrinks as speed grows, so each step moves the head the same distance:
		// m_PhysicsTimeStep times normal speed.
		float realPhysicsTimeStep = m_PhysicsTimeStep * m_Controller.m_LinearSpeedNormal / linearVel.magnitude;

		if (time > realPhysicsTimeStep)
		{
			// Runs only whole steps. Advancing m_StartTime by just those steps carries the
			// leftover time into the next Update.
			float preFrames = time / realPhysicsTimeStep;
			int frames = Mathf.FloorToInt(preFrames);

			for (int i = 0; i < frames; ++i)
			{
				// Frames
				UpdateBodyPointsFrame();
				// Each step pulls the trailing points forward before the head moves.
				m_Points[0] += realPhysicsTimeStep * linearVel;
				isChanged = true;
			}

			m_StartTime += frames * realPhysicsTimeStep;
		}

		if (isChanged)
		{
			m_Body.SetHead(Radius, Length, m_Points[0], linearVel.normalized, m_Body.m_SkinID, m_Body.Accelarating);
			m_Body.SetBody(m_Points.ToArray());
		}
	}

	private void UpdateBodyPointsFrame()
	{
		// Walks from tail to index 1, so each point moves toward its predecessor's old position. A
		// m_FrameStep of 1 shifts the whole chain by one.
		for (int i = m_Points.Count - 1; i >= 1; --i)
		{
			Vector2 point = m_Points[i];
			Vector2 prev = m_Points[i - 1];

			Vector2 offset = prev - point;
			point += offset * m_FrameStep;

			m_Points[i] = point;
		}
	}

	private int CalculatePointCount()
	{
		return Mathf.CeilToInt(Length / SegmentLength());
	}

	private float SegmentLength()
	{
		// Head travel per step divided by m_FrameStep, with a floor of 0.01.
		return Mathf.Max(m_Controller.m_LinearSpeedNormal * m_PhysicsTimeStep / m_FrameStep, 0.01f);
	}

	private void AddScore(float addvalue)
	{
		m_Score += addvalue;

		m_Radius = InGameSceneSP.Inst.m_ScoreToWidth.Evaluate(m_Score);
		m_Length = InGameSceneSP.Inst.m_ScoreToLength.Evaluate(m_Score);

		int pointCount = CalculatePointCount();
		Vector2 lastPoint = m_Points[m_Points.Count - 1];
		// Needs at least two points. New points extend past the tail along the last segment in 1%
		// steps.
		Vector2 normal = (lastPoint - m_Points[m_Points.Count - 2]);

		while (m_Points.Count < pointCount)
		{
			lastPoint = lastPoint + normal * 0.01f;
			m_Points.Add(lastPoint);
		}
	}

	private void SubScore(float subvalue)
	{
		m_Score -= subvalue;
		// Score never drops below the initial score, so boosting cannot shrink the snake further.
		m_Score = Mathf.Max(m_Score, m_InitialScore);

		m_Radius = InGameSceneSP.Inst.m_ScoreToWidth.Evaluate(m_Score);
		m_Length = InGameSceneSP.Inst.m_ScoreToLength.Evaluate(m_Score);

		int pointCount = CalculatePointCount();

		while (m_Points.Count > pointCount)
		{
			m_Points.RemoveAt(m_Points.Count - 1);
		}
	}

	private void UpdateCollision()
	{
		// Defaults with radius 1 give a reach of 0.5 × 2.5 + 0.3 = 1.55, and the half-angle of 45°
		// gives a cosine of about 0.707.
		float radius = Radius * 0.5f * m_DevourParams.x + m_DevourParams.y;
		float dot = Mathf.Cos(Mathf.Deg2Rad * m_DevourParams.z * 0.5f);

		Vector3 point = m_Body.m_Head.position;

		List<BeanManager.Bean> overlapBeans = BeanManager.Inst.FindOverlapBeans(point, m_Body.m_Head.up, radius, dot);
		for (int i = 0; i < overlapBeans.Count; ++i)
		{
			float sv = 0;
			var bean = overlapBeans[i].info;
			BeanManager.Inst.DevoureBean(bean.id, m_Body, false);

			// Snake-dropped beans pay their stored value and lose their dictionary entry; all
			// other beans pay their own value.
			if (!InGameSceneSP.Inst.GetBeanFromeSlitherValue(bean.id, out sv))
			{
				sv = bean.value;
			}
			else
			{
				InGameSceneSP.Inst.RemoveBeanFromeSlither(bean.id);
			}

			AddScore(sv);
		}

		bool overlapBorder = InGameSceneSP.Inst.OverlapBorder(m_Body);
		uint overlapBodyID = InGameSceneSP.Inst.OverlapAnyOtherSlitherBody(m_Body);

		if (overlapBodyID != 0 || overlapBorder)
		{
			if (overlapBodyID != 0)
			{
				// The owner of the hit body gets the kill credit, while this snake dies and drops
				// its beans.
				SlitherSP slither = ((Component)InGameSceneSP.Inst.FindSlither(overlapBodyID)).GetComponent<SlitherSP>();
				InGameSceneSP.Inst.IncrementTotalKill(slither.m_PlayerID);

				slither.m_KillCount++;

				// die and generate beans
				InGameSceneSP.Inst.GenerateBeansFromSlither(this);

				// Passes the killer's id; 0 is sent for a border death.
				LocalRpcKill(overlapBodyID);
			}
			else
			{
				LocalRpcKill(0);
			}

			m_Body.Die();
			Destroy(gameObject, 1.0f);
		}
	}

	void LocalRpcKill(uint killer)
	{
		// Only the local player's death produces a killer message.
		if (m_PlayerID == InGameSceneSP.Inst.NativeLocalPlayerID)
		{
			var info = new GameMessages.RpcKiller();
			info.killer = killer;

			GameNetManager.Inst.LocalRpc(info);
		}
	}

	private void OnDrawGizmosSelected()
	{
		// Draws the devour cone edges and reach circle with the same formulas as UpdateCollision.
		if (Application.isPlaying)
		{
			var color = Color.yellow;
			Gizmos.color = color;

			float radius = Radius * 0.5f * m_DevourParams.x + m_DevourParams.y;
			Quaternion r0 = m_Body.m_Head.rotation * Quaternion.AngleAxis(m_DevourParams.z * 0.5f, Vector3.forward);
			Quaternion r1 = m_Body.m_Head.rotation * Quaternion.AngleAxis(-m_DevourParams.z * 0.5f, Vector3.forward);

			Vector3 point = m_Body.m_Head.position;

			Gizmos.DrawLine(point, point + r0 * Vector3.up * radius);
			Gizmos.DrawLine(point, point + r1 * Vector3.up * radius);

			color.a = 0.1f;
			Gizmos.color = color;
			Gizmos.DrawWireSphere(point, radius);
		}
	}

	public void SetRank(int rank)
	{
		m_Rank = rank;
	}
}
