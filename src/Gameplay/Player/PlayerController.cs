/*
 * Moves, scores and grades the player. Before a run the body is Static at resetPosition, and
 * startPlayer makes it Dynamic. While started and alive, FixedUpdate raycasts to the ground and,
 * unless jumping, drives the body along the surface at maxSpeed. Update adds points, starts jumps
 * on click and spins the sprite while the button is held. OnCollisionEnter2D ends the run on a
 * stone, pays 50 for a fake player, and grades landings through checkCollision, whose perfect
 * flips double a multiplier that perfectTimer resets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Gameplay.Player
{
    public class PlayerController : MonoBehaviour
    {
      
        /// <summary>
        /// Layers that the downward ground raycast in FixedUpdate can hit.
        /// </summary>
        public LayerMask lm;

        Rigidbody2D _body;
        /// <summary>
        /// Set by startPlayer and cleared by GameManager.ResetPositions; Update and FixedUpdate
        /// here run no gameplay while it is false.
        /// </summary>
        [NonSerialized]
        public bool _isGameStarted;

        public bool _isOnTheGround;
        /// <summary>
        /// Cleared by a stone hit or crash landing and set again by startPlayer or RevivePlayer.
        /// </summary>
        [NonSerialized]
        public bool _isAlive;


        public TrailRenderer trail;

        [NonSerialized]
        public int score;


        [NonSerialized]
        float scoreLineInitialY=20f;
        bool isAboveLineAlready;

        public static PlayerController instance;

        float scoreTimer;

        public Vector3 resetPosition;

        [NonSerialized]
        public bool didScore;

        /// <summary>
        /// Flip multiplier, always 1, 2, 4 or 8; reset to 1 by ResetPosition, RevivePlayer and
        /// perfectTimer.
        /// </summary>
        int perfectCounter=1;


        int target;

        /// <summary>
        /// Set by the first mouse-down after startPlayer, so the click that started the run
        /// (GameManager.Update calls startGame on mouse-down) is not also taken as a jump.
        /// </summary>
        bool firstClickedIgnored;

        public GameObject playerAboveGo;
        public TextMeshPro bestScoreText;
        public TextMeshPro bestScoreValue;

        public TextMeshPro playText;

        public GameObject spriteToRotateGo;

        public Transform headPoint;

        float jumpTime;

        public bool onJump;

        public float lastRotation;
        public float targetRotation;

        public int rotationSign;

        public Vector2 lastVel;

        public Sprite normalSprite;
        public Sprite jumpedSprite;
        public SpriteRenderer spriteRenderer;

        float maxSpeed = 37f;
        private void Awake()
        {
            instance = this;
            _body = GetComponent<Rigidbody2D>();

            _isGameStarted = false;
            _isOnTheGround = true;
            _isAlive = true;

            // Update keeps x at or above 12, two units behind this start point.
            resetPosition = new Vector3(14f, 194.5f, 0f);
            transform.position = resetPosition;
        }

        // Start is called before the first frame update
        void Start()
        {
            // Static holds the player at the start point until startPlayer switches the body to
            // Dynamic.
            _body.bodyType = RigidbodyType2D.Static;

            target = Application.targetFrameRate;

            playerAboveGo.SetActive(true);
            playText.gameObject.SetActive(true);

            bestScoreText.gameObject.SetActive(false);
            bestScoreValue.gameObject.SetActive(false);
        }

        public void ResetPosition()
        {
            _body.bodyType = RigidbodyType2D.Static;
            _body.transform.rotation = Quaternion.identity;

            playerAboveGo.SetActive(true);
            playText.gameObject.SetActive(true);

            bestScoreText.gameObject.SetActive(false);
            bestScoreValue.gameObject.SetActive(false);

            trail.enabled = false;

            score = 0;
            perfectCounter = 1;


            transform.position = resetPosition;
            UIManager.instance.setScore(score);

            lastRotation = 0f;
            spriteToRotateGo.transform.eulerAngles = new Vector3(0f, 0f, lastRotation);
        }


        public void startPlayer()
        {
            Debug.Log(" $$$ PlayerController startPlayer");
            spriteRenderer.sprite=normalSprite;
            _body.bodyType = RigidbodyType2D.Dynamic;
            playerAboveGo.SetActive(false);
            trail.enabled = true;
            _isOnTheGround = true;
            _isGameStarted = true;
            _isAlive = true;
            onJump = false;
            firstClickedIgnored = false;

            UIManager.instance.setScore(0);
        }

        // Update is called once per frame
        void Update()
        {
            if (transform.position.x < resetPosition.x-2f)
            {
                transform.position = new Vector3(resetPosition.x - 2f, transform.position.y, transform.position.z);
            }

            // The camera follows every frame, even before start, 11 units ahead; z -10 keeps it in
            // front of the 2D scene.
            Camera.main.transform.position = transform.position + new Vector3(11f, 0f, -10f);
            if (!_isGameStarted)
            {
                return;
            }

            if (!_isAlive)
            {
                return;
            }

            scoreTimer += Time.deltaTime;
            // Five points per second; zeroing rather than subtracting drops any time past 0.2
            // seconds in that frame.
            if(scoreTimer>=0.2f)
            {
                incrementScoreBy(1);
                scoreTimer =0f;
            }

            if (Input.GetMouseButtonDown(0))
            {

                if (firstClickedIgnored)
                {
                    if (!onJump)
                    {
                        onJump = true;
                        jumpTime = Time.timeSinceLevelLoad;
                        // Jump impulse; FixedUpdate stops overriding the velocity while onJump is
                        // set, so gravity and this impulse take over.
                        _body.AddForce(new Vector2(5f, 25f), ForceMode2D.Impulse);

                        spriteRenderer.sprite = jumpedSprite;

                        Debug.Log("last vel: "+lastVel+" ---- "+_body.velocity);
                    }
                }
                else
                {
                    firstClickedIgnored = true;
                }
            }

            if(Input.GetMouseButtonUp(0))
            {
                // Release reads the current angle (0 to 360) as the start of the settle-back turn.
                lastRotation = spriteToRotateGo.transform.rotation.eulerAngles.z;
                lastRotation %=360f;

                // Head left of or level with the sprite centre makes the angle fall toward 10;
                // otherwise it rises toward 350.
                if(headPoint.position.x<= spriteToRotateGo.transform.position.x)
                {
                    targetRotation = 10f;
                    rotationSign = -1;
                }
                else
                {
                    targetRotation = 350f;
                    rotationSign = 1;
                }
            }
            if (onJump && firstClickedIgnored)
            {
               
                if(Input.GetMouseButton(0))
                {
                    // Holding spins counterclockwise at 250 degrees per second with no clamp, so
                    // lastRotation can pass 360; checkCollision folds it back.
                    lastRotation += 250f*Time.deltaTime;
                    spriteToRotateGo.transform.eulerAngles = new Vector3(0f, 0f, lastRotation);
                }
                else
                {
                    // Settles at 150 degrees per second and stops at the limit; e.g. from 300 with
                    // sign +1, 0.4 seconds gives 360, clamped to 350.
                    lastRotation += 150 * rotationSign * Time.deltaTime;
                    if(rotationSign<0)
                    {
                        if(lastRotation<=10f)
                        {
                            lastRotation = 10f;
                        }
                    }
                    else
                    {
                        if (lastRotation >= 350f)
                        {
                            lastRotation = 350f;
                        }
                    }

                    spriteToRotateGo.transform.eulerAngles = new Vector3(0f, 0f, lastRotation);
                }
            }


            trail.enabled = true;
            if(playerAboveGo.activeInHierarchy)
            {
                playerAboveGo.SetActive(false);
            }
        }

        public void FixedUpdate()
        {
            if (!_isGameStarted)
            {
                return;
            }

            if (!_isAlive)
            {
                return;
            }

            RaycastHit2D hit = Physics2D.Raycast(transform.position, -transform.up, 100f, lm);

            if (hit.collider!=null && !onJump)
            {
                // norm is (ny, -nx, nx - ny) for normal (nx, ny), a surface tangent; flat ground
                // (0, 1) gives velocity (37, 0), and normal (0.5, 0.866) gives about (32, -18.5)
                // down the slope.
                Vector3 norm = Vector3.Cross(hit.normal, Vector3.one);

                _body.velocity = new Vector3(Mathf.Abs(norm.x), norm.y, 0);
                _body.velocity = _body.velocity.normalized *maxSpeed;


                lastVel = _body.velocity;

                // Tilts the sprite so its up matches the ground normal while riding.
                spriteToRotateGo.transform.rotation = Quaternion.FromToRotation(Vector3.up, hit.normal);
            }
        }

        public void incrementScoreBy(int val)
        {
            score += val;
            UIManager.instance.setScore(score);

            // Items.bestScore writes PlayerPrefs, so once past the old best every increment saves
            // the new one.
            if(score>Items.bestScore)
            {
                Items.bestScore = score;
                UIManager.instance.setBestScore(Items.bestScore);
            }
        }
      
        /// <summary>
        /// Revives where the player stopped: velocity is zeroed and physics resumes, while position
        /// and score are kept.
        /// </summary>
        public void RevivePlayer(float reviveDelay, bool isUsingSecondChance)
        {
            perfectCounter = 1;
           _body.bodyType = RigidbodyType2D.Dynamic;

            if(isUsingSecondChance)
            {
                playerAboveGo.SetActive(false);
            }
            UIManager.instance.gameStarted();

            _body.velocity = Vector2.zero;

            _isAlive = true;
        }

        void OnCollisionEnter2D(Collision2D other)
        {
            if(_isAlive==false)
            {
                return;
            }

            
            if(other.collider.tag== "Stone")
            {
                _body.AddForce(new Vector2(15f, 36f), ForceMode2D.Impulse);

                _isAlive = false;

                playText.gameObject.SetActive(false);

                bestScoreText.gameObject.SetActive(true);
                bestScoreValue.text = string.Empty + score;
                bestScoreValue.gameObject.SetActive(true);
                playerAboveGo.SetActive(true);

                _isAlive = false;
                _body.bodyType = RigidbodyType2D.Static;
                trail.enabled = false;

                // A stone death destroys fake players; a crash landing only disables their
                // colliders.
                GameManager.instance.destroyFakePlayers();
                UIManager.instance.GameOver();
                return;
            }

            else if (other.collider.tag == "FakePlayer")
            {
                // No return here, so a mid-air hit on a fake player also runs the landing check
                // below.
                Debug.Log(" $$$ Get +50 Score");
                other.gameObject.GetComponent<FakePlayer>().slowDownFakePlayer();

                incrementScoreBy(50);

                UIManager.instance.show50Text();

            }

            // Contacts in the first 0.2 seconds after a jump are not graded as landings.
            if (onJump && Time.timeSinceLevelLoad - jumpTime > 0.2f)
            {
                int res = checkCollision(other);
                if (res == 0)
                {
                    _isAlive = false;

                    playText.gameObject.SetActive(false);
                    bestScoreText.gameObject.SetActive(true);

                    bestScoreValue.text = string.Empty + score;
                    bestScoreValue.gameObject.SetActive(true);
                    playerAboveGo.SetActive(true);
                    _body.bodyType = RigidbodyType2D.Static;
                    trail.enabled = false;

                    GameManager.instance.disableCollidersOfFakePlayers();
                    UIManager.instance.GameOver();
                }
                else if (res == 2)
                {
                    // Consecutive perfects go 2, 4, 8, 8, adding 100, 200, 400 and 400 points.
                    perfectCounter = perfectCounter*2;
                    perfectCounter = Math.Min(perfectCounter, 8);

                    UIManager.instance.showPerfectAndFlipText(perfectCounter);

                    // Restarting by name resets the five-second window after each perfect.
                    StopCoroutine("perfectTimer");
                    StartCoroutine("perfectTimer");

                    incrementScoreBy(perfectCounter*50);
                }

                _isOnTheGround = true;
                onJump = false;

                spriteRenderer.sprite = normalSprite;

            }
        }

        /// <summary>
        /// After five one-second waits perfectCounter returns to 1, and it is set to 1 again every
        /// second after that until the next perfect restarts the routine.
        /// </summary>
        IEnumerator perfectTimer()
        {
            float perfectDuration = 5f;

            for(; ; )
            {
                yield return new WaitForSeconds(1f);
                perfectDuration--;
                if(perfectDuration<=0f)
                {
                    perfectCounter = 1;
                }
            }
        }

        /// <summary>
        /// Grades a landing as 0 crash, 1 normal or 2 perfect flip, from the first contact normal
        /// and the sprite angle reached in the air.
        /// </summary>
        int checkCollision(Collision2D other)
        {
            if (_isAlive == false)
            {
                return 0;
            }

            Vector3 surfaceDirection = Vector3.Cross(other.contacts[0].normal, Vector3.forward);


            // Surface angle in degrees: normal (0, 1) gives tangent (1, 0) and 0; normal (0.5,
            // 0.866) gives (0.866, -0.5) and -30.
            float surfaceAngle = Mathf.Atan2(surfaceDirection.y, surfaceDirection.x) * Mathf.Rad2Deg;
            float warnAngleMax = 75f;

            bool hasFlipped = false;
            // Angles above 180 are taken as having spun past half a turn and moved a turn at a time
            // into -180 to 180; e.g. 340 and 700 become -20.
            while (lastRotation > 180f)
            {
                hasFlipped = true;
                lastRotation -= 360f;
            }

            float angleDiff = Mathf.Abs(surfaceAngle - lastRotation);
            angleDiff %= 360f;

            Debug.Log(" $$$ angle : " + surfaceAngle + ",lastRotation : " + lastRotation + ", angleDiff : " + angleDiff + ", hasflipped : " + hasFlipped);

            // Perfect needs a fold past 180, a downhill surface steeper than -20 degrees and the
            // nose within 34 degrees of it; e.g. a spin to 340 (folded to -20) onto a -30 slope.
            if(hasFlipped && surfaceAngle<-20f && lastRotation<= 0f && angleDiff<=34f)
            {
               
                return 2;
            }
            // Any other landing 75 or more degrees off the surface is a crash; flat ground with
            // lastRotation 80 gives 80 and ends the run.
            if (angleDiff >= warnAngleMax)
            {
                return 0;
            }

            return 1;
        }

        void OnCollisionExit2D(Collision2D other)
        {
            dt = System.DateTime.Now;
        }

        DateTime dt;
    }

}
