/*
 * Spawns obstacles and runs each run's start and reset around the PlayerController singleton. A
 * click while the player is not started calls startGame, which rerolls the spawn timers, switches
 * the UI to in-game and starts the player. While the player is started and alive, Update advances
 * two timers and, when one expires, spawns a stone or fake player ahead of the player and rerolls
 * that period. ResetPositions destroys all spawned objects and returns the player and terrain to
 * the start.
 */
using Gameplay.Player;
using System.Collections.Generic;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public ZippyTerrain2DEndless zippyTerrain2DEndless;
    /// <summary>
    /// Assigned in Awake; PlayerController and UIManager call through it, so it points at whichever
    /// GameManager ran Awake last.
    /// </summary>
    public static GameManager instance;

    /// <summary>
    /// Every spawned stone and fake player is kept here so ResetPositions can destroy them
    /// together.
    /// </summary>
    List<GameObject> generatedStoneList;
    List<GameObject> generatedFakePlayerList;

    public GameObject stonePrefab;
    public GameObject fakePlayerPrefab;

    float fakePlayerGenerateTimer;
    float fakePlayerGeneratePeriod=3f;

    float stoneGenerateTimer;
    float stoneGeneratePeriod=3f;

    private void Awake()
    {
        instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        generatedStoneList = new List<GameObject>();
        generatedFakePlayerList = new List<GameObject>();

        fakePlayerGenerateTimer = 0f;
        // Integer Random.Range excludes its upper bound, so this gives 5 seconds for fake players
        // and 2 to 5 seconds before the first stone.
        fakePlayerGeneratePeriod = Random.Range(5, 6);
        stoneGenerateTimer = 0f;
        stoneGeneratePeriod = Random.Range(2, 6);
    }


    public void startGame()
    {
        fakePlayerGenerateTimer = 0f;
        fakePlayerGeneratePeriod = Random.Range(5, 6);
        stoneGenerateTimer = 0f;
        stoneGeneratePeriod = Random.Range(2, 6);

        Debug.Log("game started");
        
        // Re-arms the single revive that UIManager.GameOver offers for each new run.
        UIManager.instance.isSecondChance = true;
        UIManager.instance.changeStateToInGameElements();

        PlayerController.instance.startPlayer();
        UIManager.instance.gameStarted();
    }

    public void ResetPositions()
    {
        destroyAllTemporaryOnes();

        fakePlayerGenerateTimer = 0f;
        fakePlayerGeneratePeriod = Random.Range(5, 6);
        stoneGenerateTimer = 0f;
        stoneGeneratePeriod = Random.Range(2, 6);

        Debug.Log(" $$$ ResetPositions");

        PlayerController.instance.ResetPosition();
        zippyTerrain2DEndless.initPlacesForStart();
        // Cleared last so Update waits for a new click before calling startGame again.
        PlayerController.instance._isGameStarted = false;
    }

    public void ReviveGame()
    {
        PlayerController.instance.RevivePlayer(0f, true);
    }

    // Update is called once per frame
    void Update()
    {
        if (!PlayerController.instance._isGameStarted)
        {
            if (Input.GetMouseButtonDown(0))
            {
                startGame();
            }
        }

        if(PlayerController.instance._isGameStarted && PlayerController.instance._isAlive)
        {
            stoneGenerateTimer += Time.deltaTime;
            if(stoneGenerateTimer>=stoneGeneratePeriod)
            {
                stoneGenerateTimer = 0f;
                // After the first stone, gaps are 5 to 19 whole seconds; fake players later come
                // every 5 to 9.
                stoneGeneratePeriod = Random.Range(5, 20);
                generateStone();
            }

            fakePlayerGenerateTimer += Time.deltaTime;
            if(fakePlayerGenerateTimer>=fakePlayerGeneratePeriod)
            {
                fakePlayerGenerateTimer = 0f;
                fakePlayerGeneratePeriod = Random.Range(5, 10);
                generateFakePlayer();
            }
        }
    }

    void generateStone()
    {
        GameObject go = Instantiate(stonePrefab, Vector2.zero, Quaternion.identity);
        go.SetActive(true);
        // Same height as the player, 220 to 329 units ahead; Stone then pushes it down until it
        // lands.
        go.transform.position = new Vector2(PlayerController.instance.transform.position.x+ Random.Range(220,330), 
            PlayerController.instance.transform.position.y);

        generatedStoneList.Add(go);
    }

    void generateFakePlayer()
    {
        GameObject go = Instantiate(fakePlayerPrefab, Vector2.zero, Quaternion.identity);
     
        go.transform.position = new Vector2(PlayerController.instance.transform.position.x + Random.Range(110, 150),
            PlayerController.instance.transform.position.y);

        generatedFakePlayerList.Add(go);
    }


    void destroyAllTemporaryOnes()
    {
        foreach(var go in generatedStoneList)
        {
            Destroy(go);
        }
        generatedStoneList.Clear();

        foreach(var go in generatedFakePlayerList)
        {
            Destroy(go);
        }
        generatedFakePlayerList.Clear();
    }

    /// <summary>
    /// Called when a stone kills the player; stones stay until ResetPositions.
    /// </summary>
    public void destroyFakePlayers()
    {
        foreach (var go in generatedFakePlayerList)
        {
            Destroy(go);
        }
        generatedFakePlayerList.Clear();
    }

    /// <summary>
    /// Called on a crash landing: fake players stay in the scene but can no longer be hit, and each
    /// instance needs a CircleCollider2D.
    /// </summary>
    public void disableCollidersOfFakePlayers()
    {
        foreach (var go in generatedFakePlayerList)
        {
            go.GetComponent<CircleCollider2D>().enabled = false;
        }
    }
}
