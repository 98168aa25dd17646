/*
 * Tracks a crate's or barrel's health and motion. Shots and explosions call getHit, which takes
 * off health and nudges the body; at zero, breakApart plays the break sound, takes the object off
 * its BattleGround's list and destroys it. immobilize pauses the slowing in FixedUpdate for a
 * while. forcePush sets a velocity and marks the object pushed, so an explosive one breaks on its
 * next collision unless it first slows below 0.5.
 */
using UnityEngine;

//Crates and barrels (tag "Object"): they can be shot, held, pushed and broken, and explosive ones blow up
public class Object : MonoBehaviour
{
    [SerializeField] private int health = 3;
    [SerializeField] private SoundManager.Sound breakSound = SoundManager.Sound.defaultBreak;
    [SerializeField] private bool explosive;
    [SerializeField] private float explosionRadius = 1.5f;
    [SerializeField] private GameObject explosionEffectPrefab;

    private Rigidbody2D body;
    private float nextMobile;
    private bool pushed;
    private bool broken;

    void Awake()
    {
        body = GetComponent<Rigidbody2D>();
    }

    void FixedUpdate()
    {
        //Slows down unless it is being held
        if (Time.time > nextMobile) {
            // Takes off a tenth per physics step: 10 units/s falls to about 4.8 after seven steps.
            body.velocity *= 0.9f;
        }
        if (body.velocity.magnitude < 0.5f) {
            pushed = false;
        }
    }

    public void getHit(int damage, Vector2 velocity)
    {
        if (broken) {
            return;
        }
        health -= damage;
        body.velocity += velocity * 0.1f / body.mass;
        if (health <= 0) {
            breakApart();
        }
    }

    void breakApart()
    {
        // Set before exploding so the barrel cannot break a second time. Its own collider is
        // caught by the overlap circle, and a barrel it sets off would hit it back.
        broken = true;
        SoundManager.Instance.playSound(breakSound, transform.position);

        //Crates outside of battlegrounds (the tutorial's) belong to no list
        BattleGround battleGround = GetComponentInParent<BattleGround>();
        if (explosive) {
            if (battleGround != null) {
                battleGround.removeExplBarrel(gameObject);
            }
            explode();
        } else if (battleGround != null) {
            battleGround.removeBarrel(gameObject);
        }
        Destroy(gameObject);
    }

    void explode()
    {
        SoundManager.Instance.playSound(SoundManager.Sound.explosion, transform.position);
        Destroy(Instantiate(explosionEffectPrefab, transform.position, Quaternion.identity), 0.5f);

        foreach (Collider2D hit in Physics2D.OverlapCircleAll(transform.position, explosionRadius)) {
            if (hit.gameObject.tag == "Enemy") {
                hit.GetComponent<Enemy>().getHit(3, true);
            } else if (hit.gameObject.tag == "Player") {
                hit.GetComponent<PlayerController>().getHit();
            } else if (hit.gameObject.tag == "Object") {
                hit.GetComponent<Object>().getHit(3, (hit.transform.position - transform.position).normalized * 10);
            }
        }
    }

    //Held: not slowed down for a while
    public void immobilize(float time)
    {
        nextMobile = Time.time + time;
    }

    public void forcePush(Vector2 velocity)
    {
        body.velocity = velocity;
        pushed = true;
    }

    //A pushed explosive barrel blows up on what it runs into
    void OnCollisionEnter2D(Collision2D collision)
    {
        if (pushed && explosive) {
            // Damage equal to the health left always brings it to zero, so the barrel breaks and
            // explodes.
            getHit(health, body.velocity);
        }
    }
}
