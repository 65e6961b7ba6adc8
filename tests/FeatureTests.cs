/*
 * Plays single levels that show bar features: ice and mud materials, the teleporter, wind and
 * moving platforms. Each level starts with the tutorial marked as seen and the splash ended. The
 * assertions read the shake's position, its collider's material name, its rigidbody velocity and
 * the host's said lines. They step frames with Until, so each check waits for an event rather than
 * a fixed count. Some tests call the shake's material API directly or edit challenge fields and
 * restart the challenge to see the new values take effect.
 */
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using Xunit;

/// <summary>Ice and mud, the teleporter, the wind and the moving platforms.</summary>
public class FeatureTests
{
    private static Play Level(int level)
    {
        // Unlike Play.Begin, this sends no EnableGame exit; seenTutorial is saved as 1 instead.
        return new Play().Saved("Level", level, "seenTutorial", 1).Start().Do("frames 120", "exit SplashFinish", "frames 80");
    }

    private static Rigidbody2D Body(Play play) { return play.Shake.GetComponent<Rigidbody2D>(); }
    private static float X(Play play) { return play.Shake.transform.position.x; }
    /// <summary>
    /// The collider's sharedMaterial is read, so the name is the material the physics actually
    /// uses.
    /// </summary>
    private static string Material(Play play) { return play.Shake.GetComponent<Collider2D>().sharedMaterial.name; }

    private static AudioSource WindSound()
    {
        // Single also proves that exactly one Wind sound variation exists.
        return EngineHost.AllComponents().OfType<SoundGroupVariation>().Single(v => v.name == "Wind").VarAudio;
    }

    [Fact]
    public void IceCarriesTheShakeToTheFarGoalAndLeavingItRestoresTheMaterial()
    {
        using (var play = Level(3))
        {
            play.Do("pull 2.5");
            // Level events name the level one-based, so index 3 reports 4:1.
            Assert.True(play.Until(() => X(play) > 3f));
            Assert.Equal("Ice", Material(play));
            Assert.True(play.Until(() => X(play) > 5.7f));
            Assert.Equal("Default", Material(play));
            Assert.True(play.Until(() => play.Said("event: Slide:LevelFinished:4:1")));
        }
    }

    [Fact]
    public void ShakeRecreatedWhileTheOldOneSitsInMudTakesTheMudAfreshWhenItEnters()
    {
        using (var play = Level(4))
        {
            play.Do("pull 2.5");
            Assert.True(play.Until(() => Material(play) == "Mud"));
            // The new shake starts on Default even though the old one sat in mud.
            play.Game.RecreateMilkshake();
            play.Do("frames 1");
            Assert.Equal("Default", Material(play));
            // Setting the rigidbody position puts the new shake inside the mud area, so its enter
            // handling gives Mud again within two frames.
            Body(play).position = new Vector2(3.5f, Scene.BarTop);
            play.Do("frames 2");
            Assert.Equal("Mud", Material(play));
        }
    }

    [Fact]
    public void OverlappingMaterialsLeftInAnyOrderFallBackToTheLatestStillHeld()
    {
        using (var play = Level(0))
        {
            // Each add returns an id used for removal. Removing the older ice first leaves mud,
            // the latest still held; removing mud as well falls back to Default.
            int ice = play.Shake.AddPhysicsMaterial(new PhysicsMaterial2D("Ice"));
            int mud = play.Shake.AddPhysicsMaterial(new PhysicsMaterial2D("Mud"));
            play.Shake.RemovePhysicsMaterial(ice);
            Assert.Equal("Mud", Material(play));
            play.Shake.RemovePhysicsMaterial(mud);
            Assert.Equal("Default", Material(play));
        }
    }

    [Fact]
    public void TeleporterSwallowsTheShakeAndThrowsItOutOfTheExitAtItsAngleWithTheKeptSpeedPlusPartOfItsOwnMotion()
    {
        using (var play = Level(5))
        {
            play.Do("pull 2.2");
            Assert.True(play.Until(() => play.Said("anim: TeleporterEntry(Clone) Swallow")));
            // The speed when swallowed is the one the exit must keep.
            float speed = Body(play).velocity.magnitude;
            play.Do("frames 30");
            // During the transit the shake is shrunk to about half size and sits between the entry
            // and the exit.
            Assert.InRange(play.Shake.transform.localScale.x, 0.5f, 0.6f);
            Assert.InRange(X(play), 3.7f, 4f);
            Assert.True(play.Until(() => play.Said("anim: TeleporterExit(Clone) Exit")));
            Assert.True(play.Said("anim: TeleporterEntry(Clone) Throw"));
            Assert.InRange(X(play), 7f, 7.2f);
            Assert.Equal(1f, play.Shake.transform.localScale.x);
            // With the level's own exit data, the throw is horizontal at exactly the swallowed
            // speed.
            Assert.Equal(speed, Body(play).velocity.x, 3);
            Assert.True(play.Until(() => play.Said("event: Slide:LevelFinished:6:1")));

            play.Wait("state=Idle");
            play.Do("call Game.GoToLevel 5", "frames 100");
            LevelChallenge challenge = play.Levels.ActiveLevel.m_challenges[0];
            // The exit is tilted 30 degrees and moves over 2 s by up to 0.4 on each axis.
            // RestartChallenge applies these edits.
            challenge.m_teleporterExitAngle = 30;
            challenge.m_teleporterExitMovementTime = 2;
            challenge.m_teleporterExitMaxMovement = new Vector2(0.4f, 0.4f);
            play.Levels.RestartChallenge();
            play.Lines.Clear();
            play.Do("frames 20", "pull 2.2");
            Assert.True(play.Until(() => play.Said("anim: TeleporterEntry(Clone) Swallow")));
            speed = Body(play).velocity.magnitude;
            Transform exit = ((TeleporterExit)Object.FindObjectOfType(typeof(TeleporterExit))).transform;
            var exits = new List<Vector2>();
            while (!play.Said("anim: TeleporterExit(Clone) Exit"))
            {
                play.Do("frames 1");
                exits.Add(exit.position);
            }
            // This is the exit's velocity over the last five frames, taking each step as 1/60 s.
            // For example, a move of 0.05 gives 0.6 per second.
            Vector2 exitVelocity = (exits[^1] - exits[^6]) / (5 / 60f);
            Assert.NotEqual(0f, exitVelocity.y);
            // The expected throw is the kept speed turned by 30 degrees, plus half of the exit's x
            // motion and 0.9 of its y motion.
            Vector2 expected = (Vector2)(Quaternion.Euler(0, 0, 30) * new Vector3(speed, 0, 0)) + Vector2.Scale(exitVelocity, new Vector2(0.5f, 0.9f));
            Assert.Equal(expected.x, Body(play).velocity.x, 2);
            Assert.Equal(expected.y, Body(play).velocity.y, 2);
            Assert.Equal(30f, Body(play).rotation, 2);
        }
    }

