// The rules the tutorial jobs rest on: the bean grid's queries, collision (border, body, tail tip,
// head-on), growth and the boost floor, and where beans are added back.
using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

/// <summary>
/// Rules are checked by calling the single-player scene's methods directly, with snakes placed by
/// Initialize and frames stepped where bodies need to update.
/// </summary>
public class TutorialRulesTests : GameTest
{
    /// <summary>
    /// A bare SpatialBased whose id and position are set freely for the grid tests.
    /// </summary>
    class Item : SpatialBased
    {
        public uint id; public Vector2 pos;
        public override uint Id { get { return id; } }
        public override Vector2 Pos { get { return pos; } }
    }

    static SlitherSP Player { get { return PlayerController.Inst.GetComponent<SlitherSP>(); } }

    void Tutorial()
    {
        StartTo("Guide2");
        Assert.True(HostApp.WaitUntil(() => PlayerController.Inst != null, 10));
        // All snakes but the player and the first other one are destroyed, so exactly one computer
        // snake is left for the Single call below.
        foreach (var s in Object.FindObjectsOfType<SlitherSP>().Where(s => s != Player).Skip(1))
            Object.DestroyImmediate(s.gameObject);
    }

    [Fact]
    public void GridFindsItemsStrictlyInRangeAcrossCellsAndClampsOutsiders()
    {
        var grid = new SpatialItemContainer<Item>();
        // An add before Initialize is not kept: Count stays 0.
        grid.Add(new Item { id = 9, pos = Vector2.one });
        Assert.Equal(0, grid.Count);
        // The 80 by 80 area from the origin in an 8 by 8 grid makes cells 10 wide, so x 9.5 and
        // 10.5 fall in different cells.
        grid.Initialize(Vector2.zero, new Vector2(80, 80), 8, 8);
        grid.Add(new Item { id = 1, pos = new Vector2(9.5f, 10) });
        grid.Add(new Item { id = 2, pos = new Vector2(10.5f, 10) });
        grid.Add(new Item { id = 3, pos = new Vector2(13, 10) });
        // A point far outside the area is still stored and counted.
        grid.Add(new Item { id = 4, pos = new Vector2(-50, 500) });
        grid.Add(new Item { id = 1, pos = new Vector2(70, 70) });
        // Five adds after Initialize give 4, the repeated id 1 not adding another.
        Assert.Equal(4, grid.Count);
        // Range 3 from (10, 10) finds ids 1 and 2 at 0.5 away but not id 3 at exactly 3, so the
        // range is strict.
        Assert.Equal(new uint[] { 1, 2 }, grid.FindInRange(new Vector2(10, 10), 3).Select(i => i.Id).OrderBy(i => i));
        // The outside item is found at its true position, 1 away from the query.
        Assert.Equal(new uint[] { 4 }, grid.FindInRange(new Vector2(-50, 499), 2).Select(i => i.Id));
        grid.Remove(2);
        Assert.Null(grid.Find(2));
        Assert.Equal(new uint[] { 1 }, grid.FindInRange(new Vector2(10, 10), 3).Select(i => i.Id));
    }

    [Fact]
    public void BorderBodyTailTipAndHeadOnDecideWhoDies()
    {
        Tutorial();
        var ai = Object.FindObjectsOfType<SlitherSP>().Single(s => s != Player);
        var scene = InGameSceneSP.Inst;
        // The ai at y 20 and the player at y 60, both heading +x, start apart; the step updates
        // the bodies.
        ai.Initialize(new Vector2(40, 20), Vector2.right);
        Player.Initialize(new Vector2(40, 60), Vector2.right);
        HostApp.Step();
        var head = Player.Body.m_Head;
        var points = ai.Body.ServerPoints;

        // The head dies once its centre plus (threshold - 0.5) of its width reaches the radius.
        float r = scene.m_Radius, w = Player.Body.MeshScale, edge = r - w * (scene.m_CollisionThreshold - 0.5f);
        // Worked example: with radius 40, width 1 and threshold 1 the edge is 39.5, so the head at
        // x 79.45 is clear and at 79.55 it touches.
        head.position = new Vector2(40 + edge - 0.05f, 40);
        Assert.False(scene.OverlapBorder(Player.Body));
        // The extra 0.1 margin covers the 0.05 gap.
        Assert.True(scene.OverlapBorder(Player.Body, 0.1f));
        head.position = new Vector2(40 + edge + 0.05f, 40);
        Assert.True(scene.OverlapBorder(Player.Body));

        // The last two points are never tested: just past the tip, within reach of them only, is safe.
        Vector2 tip = points[points.Length - 1], back = (tip - points[points.Length - 2]).normalized;
        // 0.6 past the tip is clear of the body, 0.4 past it hits, and the middle of the body
        // hits.
        head.position = tip + back * 0.6f;
        Assert.Equal(0u, scene.OverlapAnyOtherSlitherBody(Player.Body));
        head.position = tip + back * 0.4f;
        Assert.Equal(ai.ID, scene.OverlapAnyOtherSlitherBody(Player.Body));
        head.position = points[points.Length / 2];
        Assert.Equal(ai.ID, scene.OverlapAnyOtherSlitherBody(Player.Body));

        // Head to head: of two equal snakes neither dies; the thinner one does.
        head.position = points[0];
        // Equal sizes head on: nobody is returned.
        Assert.Equal(0u, scene.OverlapAnyOtherSlitherBody(Player.Body));
        // A bean of 5 half a unit ahead of the ai's head makes it wider than the player.
        scene.GenerateBean((Vector2)ai.Body.m_Head.position + (Vector2)ai.Body.m_Head.up * 0.5f, 5);
        Assert.True(HostApp.WaitUntil(() => ai.Body.MeshScale > Player.Body.MeshScale, 1));
        // ServerPoints is read again because the ai's head has moved since.
        head.position = ai.Body.ServerPoints[0];
        // Now the thinner player hits and the ai's id is returned.
        Assert.Equal(ai.ID, scene.OverlapAnyOtherSlitherBody(Player.Body));
    }

