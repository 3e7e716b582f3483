// The start: does the engine's part. It builds the game's scene in code, as the engine's scene
// would hold it, loads it and plays frames from commands typed one a line, printing the game's state
// after each.
using System;
using System.Globalization;
using System.Linq;
using Gameplay.Player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the one scene of this program; Build resets the engine first, so it can be called again
/// for a fresh run, and Status assumes Build has run.
/// </summary>
public static class Game
{
    /// <summary>
    /// The same Material that Build hands to the Background object as bg0, kept here so Status can
    /// print its texture offset.
    /// </summary>
    static Material background;

    public static void Main()
    {
        // Makes number formatting and parsing use a dot whatever the machine's locale, so the
        // printed state reads the same everywhere.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        Build();
        string line;
        // Stops at end of input, where ReadLine gives null, or on the word quit; an empty line
        // reaches Command and comes back as an unknown command.
        while ((line = Console.ReadLine()?.Trim()) != null && line != "quit")
        {
            Console.WriteLine(Command(line));
        }
    }

    /// <summary>
    /// The tag is set before SetActive, and SetActive only wakes scripts once Engine.Load has run,
    /// so objects made during Build get their Awake later, from Load.
    /// </summary>
    static GameObject Make(string name, Transform parent = null, bool active = true, string tag = "Untagged")
    {
        var go = new GameObject(name) { tag = tag };
        go.transform.parent = parent;
        go.SetActive(active);
        return go;
    }

    static T Make<T>(string name, Transform parent = null, bool active = true) where T : Component, new() =>
        Make(name, parent, active).AddComponent<T>();

    /// <summary>
    /// A body that falls and rides: a Dynamic Rigidbody2D, a CircleCollider2D and the script T.
    /// </summary>
    static T Rider<T>(string name, string tag, float radius) where T : MonoBehaviour, new()
    {
        // With the stub's gravity of 9.81 downward, a scale of 4 gives a fall of about 39.24 units
        // per second squared.
        var go = Make(name, tag: tag);
        go.AddComponent<Rigidbody2D>().gravityScale = 4f;
        go.AddComponent<CircleCollider2D>().radius = radius;
        return go.AddComponent<T>();
    }

    public static void Build()
    {
        Engine.Reset();
        Make<Camera>("Main Camera").gameObject.tag = "MainCamera";
        var gameManager = Make<GameManager>("GameManager");
        gameManager.stonePrefab = Rider<Stone>("Stone", "Stone", 1f).gameObject;
        // Stays in the scene's list but inactive, so frames and physics skip it, as they only see
        // objects active in the hierarchy, while it can still be copied.
        gameManager.stonePrefab.SetActive(false);
        gameManager.fakePlayerPrefab = Rider<FakePlayer>("FakePlayer", "FakePlayer", 0.5f).gameObject;
        // Unlike the stone, this one is taken out of the scene's list, so Count("FakePlayer") sees
        // only its copies.
        Engine.Prefab(gameManager.fakePlayerPrefab);

        var player = Rider<PlayerController>("Player", "Player", 0.5f);
        player.trail = player.gameObject.AddComponent<TrailRenderer>();
        player.spriteRenderer = Make<SpriteRenderer>("Sprite", player.transform);
        player.spriteToRotateGo = player.spriteRenderer.gameObject;
        player.headPoint = Make("Head", player.spriteToRotateGo.transform).transform;
        // One unit above the sprite, in the sprite's own space, so the point turns with the
        // sprite's rotation.
        player.headPoint.localPosition = new Vector3(0f, 1f, 0f);
        player.normalSprite = new Sprite { name = "normal" };
        player.jumpedSprite = new Sprite { name = "jumped" };
        player.playerAboveGo = Make("Above", player.transform);
        player.playText = Make<TextMeshPro>("Play", player.playerAboveGo.transform);
        player.bestScoreText = Make<TextMeshPro>("Best", player.playerAboveGo.transform);
        player.bestScoreValue = Make<TextMeshPro>("BestValue", player.playerAboveGo.transform);

        var ui = Make<UIManager>("UI");
        ui.scoreText = Make<Text>("Score", ui.transform);
        ui.bestScoreText = Make<Text>("BestScore", ui.transform);
        ui.gameOverText = Make<Text>("GameOver", ui.transform);
        ui.tutorial = Make<Image>("Tutorial", ui.transform);
        // Both panels start hidden; anything under them, such as the video button, counts as
        // hidden too through activeInHierarchy.
        ui.ingamePanel = Make("InGamePanel", ui.transform, false);
        ui.endGamePanel = Make("EndGamePanel", ui.transform, false);
        ui.videoButton = Make("VideoButton", ui.endGamePanel.transform);
        ui.timerImage = Make<Image>("Timer", ui.videoButton.transform);
        ui.crushAndFlipText = Make<Text>("CrushAndFlip", ui.transform, false);
        ui.perfectText = Make<Text>("Perfect", ui.transform, false);

        Make<OffsetScroll>("Background").bg0 = background = new Material();
        Make<adController>("Ads");
        // After the rider, so that the ground is laid where the camera has just gone.
        gameManager.zippyTerrain2DEndless = Make<EdgeCollider2D>("Terrain").gameObject.AddComponent<ZippyTerrain2DEndless>();
        // Load sends Awake to each active object's scripts in the order they were made; Start
        // waits for the first frame.
        Engine.Load();
    }

