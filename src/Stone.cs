/*
 * Pushes a spawned stone down with a -6 impulse every physics step until its first collision, then
 * freezes it as a static body.
 */
using Gameplay.Player;
using UnityEngine;

public class Stone : MonoBehaviour
{
    bool hasHitGround;
    Rigidbody2D _rigidbody2D;
    // Start is called before the first frame update
    void Start()
    {
        _rigidbody2D = GetComponent<Rigidbody2D>();
    }

    void FixedUpdate()
    {
        if (!hasHitGround)
        {
            _rigidbody2D.AddForce(new Vector2(0, -6f), ForceMode2D.Impulse);
        }
    }

    private void OnCollisionEnter2D(Collision2D other)
    {
        if(!hasHitGround)
        {
            // Only the first contact counts; after it the stone neither falls nor is pushed.
            _rigidbody2D.bodyType = RigidbodyType2D.Static;
            hasHitGround = true;
        }
    }
}