    [Fact]
    public void GrowthFollowsTheCurvesAndBoostStopsAtTheBaseScore()
    {
        Tutorial();
        var scene = InGameSceneSP.Inst;
        Player.Initialize(new Vector2(40, 30), Vector2.up);
        // A fresh snake holds the initial score times the scale, and boost is refused at that
        // score.
        Assert.Equal(Player.m_InitialScore * scene.m_ScoreScale, Player.Score);
        PlayerController.Inst.SetAccelarating(true);
        Assert.False(PlayerController.Inst.GetAccelarating());
        PlayerController.Inst.SetAccelarating(false);

        // A bean of 0.5 one unit ahead of the head must raise the score to 150 or more.
        scene.GenerateBean(new Vector2(40, 31), 0.5f);
        Assert.True(HostApp.WaitUntil(() => Player.Score >= 150, 1));
        // The curves take the score divided by the scale; width and length follow them.
        float score = Player.Score / scene.m_ScoreScale;
        Assert.Equal(scene.m_ScoreToWidth.Evaluate(score), Player.Radius);
        Assert.Equal(scene.m_ScoreToLength.Evaluate(score), Player.Length);
        // Points are spaced 0.2 apart: a length of 3.1 needs CeilToInt(15.5) = 16 points.
        Assert.Equal(Mathf.CeilToInt(Player.Length / 0.2f), Player.Points.Count);

        PlayerController.Inst.SetAccelarating(true);
        Assert.True(PlayerController.Inst.GetAccelarating());

        // Boost must end on its own, leaving a score of 100 and the point count of the length
        // curve at 1.
        Assert.True(HostApp.WaitUntil(() => !PlayerController.Inst.GetAccelarating(), 2));
        Assert.Equal(100, Player.Score);
        Assert.Equal(Mathf.CeilToInt(scene.m_ScoreToLength.Evaluate(1) / 0.2f), Player.Points.Count);
    }

    [Fact]
    public void BeansReturnNearSmallSnakesOnTheCentreSideAndADeadSnakesBeansCarryItsScore()
    {
        Tutorial();
        var scene = InGameSceneSP.Inst;
        Player.Initialize(new Vector2(60, 40), Vector2.up);
        scene.DestroyAllBean();
        // After the top-up, the check below looks from the head along -x, the centre side from x
        // 60.
        Assert.True(HostApp.WaitUntil(() => BeanManager.Inst.beanCount > 0, 3));
        // Each top-up puts two beans within twice the range of the head, on the arena centre's side.
        Assert.Equal(2, BeanManager.Inst.FindOverlapBeans(Player.Body.m_Head.position, -Vector2.right, 6.1f, -0.1f).Count);

        // A dying snake's beans are worth (base + percent * score) in all.
        float score = Player.Score;
        scene.DestroyAllBean();
        scene.GenerateBeansFromSlither(Player);
        var values = new List<float>();
        // Bean ids are not returned, so ids 1 to 99999 are probed for beans from the snake and
        // their values collected.
        for (uint id = 1; id < 100000; id++)
        {
            float v;
            if (scene.GetBeanFromeSlitherValue(id, out v))
                values.Add(v);
        }
        // The expected total is in unscaled units; the sum must lie between its random min and max
        // factors.
        float total = (scene.m_DieScoreBase + score * scene.m_DieScorePercent) / scene.m_ScoreScale;
        Assert.InRange(values.Sum(), total * scene.m_DieScoreRandValueMin, total * scene.m_DieScoreRandValueMax);
    }
}
