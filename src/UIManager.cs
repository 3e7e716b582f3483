/*
 * Shows and hides the score, best score, tutorial, end panel and bonus texts for calls from
 * PlayerController and GameManager, reached through the static instance. GameOver opens the end
 * panel and, when isSecondChance is set and adController.current has an incentivized ad, shows the
 * video button and runs CountDown. Revive continues the current run; TapContinueClicked sends it
 * back to the start screen.
 */
using Gameplay.Player;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    public Text scoreText;
    public Text bestScoreText;
    public Text gameOverText;

    public Image tutorial;

    public GameObject endGamePanel;
    public GameObject ingamePanel;
    public GameObject videoButton;

    public Image timerImage;

    /// <summary>
    /// Set by GameManager.startGame and TapContinueClicked, cleared by Revive, so GameOver offers
    /// the video button at most once per run.
    /// </summary>
    public bool isSecondChance;

    public Text crushAndFlipText;
    public Text perfectText;
    public static UIManager instance;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        // Best score comes from PlayerPrefs via Items and defaults to 0.
        bestScoreText.text = string.Empty + Items.bestScore;
        gameOverText.gameObject.SetActive(false);
        tutorial.gameObject.SetActive(true);
        readyForGame();
       
    }

    public void changeStateToInMenuElements()
    {
    }

    public void changeStateToInGameElements()
    {
        endGamePanel.SetActive(false);
        ingamePanel.SetActive(true);
    }

    /// <summary>
    /// Also shows scoreText, so any score change makes it visible again.
    /// </summary>
    public void setScore(int score)
    {
        scoreText.gameObject.SetActive(true);
        scoreText.text = string.Empty + score;
    }

    public void readyForGame()
    {
        gameOverText.gameObject.SetActive(false);
        scoreText.gameObject.SetActive(false);
        tutorial.gameObject.SetActive(true);
    }

    public void gameStarted()
    {
        gameOverText.gameObject.SetActive(false);
        scoreText.gameObject.SetActive(true);
        tutorial.gameObject.SetActive(false);
    }

    public void GameOver()
    {

        gameOverText.gameObject.SetActive(true);
        scoreText.gameObject.SetActive(false);
        endGamePanel.SetActive(true);

        if(adController.current.isIncentivizedAvailable() && isSecondChance)
        {
            videoButton.SetActive(true);
            StartCoroutine("CountDown");
        }
        else
        {
            videoButton.SetActive(false);
        }
       
    }

    public void setBestScore(int bestScore)
    {
        bestScoreText.text = string.Empty + bestScore;
    }


    /// <summary>
    /// Stopping by name works because CountDown is started by name; the ad at its end is then
    /// skipped.
    /// </summary>
    public void CancelCountDown()
    {
        StopCoroutine("CountDown");
    }


    public void TapContinueClicked()
    {
        // Resets the UI first, then GameManager.ResetPositions clears spawns and stops the run so
        // the next click starts afresh, then an ad is shown.
        isSecondChance = true;

        endGamePanel.SetActive(false);
        scoreText.gameObject.SetActive(false);

        readyForGame();
        GameManager.instance.ResetPositions();

        adController.current.showAd();
    }

    public void Revive()
    {
        // Clearing the flag before reviving keeps the next GameOver from offering another video.
        isSecondChance = false;
        endGamePanel.SetActive(false);
        ingamePanel.SetActive(true);

        GameManager.instance.ReviveGame();
    }


    IEnumerator CountDown()
    {
        float timer = 5f;
        timerImage.fillAmount = 1f;
        for (;;)
        {
            // Counts real frame time down from 5; at 60 frames per second the loop runs about 300
            // times.
            yield return new WaitForEndOfFrame();
            timer -= Time.deltaTime;
            // fillAmount tracks the fraction left; e.g. 2.5 seconds left gives 0.5.
            timerImage.fillAmount =timer/5f;
            
            if(timer<=0f)
            {
                videoButton.SetActive(false);
                break;
            }
        }

        // Reached only when the timer runs out, not after CancelCountDown.
        adController.current.showAd();
    }

    public void showPerfectAndFlipText(int perfectCounter)
    {
        // perfectCounter 4 shows FLiP! +200 and PERFECT X4!, matching the 4 * 50 points
        // PlayerController adds.
        crushAndFlipText.text = "FLiP! +"+perfectCounter*50;
        crushAndFlipText.gameObject.SetActive(true);

        perfectText.text = "PERFECT X" + perfectCounter + "!";
        perfectText.gameObject.SetActive(true);

        // Each call restarts the hide coroutine, so an older one cannot hide newer text early.
        StopCoroutine("hideCrushAndPerfectText");
        StartCoroutine("hideCrushAndPerfectText", 1f);
    }

    public void show50Text()
    {
        crushAndFlipText.text = "CHECK! +50";
        crushAndFlipText.gameObject.SetActive(true);

        StopCoroutine("hideCrushAndPerfectText");
        StartCoroutine("hideCrushAndPerfectText", 1f);
    }

    public void show500Text()
    {
        crushAndFlipText.text = "CRUSH! +500";
        crushAndFlipText.gameObject.SetActive(true);

        StopCoroutine("hideCrushAndPerfectText");
        StartCoroutine("hideCrushAndPerfectText", 1f);
    }

    /// <summary>
    /// Hides both texts, so a perfect message still showing is also cleared by a later CHECK or
    /// CRUSH timer.
    /// </summary>
    IEnumerator hideCrushAndPerfectText(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);

        crushAndFlipText.gameObject.SetActive(false);
        perfectText.gameObject.SetActive(false);
    }
}
