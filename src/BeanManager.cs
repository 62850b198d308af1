/*
 * Keeps every bean in a spatial container, animates the beans each frame, and rebuilds one mesh of
 * coloured quads from those inside the camera view. Beans arrive through AddBean or Refresh, and
 * UpdateBean recolours beans listed in a slither message. DevoureBean or Refresh marks a bean
 * devoured. From then on Update either pulls it toward its eater or fades it out, until its scale
 * turns negative; the bean is then removed and reported to its eater, if it has one. The container
 * is set up lazily on the first AddBean, and FindOverlapBeans queries the same container for game
 * logic.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BeanManager : MonoBehaviour
{
	/// <summary>
	/// The spatial container reads Id and Pos through these overrides. pos is the drawn position,
	/// which orbits or chases, while info.pos stays the anchor that LocalCircling orbits around.
	/// </summary>
	public class Bean : SpatialBased
	{
		public GameMessages.BeanInfo info;
		
		public Vector2 pos;
		
		public Color color;
		
		public float bornTime;
		public float devouredTime;
		
		/// <summary>
		/// Offset measured in blink periods. Random beans get 0–1; UpdateBean sets an offset that
		/// depends on the id.
		/// </summary>
		public float lightBlinkPhase;
		
		public float circlingRadius;
		public float circlingPeriod;
		public float circlingPhase;

		/// <summary>
		/// Distance to the eater's head at the moment of devouring, which DevouredMove uses to
		/// normalize its scale curve; 0 when there is no eater.
		/// </summary>
		public float devouredDistance;
		
		/// <summary>
		/// Nothing here clears this flag again, so a devoured bean only leaves through removal in
		/// Update.
		/// </summary>
		public bool devoured;
		public bool kill;
		public SlitherBody devouredTarget;

		public override uint Id {
			get {
				return info.id;
			}
		}

		public override Vector2 Pos {
			get {
				return pos;
			}
		}
	}

	public float m_BeanRadius = 0.2f;
	
	// blinking
	public float m_LightBlinkMagnitude = 0.2f;
	public float m_LightBlinkPeriod = 1f;
    /// <summary>
    /// Phase offset per bean id for beans listed in a slither message. With the default 1.0, ids
    /// differ by whole periods and blink in step; 0.1 would shift neighbouring ids by a tenth of a
    /// period.
    /// </summary>
    public float m_LightBlinkSlitherTiling = 1.0f;
    
	/// <summary>
	/// Time to grow from 0 to full scale, and also the fade-out time for a devoured bean that has
	/// no eater.
	/// </summary>
	public float m_StartScaleTweenDuration = 0.4f;
	
	public AnimationCurve m_DevouredSpeed; 
	public AnimationCurve m_DevouredSpeedKill;
	public AnimationCurve m_DevouredScale;
	public AnimationCurve m_DevouredScaleKill;
	/// <summary>
	/// A devoured bean farther than this from its eater's centre is removed at once, without
	/// animation.
	/// </summary>
	public float m_MaxDevouredDistance = 2.5f;
	public Vector2 m_DevouredCenterOffset = new Vector2(1, 0);
	
	public AnimationCurve m_ValueScale;

	/// <summary>
	/// Both curves are sampled at a uniform random 0–1 to give each bean its own orbit.
	/// </summary>
	public AnimationCurve m_RandomCircleRadius;
	public AnimationCurve m_RandomCirclePeriod;
	
	public static BeanManager Inst;
	
	SpatialItemContainer<Bean> m_Container = new SpatialItemContainer<Bean>();
	MeshFilter m_MeshFilter;
	Mesh m_Mesh;
	
	List<Vector3> m_Vertexes = new List<Vector3>();
	List<Vector2> m_UVs = new List<Vector2>();
	List<Color> m_Colors = new List<Color>();
	List<int> m_Triangles = new List<int>();
	
	/// <summary>
	/// Caches a random colour per skin id, so all beans tied to one skin share a colour for as long
	/// as this manager lives.
	/// </summary>
	Dictionary<int, Color> m_SkinColors = new Dictionary<int, Color>();
	
	void Awake() {
		m_MeshFilter = GetComponent<MeshFilter>();
		m_Mesh = new Mesh();
		m_Mesh.name = name;
		m_MeshFilter.mesh = m_Mesh;
		
		Inst = this;
	}

	/// <summary>
	/// Runs only while the container reports it is uninitialized. A RadiusLimit of 0.01 or less is
	/// treated as no limit and uses ±1,000,000 bounds.
	/// </summary>
	void Initialize()
	{
        if (!m_Container.Initialized)
		{
            if (InGameScene.Inst.RadiusLimit <= 0.01f)
            {
                m_Container.Initialize(-Vector2.one * 1000000, Vector2.one * 1000000, 8, 8);
            }
            else
            {
                m_Container.Initialize(Vector2.zero, Vector2.one * InGameScene.Inst.RadiusLimit * 2, 8, 8);
            }
		}
	}
	
	/// <summary>
	/// Adds a bean with no check for duplicate ids. bornTime is set to now so the bean scales in
	/// over m_StartScaleTweenDuration.
	/// </summary>
	public void AddBean(GameMessages.BeanInfo beanInfo)
	{
		Initialize();
		
		Bean bean = new Bean();
		bean.info = beanInfo;
		bean.bornTime = Time.time;
		bean.lightBlinkPhase = UnityEngine.Random.Range(0f, 1f);
		bean.circlingPhase = UnityEngine.Random.Range(0f, 1f);
		bean.circlingRadius = m_RandomCircleRadius.Evaluate(UnityEngine.Random.Range(0f, 1f));
		bean.circlingPeriod = m_RandomCirclePeriod.Evaluate(UnityEngine.Random.Range(0f, 1f));
		bean.color = RandomInitialColor();
		bean.pos = beanInfo.pos;
		
		m_Container.Add(bean);
	}
	
	/// <summary>
	/// Ids not found in the container are skipped. A radius of 0 pins the bean to its anchor.
	/// </summary>
	public void UpdateBean(GameMessages.BeanFromSlitherInfo beanFromSlitherInfo)
	{
		for(var i = 0;i < beanFromSlitherInfo.beanIDs.Length;++i)
		{
			var beanID = beanFromSlitherInfo.beanIDs[i];
			var bean = m_Container.Find(beanID);
			if (bean != null)
			{
				bean.circlingRadius = 0;
				bean.color = GetSkinColor(beanFromSlitherInfo.skinID);
				bean.lightBlinkPhase = -beanID * m_LightBlinkSlitherTiling;
			}
		}
	}

	Color GetSkinColor(int skinID)
	{
		if (m_SkinColors.ContainsKey(skinID))
		{
			return m_SkinColors[skinID];
		}
		
		var color = RandomInitialColor();
		m_SkinColors.Add(skinID, color);
		return color;
	}
	
	/// <summary>
	/// Unknown or already devoured beans are ignored, so only the first call for a bean takes
	/// effect. A null slither leaves the distance at 0, and DevouredMove then takes its fade path.
	/// </summary>
	public void DevoureBean(uint beanID, SlitherBody slither, bool kill)
	{
		var bean = m_Container.Find(beanID);
		if (bean != null && !bean.devoured)
		{
			bean.devoured = true;
			bean.kill = kill;
			bean.devouredTime = Time.time;
			bean.devouredTarget = slither;
			bean.devouredDistance = slither != null ? Vector2.Distance(bean.pos, slither.m_Head.position) : 0;
		}
	}

    /// <summary>
    /// Each live bean missing from the new list gets a devour with no eater, so it fades out. Then
    /// every listed bean is passed to AddBean, including ones already present.
    /// </summary>
    public void Refresh(GameMessages.BeanInfo[] beans)
    {
        var allBeansInScene = m_Container.All();
        for (var i = 0; i < allBeansInScene.Count; ++i)
        {
            var beanInScene = allBeansInScene[i];
            var beanID = beanInScene.info.id;
            if (!beanInScene.devoured && !ContainesBeanID(beans, beanID))
            {
                // If not exist in new list, play devoured animation!
                beanInScene.devoured = true;
                beanInScene.kill = false;
                beanInScene.devouredTime = Time.time;
                beanInScene.devouredTarget = null;
                beanInScene.devouredDistance = 0;
            }
        }

        for (var i = 0; i < beans.Length; ++i)
        {
            AddBean(beans[i]);
        }
    }

    private bool ContainesBeanID(GameMessages.BeanInfo[] beans, uint id)
    {
        for (int i = 0; i < beans.Length; ++i)
        {
            if (beans[i].id == id)
            {
                return true;
            }
        }

        return false;
    }
	
	/// <summary>
	/// The FindInRange list is filtered in place. With a unit direction and minCosDot 0.5, only
	/// beans within 60° of the direction survive. A bean exactly at fromPoint has a zero direction
	/// and a dot of 0.
	/// </summary>
	public List<Bean> FindOverlapBeans(Vector2 fromPoint, Vector2 direction, float range, float minCosDot)
	{
		var beansFound = m_Container.FindInRange(fromPoint, range);
		// The index advances only when nothing was removed, because RemoveAt shifts the next bean
		// into slot i.
		for(var i = 0;i < beansFound.Count;)
		{
			var toDirection = (beansFound[i].pos - fromPoint).normalized;
			var cosDot = Vector2.Dot(toDirection, direction);
			if (beansFound[i].devoured || cosDot < minCosDot)
			{
				beansFound.RemoveAt(i);
			}
			else
			{
				++i;
			}
		}
		
		return beansFound;
	}

	public void Clear()
	{
		m_Container.Clear();
	}

	public int beanCount {
		get {
			return m_Container.Count;
		}
	}
	
	void Update() {
		var camRect = PlayerCamera.Inst.m_ViewportBounds;
		// The culling rectangle is enlarged by 1 + 2×radius (1.4 with the defaults), so partly
		// visible quads are still drawn.
		camRect.Enlarge(1 + m_BeanRadius * 2);
		
		m_Vertexes.Clear();
		m_UVs.Clear();
		m_Colors.Clear();
		m_Triangles.Clear();
		
		var allBeans = m_Container.All();
		for(var i = 0;i < allBeans.Count;++i)
		{
			var bean = allBeans[i];
			// Example: 0.2 s after birth with a 0.4 s tween, the factor is 0.5 times the curve
			// value for this bean.
			var scale = Mathf.Clamp01((Time.time - bean.bornTime) / m_StartScaleTweenDuration) * m_ValueScale.Evaluate(bean.info.value);
			
			if (bean.devoured)
			{
				// DevouredMove may return -1, which makes scale negative and triggers removal
				// below.
				scale *= DevouredMove(bean);
			}
			else
			{
				LocalCircling(bean);
			}
			
			if (camRect.Contains(bean.pos) && scale > 0)
			{
				var dt = Time.time - bean.bornTime;
				// Blink factor in the alpha channel, between 1−2m and 1 times scale; with m = 0.2
				// it swings from 0.6 to 1.0. 6.28 is used as 2π.
				var lightFactor = (Mathf.Sin(6.28f * (dt / m_LightBlinkPeriod + bean.lightBlinkPhase)) * m_LightBlinkMagnitude + 1 - m_LightBlinkMagnitude) * scale;
				var color = new Color(bean.color.r, bean.color.g, bean.color.b, lightFactor);
				AddQuad(bean.pos, m_BeanRadius * scale, color, m_Triangles);
			}
			
			// Only a negative scale removes the bean; a scale of exactly 0 keeps it without
			// drawing it.
			if (scale < 0)
			{
				if (bean.devouredTarget != null)
				{
					bean.devouredTarget.OnDevoured(bean);
				}
				
				m_Container.Remove(bean.Id);
			}
		}
		
		// The mesh is rebuilt from scratch every frame out of the lists filled above.
		m_Mesh.Clear();
		
		m_Mesh.SetVertices(m_Vertexes);
		m_Mesh.SetColors(m_Colors);
		m_Mesh.SetUVs(0, m_UVs);
		m_Mesh.SetTriangles(m_Triangles, 0);
		
		m_Mesh.RecalculateBounds();
	}
	
	/// <summary>
	/// Appends one axis-aligned square with a half-size of r. The UVs match the corners, and the
	/// two triangles share the diagonal from vertex 1 to vertex 3.
	/// </summary>
	void AddQuad(Vector3 pos, float r, Color color, List<int> triangles)
	{
		var vi = m_Vertexes.Count;
		
		m_Vertexes.Add(pos + new Vector3(-r, -r, 0));
		m_Vertexes.Add(pos + new Vector3(-r, r, 0));
		m_Vertexes.Add(pos + new Vector3(r, r, 0));
		m_Vertexes.Add(pos + new Vector3(r, -r, 0));
		
		m_Colors.Add(color);
		m_Colors.Add(color);
		m_Colors.Add(color);
		m_Colors.Add(color);
		
		m_UVs.Add(new Vector2(0, 0));
		m_UVs.Add(new Vector2(0, 1));
		m_UVs.Add(new Vector2(1, 1));
		m_UVs.Add(new Vector2(1, 0));
		
		triangles.Add(vi);
		triangles.Add(vi + 1);
		triangles.Add(vi + 3);
		
		triangles.Add(vi + 1);
		triangles.Add(vi + 2);
		triangles.Add(vi + 3);
	}

	/// <summary>
	/// Returns a scale factor, or -1 to mean "remove now". With no eater: Min(1, 1 − dt/tween), so
	/// dt 0.2 with a 0.4 tween gives 0.5, and anything past 0.4 s is negative.
	/// </summary>
	float DevouredMove(Bean bean)
	{
		if (bean.devouredTarget == null)
		{
			return Mathf.Min(1, 1 - (Time.time - bean.devouredTime) / m_StartScaleTweenDuration);
		}

		var target = bean.devouredTarget;

		var slitherCenter = (Vector2)target.GetDevouredCenter();
		var d = slitherCenter - bean.pos;
		var distance = d.magnitude;
		if (distance > m_MaxDevouredDistance)
		{
			return -1;
		}

		var direction = d / distance;
		// Beans behind the head (negative dot) get none of the eater's own motion, only the pull
		// toward its centre.
		var cosDot = Mathf.Max(Vector2.Dot(direction, target.m_Head.up), 0);
		
		var dt = Time.time - bean.devouredTime;
		var curve = bean.kill ? m_DevouredSpeedKill : m_DevouredSpeed;

		// The faster slither is, the faster beans merge into it.
		var velocity = (curve.Evaluate(dt) + target.ServerSpeed.magnitude * 0.5f) * direction + target.ServerSpeed * cosDot;
		
		bean.pos += velocity * Time.deltaTime;

		// 'Devoured' with a bit tolerance.
		if (distance < velocity.magnitude * Time.deltaTime * 2)
		{
			return -1;
		}
		var scale = bean.kill ? m_DevouredScaleKill : m_DevouredScale;
		// Example: devoured 2 units away and now 1 unit away samples the curve at 0.5.
		return scale.Evaluate(Mathf.Clamp01(distance / bean.devouredDistance));
	}
	
	/// <summary>
	/// One revolution per circlingPeriod around the anchor. Sin on x and cos on y put phase 0
	/// directly above the anchor.
	/// </summary>
	void LocalCircling(Bean bean)
	{
		var theta = 6.28f * ((Time.time - bean.bornTime) / bean.circlingPeriod + bean.circlingPhase);
		var x = bean.circlingRadius * Mathf.Sin(theta);
		var y = bean.circlingRadius * Mathf.Cos(theta);
		bean.pos = bean.info.pos + new Vector2(x, y);		
	}
	
	Color RandomInitialColor()
	{
		Color color = new Color();
		// Random hue, saturation 0.3–1, full value.
		color = UnityEngine.Random.ColorHSV(0, 1, 0.3f, 1, 1, 1);
		color.a = 1;
		return color;
	}

	void OnDrawGizmosSelected()
	{
		// Gizmos are drawn only in play mode, when the container holds beans.
		if (Application.isPlaying)
		{
			var allBeans = m_Container.All();
			for (var i = 0; i < allBeans.Count; ++i)
			{
				var bean = allBeans[i];
				
				Gizmos.DrawWireSphere(bean.pos, m_BeanRadius);
			}
		}
	}
}
