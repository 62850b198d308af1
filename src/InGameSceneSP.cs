/*
 * Runs a single-player arena in-process. It keeps the list of SlitherSP snakes, which add
 * themselves on Start and remove themselves on destroy. It answers collision queries against a
 * circular border and other bodies, and it spawns beans through BeanManager using ids it numbers
 * itself. Beans dropped by a dead snake carry a score value in a side dictionary, which is read
 * and removed when they are eaten. Two repeating timers sort the snakes by score, assign ranks,
 * and send rank and minimap messages through GameNetManager.LocalRpc. Awake must set Inst before
 * any snake's Start runs, because snakes reach the scene only through it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class InGameSceneSP : InGameScene
{
	public float		m_Radius = 50.0f;
	public Transform	m_Border;
	public float		m_TimeLimit;

	public float		m_MiniMapSyncInterval = 1;
	public int			m_MiniMapSyncCount = 10;

	public float		m_RankSyncInterval = 1;
	public int			m_RankSyncCount = 10;

	public int			m_HeadTestStart = 2;
	public int			m_HeadTestEnd = 2;

	public float		m_ScoreScale = 100;

	public float		m_DieScoreBase = 250;
	public float		m_DieScorePercent = 0.6f;
	public float		m_DieScoreCountRatio = 2.5f;
	public float		m_DieScoreVisualScale = 0.5f;
	public float		m_DieScoreRandValueMin = 0.8f;
	public float		m_DieScoreRandValueMax = 1.2f;
	public float		m_DieScoreRandOffset = 0.7f;

	public float		m_AccelarateScoreLost = 0.3f;
	public float		m_AccelarateScoreInterval = 0.3f;
	public float		m_AccelarateScoreRatio = 2.0f;

	public AnimationCurve m_ScoreToWidth;
	public AnimationCurve m_ScoreToLength;

	private List<SlitherSP>				m_Slithers = new List<SlitherSP>();
	/// <summary>
	/// Maps bean id to the raw score a snake-dropped bean is worth. This is kept apart from the
	/// visual size handed to BeanManager.
	/// </summary>
	private Dictionary<uint, float>		m_BeanFromSlithers	= new Dictionary<uint, float>();
	/// <summary>
	/// Pre-incremented in GenerateBean, so the first bean id is 1.
	/// </summary>
	private uint						m_NextBeanID;
	/// <summary>
	/// Counts kills for the local player only; see IncrementTotalKill.
	/// </summary>
	private int							m_TotalKill;

	private float						m_StartTime;

	private GameMessages.RpcMiniMapSync m_MiniMap	= new GameMessages.RpcMiniMapSync();
	private GameMessages.RpcRankSync	m_Rank		= new GameMessages.RpcRankSync();

	public static InGameSceneSP Inst;

	protected void Awake()
	{
		Inst = this;

		// Without login info the scene switches to Loading and returns before the timers and
		// base.Awake run.
		if (LocalPlayerDatabase.LoginInfo == null)
		{
			SceneManager.LoadScene("Loading");
			return;
		}

		m_StartTime = Time.time;

		GameSettings.Inst.ReLoadLocalResources();

		SetBorderRadius(m_Radius);

		// A zero or negative interval disables the repeating update.
		if (m_RankSyncInterval > 0)
			InvokeRepeating("UpdateRank", 0.5f, m_RankSyncInterval);
		if (m_MiniMapSyncInterval > 0)
			InvokeRepeating("UpdateMiniMap", 1.0f, m_MiniMapSyncInterval);

		base.Awake();
	}

	private void UpdateRank()
	{
		// Sorts the shared list in place by descending score, so rank 1 is the top scorer.
		// UpdateMiniMap reads the front of this same list, so it sends the leaders as of the
		// latest rank pass.
		m_Slithers.Sort((a, b) => b.Score.CompareTo(a.Score));
		for (int i=0; i < m_Slithers.Count; ++i)
		{
			m_Slithers[i].SetRank(i+1);
		}

		int size = Mathf.Min(m_Slithers.Count, m_RankSyncCount);
		m_Rank.totalPlayerNum = m_Slithers.Count;

		// The message arrays are reused and only reallocated when the entry count changes.
		if (m_Rank.topRanks == null || m_Rank.topRanks.Length != size)
			m_Rank.topRanks = ArrayUtility.Create<GameMessages.RankInfo>(size);

		for (int i=0; i < size; ++i)
		{
			m_Rank.topRanks[i].id = m_Slithers[i].ID;
			m_Rank.topRanks[i].score = m_Slithers[i].Score;
		}

		GameNetManager.Inst.LocalRpc(m_Rank);
	}

	private void UpdateMiniMap()
	{
		int size = Mathf.Min(m_Slithers.Count, m_MiniMapSyncCount);
		if (m_MiniMap.slithers == null || m_MiniMap.slithers.Length != size)
			m_MiniMap.slithers = ArrayUtility.Create<GameMessages.MiniSlitherInfo>(size);

		for (int i=0; i < size; ++i)
		{
			m_MiniMap.slithers[i].id = m_Slithers[i].ID;
			// Points[0] is the head, so every listed snake needs at least one point.
			m_MiniMap.slithers[i].head = m_Slithers[i].Points[0];
		}

		GameNetManager.Inst.LocalRpc(m_MiniMap);
	}

	// Border

	public void SetBorderRadius(float radius)
	{
		m_Radius = radius;
		// A radius of 0.01 or less hides the border. OverlapBorder and GenerateRandomBeans treat a
		// radius below 0.01 as having no border.
		if (radius <= 0.01f)
		{
			m_Border.gameObject.SetActive(false);
		}
		else
		{
			// The centre sits at (r, r), so the arena spans from the origin to 2r on each axis.
			m_Border.transform.position = new Vector3(radius, radius, 0);
			m_Border.localScale = Vector3.one * radius;
		}
	}

	public override uint OverlapAnyOtherSlitherBody(SlitherBody body, float offsetX = 0)
	{
		// offsetX moves the probe along the head's up vector, the direction of travel.
		Vector2 point = body.m_Head.position + body.m_Head.up * offsetX;

		for (int i=0; i < m_Slithers.Count; ++i)
		{
			var other = m_Slithers[i].Body;
			if (other == body || other.Dying)
				continue;

			// The bounding-box test is a cheap rejection before the per-point distance checks.
			if (!other.BoundingBox.Contains(point))
				continue;

			if (OverlapSlitherBody(point, body.MeshScale, other))
				return m_Slithers[i].ID;
		}

		// 0 means no hit; snake ids start at 1.
		return 0;
	}

	public override bool OverlapBorder(SlitherBody body, float offsetX = 0)
	{
		if (m_Radius < 0.01f)
			return false;

		Vector2 point = body.m_Head.position + body.m_Head.up * offsetX;
		// Adds a margin scaled by body width to the centre distance. For example, MeshScale 2 with
		// threshold 1 adds 1, and a threshold of 0.5 adds nothing.
		float radius = Vector3.Distance(point, m_Border.transform.position) + body.MeshScale * (m_CollisionThreshold - 0.5f);

		return radius >= m_Radius;
	}

	private bool OverlapSlitherBody(Vector2 point, float radiusA, SlitherBody b)
	{
		// The hit distance is the mean of both widths times the threshold, compared squared. For
		// example, widths 1 and 3 with threshold 1 give 2, squared 4.
		float radiusB = (b.MeshScale + radiusA) * 0.5f * m_CollisionThreshold;
		radiusB *= radiusB;

		var points = b.ServerPoints;

		// The last m_HeadTestEnd points of the other body are never tested.
		for (int i=0; i < points.Length-m_HeadTestEnd; ++i)
		{
			float sqrLen = (points[i] - point).sqrMagnitude;

			if (sqrLen < radiusB)
			{
				// For a hit among the first m_HeadTestStart points, the probing body overlaps only
				// if it is thinner than b; equal widths count as no hit.
				if (i < m_HeadTestStart)
					return radiusA < b.MeshScale;
				else
					return true;
			}
		}

		return false;
	}

	// Bean

	public void GenerateRandomBeans(int count, float minValue, float maxValue, float stdDev)
	{
		if (m_Radius < 0.01f)
			return;
		
		Vector2 center = m_Border.transform.position;
		// Squared limit one unit inside the edge, so random beans never touch the border.
		float maxRadius = (m_Radius-1) * (m_Radius-1);

		int i = 0;
		// The spread grows with the square root of the radius. The loop redraws until count beans
		// fall inside, so a large stdDev can need many draws.
		float S = Mathf.Sqrt(m_Radius) * stdDev;
		while (i < count)
		{
			Vector2 g = MathUtility.GaussianRandom2D(S);
			if (g.sqrMagnitude < maxRadius)
			{
				GenerateBean(g + center, Random.Range(minValue, maxValue));
				++i;
			} 
		}
	}

	public void GenerateBeansFromShape(ShapeSampler shape, float minValue, float maxValue, bool local)
	{
		List<Vector3> points = shape.Sample();

		for (int i=0; i < points.Count; ++i)
		{
			Vector3 p = points[i];

			if (local)
			{
				Transform head = PlayerController.Inst.Body.m_Head;
				// In local mode the sample coordinates are taken in the player head's frame.
				p = head.position + p.x * head.right + p.y * head.up + p.z * head.forward;
			}

			GenerateBean(p, Random.Range(minValue, maxValue));
		}
	}

	public uint GenerateBean(Vector2 point, float value)
	{
		GameMessages.BeanInfo info = new GameMessages.BeanInfo();
		info.id = ++m_NextBeanID;
		info.pos = point;
		info.value = value;

		BeanManager.Inst.AddBean(info);
		return info.id;
	}

	public void GenerateBeansFromSlither(SlitherSP slither)
	{
		// Example: radius 1, 20 points and ratio 2.5 give 50 beans, or 2.5 per point.
		int count = (int)(slither.Radius * slither.Points.Count * m_DieScoreCountRatio);
		float averageCount = (float)count / slither.Points.Count;

		// Splits base plus a share of the displayed score evenly over all beans. Dividing by
		// m_ScoreScale turns it back into the raw units that AddScore adds.
		float value = (m_DieScoreBase + slither.Score * m_DieScorePercent) / (count * m_ScoreScale);

		float curCount = 0;
		for (int i=0; i < slither.Points.Count; ++i)
		{
			// Carries the fraction forward, so 2.5 per point drops 2, 3, 2, 3 beans and so on.
			float _curCount_ = averageCount + curCount;
			int fullCount = (int)_curCount_;
			curCount = _curCount_ - fullCount;

			for (int j=0; j < fullCount; ++j)
			{
				Vector2 offset = Random.insideUnitCircle * slither.Radius * 0.5f * m_DieScoreRandOffset;
				float rand = Random.Range(m_DieScoreRandValueMin, m_DieScoreRandValueMax);

				// Display size follows the snake's radius. The real value, scaled by a random
				// factor, goes into the dictionary.
				uint id = GenerateBean(slither.Points[i] + offset, m_DieScoreVisualScale * slither.Radius);
				m_BeanFromSlithers[id] = value * rand;

				SetBeanFromSlither(id, slither.Body.m_SkinID);
			}
		}
	}

	public bool GetBeanFromeSlitherValue(uint id, out float value)
	{
		return m_BeanFromSlithers.TryGetValue(id, out value);
	}
		
	public bool RemoveBeanFromeSlither(uint id)
	{
		return m_BeanFromSlithers.Remove(id);
	}

	public void SetBeanFromSlither(uint id, int skin)
	{
		GameMessages.BeanFromSlitherInfo info = new GameMessages.BeanFromSlitherInfo();
		info.beanIDs = new uint[] { id };
		info.skinID = skin;

		BeanManager.Inst.UpdateBean(info);
	}

	// Slither

	public void AddSlither(SlitherSP slither)
	{
		m_Slithers.Add(slither);
	}

	public void RemoveSlither(SlitherSP slither)
	{
		m_Slithers.Remove(slither);
	}

	public int GetTotalKill(uint id)
	{
		// Returns -1 for anyone but the local player.
		if (id != NativeLocalPlayerID)
			return -1;

		return m_TotalKill;
	}

	public void IncrementTotalKill(uint id)
	{
		if (id == NativeLocalPlayerID)
			m_TotalKill++;
	}

	public override List<Slither> Slithers
	{
		get { return UpdateCacheSlithers(m_Slithers); }
	}

	public override Slither FindSlither(string name)
	{
		for (int i = 0; i < m_Slithers.Count; ++i)
		{
			if (m_Slithers[i].Name == name)
				return m_Slithers[i];
		}

		return null;
	}

	public override Slither FindSlither(uint id)
	{
		for (int i = 0; i < m_Slithers.Count; ++i)
		{
			if (m_Slithers[i].ID == id)
				return m_Slithers[i];
		}

		return null;
	}

	public override void DestroyAllBean()
	{
		BeanManager.Inst.Clear();
		m_BeanFromSlithers.Clear();
	}

	public override void DestroyAllSlithers()
	{
		// Runs backwards so RemoveAt never shifts unvisited entries. Destroy is deferred, so the
		// later OnDestroy removal finds nothing left to remove.
		for (int i = m_Slithers.Count - 1; i >= 0 ; --i)
		{
			Destroy(m_Slithers[i].gameObject);
			m_Slithers.RemoveAt(i);
		}
	}

	public override float RadiusLimit
	{
		get { return m_Radius; }
	}

	public override float RemainingTime
	{
		// Not clamped; goes negative once the limit passes.
		get { return m_TimeLimit - (Time.time - m_StartTime); }
	}

	public override uint NativeLocalPlayerID
	{
		get
		{
			// Gives 0 when there is no player controller, the same value used for "no snake".
			return (uint)(PlayerController.Inst != null ? PlayerController.Inst.Snake.ID : 0);
		}
	}
} 
