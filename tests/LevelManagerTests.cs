/*
 * Checks how LevelManager turns a level's CreateGeometry result into the bar: a "Bar" child holds
 * "Collider<n>" groups, each with one polygon path per island and goal objects sized to the goal
 * islands. Also checks that a change of challenge rebuilds the bar and replaces the shake, and how
 * perfect strings merge and count.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The game's LevelManager: the bar built from Level.CreateGeometry, changes of challenge, perfects.</summary>
public class LevelManagerTests
{
    private static Transform Group(LevelManager levels, int group)
    {
        return levels.transform.FindChild("Bar").FindChild("Collider" + group);
    }

    [Fact]
    public void LevelWithGoalsBuildsTheIslandsOfCreateGeometryWithCollidersAndGoalObjects()
    {
        using (var play = new Play().Saved("Level", 2).Start())
        {
            LevelManager levels = play.Levels;
            // Geometry is asked for again for challenge 0, so its islands can be compared with
            // what the bar built.
            GeometryResult geometry = levels.ActiveLevel.CreateGeometry(levels, 0);
            Transform group = Group(levels, 0);
            PolygonCollider2D collider = group.GetComponent<PolygonCollider2D>();
            Assert.Equal(8, group.gameObject.layer);
            Assert.True(group.GetComponent<Rigidbody2D>().isKinematic);
            Assert.Equal(3, geometry.m_islands.Count);
            Assert.Equal(geometry.m_islands.Count, collider.pathCount);

            Island goal = geometry.m_islands.Single(i => i.m_objectType.m_name == "Goal");
            GoalObject goalObject = group.gameObject.GetComponentInChildren<GoalObject>();
            // The goal object is centred between the first and last top points of its island and
            // is as wide as their span. For example, top x values 2 and 4 give a centre of 3 and a
            // width of 2.
            Assert.Equal((goal.m_topPoints.First().x + goal.m_topPoints.Last().x) / 2, goalObject.transform.localPosition.x, 3);
            Assert.Equal(goal.m_topPoints.Last().x - goal.m_topPoints.First().x, goalObject.GetComponent<BoxCollider2D>().size.x, 3);
            // A downward ray at x 1.5 lands on the bar top.
            Assert.Equal(Scene.BarTop, levels.RayCast(1.5f, -1), 3);
        }
    }

    [Fact]
    public void ChangeOfChallengeRebuildsTheBarAndRecreatesTheShake()
    {
        using (var play = new Play().Saved("Level", 2, "seenTutorial", 1))
        {
            play.Start().Do("frames 120", "exit SplashFinish", "frames 80");
            Milkshake first = play.Shake;
            float firstGoal = Group(play.Levels, 0).gameObject.GetComponentInChildren<GoalObject>().transform.position.x;
            play.Levels.NextLevel();
            play.Do("frames 1");
            Assert.Equal(1, play.Levels.ActiveChallengeIndex);
            // Unity's overloaded == reports a destroyed object as null, which a plain null
            // assertion would not see.
            Assert.True(first == null);
            Assert.NotNull(play.Shake);
            Assert.NotEqual(firstGoal, Group(play.Levels, 0).gameObject.GetComponentInChildren<GoalObject>().transform.position.x);
        }
    }

    [Fact]
    public void PerfectsMergeAsOrAndCount()
    {
        using (var play = new Play().Saved("Perfect", "1010").Start())
        {
            // 1010 OR 0110 gives 1110, padded with 0 to the endless level's length. The count and
            // the lookups still read the saved 1010: index 2 is set, index 1 is not, and there are
            // two in all.
            string merged = play.Levels.MergePerfects("0110");
            Assert.Equal(Scene.EndlessLevel, merged.Length);
            Assert.StartsWith("11100", merged);
            Assert.Equal(2, play.Levels.GetPerfectCount());
            Assert.True(play.Levels.HasUserPerfectedLevel(2));
            Assert.False(play.Levels.HasUserPerfectedLevel(1));
        }
    }
}
