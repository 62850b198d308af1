/*
 * Stores items both by Id and in a fixed grid of buckets covering a rectangle from min to max.
 * Positions outside the rectangle fall into the edge cells. Initialize must run before Add; range
 * queries scan only the cells overlapping the query square, then filter by distance. Query results
 * share one reused list.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Items supply a unique Id used as the table key and a Pos used to choose a bucket.
/// </summary>
public abstract class SpatialBased
{
    public abstract uint Id { get; }
    public abstract Vector2 Pos{ get; }
}

public class SpatialItemContainer<T> where T : SpatialBased
{
    /// <summary>
    /// Id lookup, also used to reject duplicate Ids.
    /// </summary>
    private Dictionary<uint,T> m_Table = new Dictionary<uint, T>();

    // グリッドは固定。
    private List<T>[,] m_SpatialList = null;

    // Container の大きさは固定。
    private Vector2 m_Min;
    private Vector2 m_Max;
    private int m_Width;
    private int m_Height;

    // 取得したリストをキャッシュして、sorgaを減らすために。
    private List<T> m_CacheResult = new List<T>();

    // ================================================================
    // Public
    // ================================================================

    // Widthとheightは分割の数。
    public void Initialize(Vector2 min, Vector2 max, int width, int height)
    {
        // Buckets are created lazily; calling Initialize again replaces the grid but keeps
        // m_Table.
        m_SpatialList = new List<T>[width, height];
        m_Width = width;
        m_Height = height;
        m_Min = min;
        m_Max = max;
    }

    public void Add(T item)
    {
        // Ignored before Initialize, and for an Id already present.
        if (Initialized && !m_Table.ContainsKey(item.Id))
        {
            m_Table.Add(item.Id, item);
            GetBucket(item.Pos).Add(item);
        }
    }

    public void Remove(uint id)
    {
        if( m_Table.ContainsKey(id) )
        {
            var item  = m_Table[id];
            // The bucket is chosen from the current Pos, so an item whose Pos changed since Add is
            // looked for in a different bucket.
            GetBucket(item.Pos).Remove(item);
            m_Table.Remove(id);
        }
    }
    
    public T Find(uint id)
    {
        if( m_Table.ContainsKey(id) )
        {
            return m_Table[id];
        }
        return null;
    }

    public List<T> FindInRange( Vector2 pos, float range )
    {
        // ここのリストに範囲内のものを取得して返す
        m_CacheResult.Clear();

        if (Initialized == false)
        {
            return m_CacheResult;
        }

        // Comparing squared distances avoids a square root; the strict < excludes items exactly at
        // range.
        float rangeSq = range * range;
        
        int bucketXMin;
        int bucketYMin;
        // With min (0,0), max (100,100), a 10x10 grid, pos (25,25) and range 10, the corners
        // (15,15) and (35,35) give cells 1 to 3 on each axis, nine buckets.
        GetBucketIndex(pos - new Vector2(range,range), out bucketXMin, out bucketYMin);

        int bucketXMax;
        int bucketYMax;
        GetBucketIndex(pos + new Vector2(range, range), out bucketXMax, out bucketYMax);

        for( int i = bucketXMin; i <= bucketXMax; ++i)
        {
            for (int j = bucketYMin; j <= bucketYMax; ++j)
            {
                var bktItems = GetBucket(i, j);
                var n = bktItems.Count;
                for (int k = 0; k < n; ++k)
                {
                    var item = bktItems[k];
                    if ((item.Pos - pos).sqrMagnitude < rangeSq)
                    {
                        m_CacheResult.Add(item);
                    }
                }
            }
        }
        
        // The same list instance is returned by FindInRange and All and is cleared on their next
        // call or on Clear, so copy it to keep results.
        return m_CacheResult;
    }

    public List<T> All()
    {
        m_CacheResult.Clear();
        // Returned in the dictionary's enumeration order, not grid order.
        m_CacheResult.AddRange(m_Table.Values);
        return m_CacheResult;
    }

    public void Clear()
    {
        m_CacheResult.Clear();
        m_Table.Clear();
        if (m_SpatialList != null) {
            // Buckets are emptied but kept, so the grid stays initialized.
            for (int i = 0; i < m_Width; ++i)
            {
                for (int j = 0; j < m_Height; ++j)
                {
                    var bucket = m_SpatialList[i, j];
                    if (bucket != null)
                    {
                        bucket.Clear();
                    }
                }
            }
        }
    }

    // ================================================================
    // Properties
    // ================================================================
    public int Count
    {
        get
        {
            return m_Table.Count;
        }
    }

    public bool Initialized
    {
        get
        {
            return !(m_SpatialList == null);
        }
    }


    // ================================================================
    // Private
    // ================================================================
    private List<T> GetBucket( Vector2 pos)
    {
        int x;
        int y;
        GetBucketIndex(pos, out x, out y);
        return GetBucket(x, y);
    }

    private List<T> GetBucket(int x, int y)
    {
        // Creates the bucket on first access and stores it in the grid.
        var spot = m_SpatialList[x, y];
        if (spot == null)
        {
            spot = new List<T>();
            m_SpatialList[x, y] = spot;
        }
        return spot;
    }

    private void GetBucketIndex(Vector2 pos, out int x, out int y)
    {
        var normalized = MathUtility.Div(pos - m_Min, (m_Max - m_Min));
        // Clamping puts positions outside min and max into the nearest edge cell instead of
        // indexing out of range.
        x = Mathf.Clamp((int)(normalized.x * m_Width), 0, m_Width - 1);
        y = Mathf.Clamp((int)(normalized.y * m_Height), 0, m_Height - 1);
    }
}
