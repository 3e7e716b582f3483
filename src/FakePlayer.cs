using UnityEngine;

/// <summary>
/// A decoy rider: falls onto the terrain, then rides it ahead slower than the player, who catches up
/// and bumps it for points.
/// </summary>
public class FakePlayer : MonoBehaviour
{
    Rigidbody2D _body;

    float speed = 20f;

    void Start()
    {
        _body = GetComponent<Rigidbody2D>();
    }

    void FixedUpdate()
    {
        // Rides as the player does, along the slope under it, but only once it is down on the ground.
        RaycastHit2D hit = Physics2D.Raycast(transform.position, -transform.up, 1f);

        if (hit.collider != null)
        {
            Vector3 norm = Vector3.Cross(hit.normal, Vector3.one);
            _body.velocity = new Vector2(Mathf.Abs(norm.x), norm.y).normalized * speed;
        }
    }

    public void slowDownFakePlayer()
    {
        speed /= 2f;
    }
}