    [Fact]
    public void GoalsTheShakeWasInAreLeftWhenItIsSwallowed()
    {
        using (var play = Level(5))
        {
            // Moving the first goal object to 3.5 puts it where the shake is swallowed. The
            // expected Missed event shows that being swallowed leaves the goal.
            play.Levels.ActiveLevel.m_challenges[0].m_objects[0].m_position = 3.5f;
            play.Levels.RestartChallenge();
            play.Do("frames 20", "pull 2.2");
            Assert.True(play.Until(() => play.Said("event: Slide:Missed:6:1")));
        }
    }

    [Fact]
    public void WindyChallengeTurnsItsDisplayAndPushesEachBodyByItsMassWithItsSoundUntilACalmLevel()
    {
        using (var play = Level(6))
        {
            Vector2 wind = play.Levels.GetWindDirection();
            Assert.True(play.Said("anim: WindDisplay show"));
            Assert.Single(play.Game.GetBackground().transform.Cast<Transform>(), t => t.name == "Wind");
            Assert.Equal(play.Game.AudioController.GetPitchForWind(wind.magnitude), WindSound().pitch, 3);
            var forces = EngineHost.AllComponents().OfType<ConstantForce2D>().ToList();
            // Exactly three bodies carry wind forces, in this order, each scaled by its own mass.
            Assert.Equal(new[] { "Milkshake(Clone)", "Straw", "Foam" }, forces.Select(f => f.name));
            foreach (ConstantForce2D force in forces)
                Assert.Equal(wind.x * force.GetComponent<Rigidbody2D>().mass, force.force.x, 5);

            BackingBoard board = (BackingBoard)Object.FindObjectOfType(typeof(BackingBoard));
            Transform display = board.transform.FindChild("WindDisplay");
            Assert.Equal(90f, display.FindChild("WindDirection").localRotation.eulerAngles.z, 2);
            Assert.Equal(180f, play.Game.GetBackground().transform.FindChild("Wind").localRotation.eulerAngles.z, 2);
            Transform dial = display.FindChild("WindSpeed");
            float before = dial.localRotation.eulerAngles.z;
            play.Do("frames 1");
            // Adding 360 before the modulo keeps a wrap positive: going from 1 to 359 degrees
            // counts as 2, not -358.
            float turned = (before - dial.localRotation.eulerAngles.z + 360f) % 360f;
            // The wind strength is its magnitude over the board's maximum, clamped to 1, before
            // the spin curve is applied.
            float strength = Mathf.Min(wind.magnitude / board.m_maxSpinInputVel, 1f);
            Assert.Equal(board.m_windSpinFactor * board.m_windSpinFactor * board.m_spinSpeedCurve.Evaluate(strength), turned, 2);

            play.Do("pull 2.5");
            Assert.True(play.Until(() => play.Said("event: Slide:LevelFinished:7:1")));
            Assert.True(play.Until(() => play.Said("sound: Wind stop")));
            // The state shows levels one-based, so level=8 is the calm next level; no wind forces
            // remain there.
            play.Wait("level=8 challenge=1 state=Idle");
            Assert.Empty(EngineHost.AllComponents().OfType<ConstantForce2D>());
        }
    }

    [Fact]
    public void CrashWithAnAssistRepicksTheWindForTheSoundAndTheNewShake()
    {
        using (var play = Level(6))
        {
            play.Do("call Game.GiveAdAssist");
            // The set starts with the first wind. Across the starting wind and three crashes,
            // exactly two distinct x values must appear, and each new wind updates both the pitch
            // and the new shake's force.
            var winds = new HashSet<float> { play.Levels.GetWindDirection().x };
            for (int i = 0; i < 3; i++)
            {
                play.Do("pull 5");
                play.Wait("state=Idle");
                Vector2 wind = play.Levels.GetWindDirection();
                winds.Add(wind.x);
                Assert.Equal(play.Game.AudioController.GetPitchForWind(wind.magnitude), WindSound().pitch, 3);
                Assert.Equal(wind.x * Body(play).mass, play.Shake.GetComponent<ConstantForce2D>().force.x, 5);
            }
            Assert.Equal(2, winds.Count);
        }
    }

    [Fact]
    public void ShakeRidingTheMovingPlatformIntoItsGoalCountsAsStopped()
    {
        using (var play = Level(7))
        {
            play.Do("pull 2.5");
            // The limit is 400 frames.
            Assert.True(play.Until(() => play.Said("event: Slide:LevelFinished:8:1"), 400));
        }
    }
}