    /// <summary>
    /// Plays one command: click, press, release, wait SECONDS, revive, continue.
    /// </summary>
    public static string Command(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            case "click":
                // A click spans two frames: held in the first, so the button reads as just
                // pressed, and let go in the second, so it reads as just released.
                Input.pressed = true;
                Engine.Frame();
                Input.pressed = false;
                Engine.Frame();
                break;
            case "press":
            case "release":
                Input.pressed = words[0] == "press";
                Engine.Frame();
                break;
            // A wait without exactly one number after it falls through to the unknown-command
            // reply.
            case "wait" when words.Length == 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds):
                // Frames are 0.02 s, so wait 1 plays 50 frames and wait 0.5 plays 25.
                for (int frame = 0; frame < Math.Round(seconds / Time.deltaTime); frame++)
                {
                    Engine.Frame();
                }
                break;
            case "revive":
                // These run without playing a frame, so the state printed is the one right after
                // the calls.
                UIManager.instance.CancelCountDown();
                UIManager.instance.Revive();
                break;
            case "continue":
                UIManager.instance.TapContinueClicked();
                break;
            default:
                return "unknown command: " + line;
        }
        return Status();
    }

    /// <summary>
    /// Gives nothing for a hidden object, the label alone when there is no text, else the label
    /// followed by the text in quotes.
    /// </summary>
    static string Shown(GameObject go, string label, string text = null) =>
        go.activeInHierarchy ? (text == null ? " " + label : $" {label} \"{text}\"") : "";

    /// <summary>
    /// One line of the game's state: the run, the rider, what shows, the spawned things and the background.
    /// </summary>
    public static string Status()
    {
        var player = PlayerController.instance;
        var ui = UIManager.instance;
        var body = player.GetComponent<Rigidbody2D>();
        return $"t={Time.timeSinceLevelLoad:F2} started={player._isGameStarted} alive={player._isAlive} score={player.score} best={Items.bestScore}"
            + $" | pos={player.transform.position} vel={body.velocity} {body.bodyType} angle={player.spriteToRotateGo.transform.eulerAngles.z:F0} sprite={player.spriteRenderer.sprite?.name}"
            + $" | shows:{Shown(player.playText.gameObject, "play")}{Shown(player.bestScoreValue.gameObject, "best", player.bestScoreValue.text)}"
            + $"{Shown(ui.tutorial.gameObject, "tutorial")}{Shown(ui.ingamePanel, "ingame")}{Shown(ui.scoreText.gameObject, "score", ui.scoreText.text)}"
            + $"{Shown(ui.bestScoreText.gameObject, "bestScore", ui.bestScoreText.text)}{Shown(ui.gameOverText.gameObject, "gameover")}"
            + $"{Shown(ui.crushAndFlipText.gameObject, "text", ui.crushAndFlipText.text)}{Shown(ui.perfectText.gameObject, "text", ui.perfectText.text)}"
            + $"{Shown(ui.endGamePanel, "end")}{Shown(ui.videoButton, "video", ui.timerImage.fillAmount.ToString("F2"))}"
            + $" | stones={Count("Stone")} decoys={Count("FakePlayer")} bg={background.mainTextureOffset.x:F3}";
    }

    /// <summary>
    /// Clones keep their original's tag, so they are counted; the inactive stone prefab is not.
    /// </summary>
    static int Count(string tag) => Engine.objects.Count(o => o.activeInHierarchy && o.tag == tag);
}
