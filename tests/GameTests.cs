/*
 * Tests that drive the built game scene only through text commands ("wait N", "click", "press",
 * "release", "revive", "continue") passed to Game.Command, then read the state of the player, the
 * UI and the spawned objects. Game.Build sets up a scene, and StartRun then leaves the start
 * screen. Until advances 0.02 s frames while polling a condition. Slope swaps the endless terrain
 * for a fixed straight line. Every test shares the static singletons, one prefs file and the
 * process console, so the assembly attribute below runs them one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gameplay.Player;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the scene that the start builds, through its own commands, one job a test.
/// </summary>
public class GameTests
{
    /// <summary>
    /// Every test instance uses this same path, which is why running tests in parallel is turned
    /// off for the assembly.
    /// </summary>
    static readonly string prefs = Path.Combine(Path.GetTempPath(), "rider-tests-playerprefs.txt");
    /// <summary>
    /// xUnit makes a new instance for each test, so each test's captured console text starts empty;
    /// tests search it for "ad shown".
    /// </summary>
    readonly StringWriter output = new StringWriter();

    public GameTests()
    {
        // Removing the file before the variable is set lets player data start from its defaults,
        // which PlayerDataIsKeptWithDefaultsWhenUnset checks; File.Delete does not throw when the
        // file is absent.
        File.Delete(prefs);
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", prefs);
        Console.SetOut(output);
    }

    /// <summary>
    /// These are read again on every access, so after a second Game.Build in the same test they
    /// point at the new scene's objects.
    /// </summary>
    static PlayerController player => PlayerController.instance;
    static UIManager ui => UIManager.instance;
    static Rigidbody2D body => player.GetComponent<Rigidbody2D>();
    static EdgeCollider2D ground => GameManager.instance.zippyTerrain2DEndless.GetComponent<EdgeCollider2D>();

    static void Play(params string[] commands)
    {
        foreach (var command in commands)
        {
            Game.Command(command);
        }
    }

    static void StartRun()
    {
        // The 0.1 s wait before the click matches the one StartScreenWaitsWithTheSavedBest uses
        // before it checks the idle screen.
        Game.Build();
        Play("wait 0.1", "click");
    }

    /// <summary>
    /// Plays frame by frame until the condition holds, for at most the given seconds.
    /// </summary>
    static void Until(Func<bool> condition, float seconds = 30f)
    {
        // Fifty 0.02 s frames make a second, so the 30 s default allows up to 1500 waits. The
        // condition is checked before each wait, so the loop stops as soon as it holds.
        for (int frame = 0; frame < seconds * 50 && !condition(); frame++)
        {
            Play("wait 0.02");
        }
        // The condition is evaluated again here, so a timeout fails the test; a lambda with side
        // effects runs one extra time.
        Assert.True(condition());
    }

    /// <summary>
    /// Lays the ground for good as a straight line at this slope, just under the rider.
    /// </summary>
    static void Slope(float degrees)
    {
        // Turning the endless terrain off stops it from rewriting the points set below.
        GameManager.instance.zippyTerrain2DEndless.enabled = false;
        // Degrees to radians, then the rise per unit run: -30 gives about -0.577.
        float tan = MathF.Tan(degrees * MathF.PI / 180f);
        Vector2 under = player.transform.position - new Vector3(0f, 0.5f, 0f);
        // A two-point line from 100 units behind to 5000 ahead; at -30 the far end is about 2887
        // units lower.
        ground.points = new[] { under + new Vector2(-100f, -100f * tan), under + new Vector2(5000f, 5000f * tan) };
    }

    /// <summary>
    /// Stones that the rider passes through, for tests of what a stone hit would cut short.
    /// </summary>
    static void HarmlessStones() => GameManager.instance.stonePrefab.tag = "Untagged";

    /// <summary>
    /// Only objects active in the hierarchy count, so hidden or inactive spawns are left out.
    /// </summary>
    static List<GameObject> Live<T>() where T : Component =>
        Engine.objects.Where(o => o.activeInHierarchy && o.GetComponent<T>() != null).ToList();

    static bool Shows(Component component) => component.gameObject.activeInHierarchy;

    /// <summary>
    /// Jumps, holds for the given seconds, releases and waits for the landing.
    /// </summary>
    static void Jump(float hold)
    {
        Play("press", "wait " + hold, "release");
        // Jumps are expected to finish within 5 s of the release.
        Until(() => !player.onJump, 5f);
    }

    [Fact]
    public void StartScreenWaitsWithTheSavedBest()
    {
        Items.bestScore = 7;
        Game.Build();
        Play("wait 0.1");

        // The idle rider sits at (14, 194.5) with a static body until the first click.
        Assert.Equal(new Vector2(14f, 194.5f), (Vector2)player.transform.position);
        Assert.Equal(RigidbodyType2D.Static, body.bodyType);
        Assert.True(Shows(player.playText) && player.playerAboveGo.activeSelf && Shows(ui.tutorial));
        Assert.False(Shows(player.bestScoreText) || Shows(player.bestScoreValue) || Shows(ui.scoreText) || Shows(ui.gameOverText));
        Assert.Equal("7", ui.bestScoreText.text);
    }

    [Fact]
    public void ClickStartsARunWithoutJumping()
    {
        StartRun();

        Assert.True(player._isGameStarted && ui.isSecondChance && player.trail.enabled);
        Assert.Equal(RigidbodyType2D.Dynamic, body.bodyType);
        Assert.False(player.onJump);
        Assert.False(Shows(ui.tutorial) || ui.endGamePanel.activeSelf);
        Assert.True(ui.ingamePanel.activeSelf && Shows(ui.scoreText));
        Assert.Equal("0", ui.scoreText.text);
    }

    [Fact]
    public void RiderFollowsTheSlopeAndTheCameraLeads()
    {
        StartRun();
        Slope(-30f);
        Play("wait 1");

        // At -30 the velocity points along the slope at 37 units a second: x is 37·cos30 ≈ 32.04
        // and y is -18.5.
        Assert.Equal(37f * MathF.Cos(MathF.PI / 6f), player.lastVel.x, 0.01f);
        Assert.Equal(-37f * MathF.Sin(MathF.PI / 6f), player.lastVel.y, 0.01f);
        // A -30 degree tilt reads back as 330 because eulerAngles wraps into 0–360.
        Assert.Equal(330f, player.spriteToRotateGo.transform.eulerAngles.z, 0.01f);
        Assert.Equal(player.transform.position.x + 11f, Camera.main.transform.position.x);

        // A second build in the same test; the static properties now resolve to the new player.
        Game.Build();
        player.transform.position = new Vector3(0f, 194.5f, 0f);
        Play("wait 0.02");
        Assert.Equal(12f, player.transform.position.x);
    }

    [Fact]
    public void ScoreGrowsAndTheBestIsSavedAtOnce()
    {
        Items.bestScore = 3;
        StartRun();
        Play("wait 1");

        // Starting from 0, one second of riding gives a score of 4 or 5, which passes the saved
        // best of 3, so the best follows the score during the run.
        Assert.InRange(player.score, 4, 5);
        Assert.Equal(player.score, Items.bestScore);
        Assert.Equal(player.score.ToString(), ui.bestScoreText.text);
    }

    [Fact]
    public void ClickJumpsOncePerAirtimeAndHoldingSpins()
    {
        StartRun();
        Slope(-30f);
        Play("wait 0.5", "press");
        float rise = body.velocity.y;
        Play("wait 0.4");

        Assert.True(player.onJump && rise > 0f);
        Assert.Equal(player.jumpedSprite, player.spriteRenderer.sprite);
        // After 0.4 s of holding, the spinning sprite has reached 105 degrees.
        Assert.Equal(105f, player.spriteToRotateGo.transform.eulerAngles.z, 0.1f);

        Play("release");
        Assert.Equal(10f, player.targetRotation);
        Assert.Equal(102f, player.lastRotation, 0.1f);

        float falling = body.velocity.y;
        // A second click while in the air must not add lift; the vertical speed keeps falling.
        Play("click");
        Assert.True(body.velocity.y < falling);
    }

    [Fact]
    public void CrashLandingEndsTheRunAndDisarmsTheDecoys()
    {
        StartRun();
        Slope(-30f);
        // Waiting for a decoy first keeps the Assert.All below from passing trivially on an empty
        // list.
        Until(() => Live<FakePlayer>().Count > 0);
        // A 0.66 s hold on this slope lands the rider badly enough to end the run.
        Jump(0.66f);

        Assert.False(player._isAlive);
        Assert.True(Shows(player.bestScoreValue) && Shows(player.bestScoreText) && ui.endGamePanel.activeSelf);
        Assert.Equal(player.score.ToString(), player.bestScoreValue.text);
        Assert.All(Live<FakePlayer>(), decoy => Assert.False(decoy.GetComponent<CircleCollider2D>().enabled));
    }

    [Theory]
    [InlineData(-30f, 0f, "")]
    [InlineData(-15f, 1.3f, "")]
    [InlineData(-30f, 1.3f, "FLiP! +100 PERFECT X2!")]
    public void LandingIsPerfectOnlyAfterAFlipOntoASteepDownhill(float slope, float hold, string texts)
    {
        StartRun();
        Slope(slope);
        Play("wait 0.5");
        Jump(hold);

        Assert.True(player._isAlive);
        // Joins the texts of whichever popups are visible, giving "" when neither is shown.
        Assert.Equal(texts, string.Join(" ", new[] { ui.crushAndFlipText, ui.perfectText }.Where(Shows).Select(t => t.text)));
    }

    [Fact]
    public void FlipBonusDoublesUpToEightAndFallsBackAfterTheWindow()
    {
        StartRun();
        Slope(-45f);
        // Harmless stones keep the five jumps from being cut short by a stone.
        HarmlessStones();
        var bonuses = new List<string>();
        // Pairs of pause before the jump and hold time; the long 5 s pause before the last jump
        // falls outside the bonus window.
        foreach (var (pause, hold) in new[] { (0.5f, 1f), (0.5f, 1.28f), (0.5f, 1.28f), (0.5f, 1.28f), (5f, 1.28f) })
        {
            Play("wait " + pause);
            Jump(hold);
            bonuses.Add(ui.perfectText.text);
        }

        // The bonus doubles X2, X4, X8, stays at X8, then drops back to X2 after the long pause.
        Assert.Equal(new[] { "PERFECT X2!", "PERFECT X4!", "PERFECT X8!", "PERFECT X8!", "PERFECT X2!" }, bonuses);
        Play("wait 1");
        Assert.False(Shows(ui.crushAndFlipText) || Shows(ui.perfectText));
    }

    [Fact]
    public void StonesAndDecoysSpawnAheadWithinTheirGapsAndPauseWhileDead()
    {
        StartRun();
        HarmlessStones();
        var spawns = new Dictionary<GameObject, (float time, float ahead)>();
        // 3000 frames of 0.02 s give 60 s of riding.
        for (int frame = 0; frame < 3000; frame++)
        {
            Play("wait 0.02");
            foreach (var go in Live<Stone>().Concat(Live<FakePlayer>()).Where(go => !spawns.ContainsKey(go)))
            {
                // Each object is recorded once, with the time it was first seen and how far ahead
                // of the rider it was.
                spawns[go] = (Time.timeSinceLevelLoad, go.transform.position.x - player.transform.position.x);
            }
        }

        void Check<T>(float firstMin, float firstMax, float gapMin, float gapMax, float near, float far)
        {
            var found = spawns.Where(s => s.Key.GetComponent<T>() != null).Select(s => s.Value).OrderBy(s => s.time).ToList();
            // At least three spawns are needed for two gaps to compare.
            Assert.True(found.Count > 2);
            Assert.InRange(found[0].time - 0.12f, firstMin - 0.05f, firstMax + 0.05f);
            Assert.All(found.Zip(found.Skip(1), (one, next) => next.time - one.time), gap => Assert.InRange(gap, gapMin - 0.05f, gapMax + 0.05f));
            Assert.All(found, s => Assert.InRange(s.ahead, near, far));
        }
        // Stones: first between 2 and 5 s, 5–19 s apart, 220–329 units ahead; decoys: first at 5
        // s, 5–9 s apart, 110–149 units ahead.
        Check<Stone>(2f, 5f, 5f, 19f, 220f, 329f);
        Check<FakePlayer>(5f, 5f, 5f, 9f, 110f, 149f);

        Slope(-30f);
        Jump(0.66f);
        int count = Live<Stone>().Count + Live<FakePlayer>().Count;
        Play("wait 20");
        Assert.False(player._isAlive);
        // After the crash no new stones or decoys appear during 20 s of waiting.
        Assert.Equal(count, Live<Stone>().Count + Live<FakePlayer>().Count);
    }

    [Fact]
    public void StoneFallsUnderAPushThenStaysWhereItLands()
    {
        StartRun();
        Until(() => Live<Stone>().Count > 0);
        var stone = Live<Stone>()[0].GetComponent<Rigidbody2D>();
        Play("wait 0.1");
        float falling = stone.velocity.y;
        Play("wait 0.02");
        // A drop of more than 6 in vertical speed within one 0.02 s frame is over 300 units/s²,
        // much more than ordinary gravity.
        Assert.True(stone.velocity.y < falling - 6f);

        Until(() => stone.bodyType == RigidbodyType2D.Static);
        var landed = stone.transform.position;
        Play("wait 1");
        Assert.Equal(landed, stone.transform.position);
        // The landed stone must sit within 1.5 units of something below it.
        Assert.NotNull(Physics2D.Raycast(landed, -Vector3.up, 1.5f).collider);
    }

    [Fact]
    public void StoneHitEndsTheRunAndDestroysTheDecoys()
    {
        StartRun();
        Until(() => Live<FakePlayer>().Count > 0);
        // Without HarmlessStones, the run is expected to end on a stone.
        Until(() => !player._isAlive);

        Assert.NotEmpty(Live<Stone>());
        // A stone hit removes the decoys, whereas a crash landing only disables their colliders.
        Assert.Empty(Live<FakePlayer>());
        Assert.Equal(RigidbodyType2D.Static, body.bodyType);
        Assert.True(Shows(player.bestScoreValue) && ui.endGamePanel.activeSelf);
    }

    [Fact]
    public void DecoyRidesSlowerAndABumpScoresAndSlowsIt()
    {
        StartRun();
        HarmlessStones();
        Until(() => Live<FakePlayer>().Count > 0);
        var decoy = Live<FakePlayer>()[0].GetComponent<Rigidbody2D>();
        float speed = 0f;
        int score = 0;
        // Speed and score are stored on each frame before the popup, so they hold the last values
        // before the bump.
        Until(() =>
        {
            bool bumped = Shows(ui.crushAndFlipText);
            if (!bumped)
            {
                (speed, score) = (decoy.velocity.magnitude, player.score);
            }
            return bumped;
        });

        // The decoy's speed before the bump is below the rider's 37 units a second.
        Assert.InRange(speed, 1f, 36f);
        Assert.Equal("CHECK! +50", ui.crushAndFlipText.text);
        // 50 for the bump plus at most 1 from riding during that frame.
        Assert.InRange(player.score - score, 50, 51);
        Play("wait 1");
        Assert.True(decoy.velocity.magnitude < speed * 0.7f && decoy.transform.position.x < player.transform.position.x);
        Assert.False(Shows(ui.crushAndFlipText));
    }

    [Fact]
    public void GameOverOffersAVideoUntilItsTimerRunsOut()
    {
        StartRun();
        Until(() => !player._isAlive);

        Assert.True(Shows(ui.gameOverText) && ui.endGamePanel.activeSelf && ui.videoButton.activeInHierarchy);
        Assert.False(Shows(ui.scoreText));
        Play("wait 2.5");
        // Half the timer remains after 2.5 s; after 5.1 s in all the button is gone and the ad has
        // been shown.
        Assert.Equal(0.5f, ui.timerImage.fillAmount, 0.02f);
        Assert.DoesNotContain("ad shown", output.ToString());
        Play("wait 2.6");
        Assert.False(ui.videoButton.activeSelf);
        Assert.Contains("ad shown", output.ToString());
    }

    [Fact]
    public void ReviveResumesTheRunWhereItEnded()
    {
        StartRun();
        Until(() => !player._isAlive);
        var place = player.transform.position;
        int score = player.score;
        Play("wait 1", "revive");

        Assert.True(player._isAlive && !ui.isSecondChance && !ui.endGamePanel.activeSelf);
        Assert.Equal(place, player.transform.position);
        Assert.Equal(score, player.score);
        Play("wait 1");
        // Once revived, the rider covers more than 20 units in a second and the score grows again.
        Assert.True(player.transform.position.x > place.x + 20f && player.score > score);
    }

    [Fact]
    public void ContinueGoesBackToTheStartScreenWithTheOfferRestored()
    {
        Game.Build();
        // Captured before the click, so the check after "continue" confirms the first terrain is
        // laid back.
        var laid = ground.points;
        Play("wait 0.1", "click");
        Until(() => !player._isAlive);
        Play("revive");
        // The second death, after the revive, offers no video; it gets up to 60 s.
        Until(() => !player._isAlive, 60f);
        Assert.False(ui.videoButton.activeSelf);

        Play("continue");
        Assert.Empty(Live<Stone>().Concat(Live<FakePlayer>()));
        Assert.Equal(new Vector2(14f, 194.5f), (Vector2)player.transform.position);
        Assert.Equal(0, player.score);
        Assert.Equal(laid, ground.points);
        Assert.Contains("ad shown", output.ToString());

        Play("click");
        Assert.True(player._isGameStarted && ui.isSecondChance);
        Until(() => !player._isAlive);
        // After "continue" a new run offers the video again.
        Assert.True(ui.videoButton.activeInHierarchy);
    }

    [Fact]
    public void BackgroundScrollsOnlyWhileAliveInARun()
    {
        Game.Build();
        // bg0 of the first OffsetScroll found is the material whose offset is checked.
        var background = Engine.objects.Select(o => o.GetComponent<OffsetScroll>()).First(s => s != null).bg0;
        Play("wait 1");
        Assert.Equal(0f, background.mainTextureOffset.x);

        Play("click", "wait 1");
        Assert.True(background.mainTextureOffset.x > 0.02f);
        Until(() => !player._isAlive);
        float stopped = background.mainTextureOffset.x;
        Play("wait 1");
        Assert.Equal(stopped, background.mainTextureOffset.x);
    }

    [Fact]
    public void PlayerDataIsKeptWithDefaultsWhenUnset()
    {
        // These defaults hold because the constructor deleted the prefs file.
        Assert.Equal("", Items.userNickName);
        Assert.Equal(0, Items.bestScore);

        Items.userNickName = "rider";
        Items.bestScore = 42;
        Game.Build();
        Play("wait 0.02");
        Assert.Equal("rider", Items.userNickName);
        Assert.Equal("42", ui.bestScoreText.text);
    }

    [Fact]
    public void CrushPopupShowsForOneSecond()
    {
        Game.Build();
        Play("wait 0.1");
        // show500Text is called directly; the popup is still shown after 0.9 s and hidden after
        // 1.1 s.
        ui.show500Text();
        Play("wait 0.9");

        Assert.True(Shows(ui.crushAndFlipText));
        Assert.Equal("CRUSH! +500", ui.crushAndFlipText.text);
        Play("wait 0.2");
        Assert.False(Shows(ui.crushAndFlipText));
    }
}
