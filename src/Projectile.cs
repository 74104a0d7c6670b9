/*
 * Drives a thrown projectile. Release frees it from its parent and launches it under physics. Its
 * first collision explodes it, killing and flinging enemies within explosionRange; if the hit
 * object is on layer 11, it then loosens bricks within hitRange and pushes those within
 * forceRange. Explode destroys the projectile, but Unity defers Destroy to the end of the frame,
 * so HitCastle still runs on it afterwards.
 */
using DallaVo;
using DallaVo.Catapult;
using DallaVo.Catapult.Views;
using UnityEngine;

public class Projectile : MonoBehaviour
{
    [SerializeField]
    float explosionRange = 10f;

    [SerializeField]
    float hitRange = 20f;

    [SerializeField]
    float forceRange = 2f;

    [SerializeField]
    GameObject explosionParticles;

    Rigidbody rigidbody;

    private void Awake()
    {
        rigidbody = GetComponent<Rigidbody>();
        
    }
      
    public void Release(float force)
    {
        transform.SetParent(null);
        rigidbody.isKinematic = false;
        // The impulse scales with mass and fixedDeltaTime: force 1000, mass 2 and step 0.02 give
        // 40 along forward.
        rigidbody.AddForce(transform.forward * (force * rigidbody.mass) * Time.fixedDeltaTime);
    }

    private void OnCollisionEnter(Collision collision)
    {
        Explode();

        int layer = collision.gameObject.layer;
        if (layer == 11) HitCastle();
    }

    private void Explode()
    {
        Vector3 pos = transform.position;

       var collider = Physics.OverlapSphere(pos, explosionRange);
        
        if(collider != null && collider.Length != 0)
        {
            foreach (Collider col in collider)
            {
                EnemyController enemy = col.gameObject.GetComponentInParent<EnemyController>();

                if (enemy == null)
                {
                    continue;
                }

                enemy.KillEnemy();
                
                Vector3 dir = (col.transform.position - pos).normalized;
                // Force falls off with distance from the blast: 4 units away gives (20−4)×7500 =
                // 120000.
                float force = (20 - Vector3.Distance(pos, col.transform.position)) * 7500f;
                enemy.ThrowEnemy(dir, force);
            }
        }

        HapticFeedback.ImpactVibrate(HapticFeedback.ImpactStyle.Medium);
        // Turning the collider off keeps the projectile out of further contacts before the
        // deferred Destroy.
        GetComponentInChildren<Collider>().enabled = false;
        Instantiate(explosionParticles, pos, Quaternion.identity);
        Destroy(gameObject);
    }

    private void HitCastle()
    {
        var collider = Physics.OverlapSphere(transform.position, hitRange);

        // With no colliders in hitRange, the push step is skipped as well.
        if(collider == null || collider.Length == 0)
        {
            return;
        }

        foreach(Collider col in collider)
        {
            if(col.GetComponentInParent<Brick>() == null)
            {
                continue;
            }
            // Bricks within hitRange become dynamic so physics can move them.
            col.GetComponentInParent<Rigidbody>().isKinematic = false;
            
        }

        var forceCollider = Physics.OverlapSphere(transform.position, forceRange);

        if(forceCollider == null || forceCollider.Length == 0)
        {
            return;
        }

        foreach(Collider col in forceCollider)
        {
            if (col.GetComponentInParent<Brick>() == null)
            {
                continue;
            }
            Rigidbody rb = col.GetComponentInParent<Rigidbody>();

            // The push grows with the brick's offset and the projectile's speed: offset length 1,
            // speed 10 and step 0.02 give 1×10000×0.02 = 200.
            rb.AddForce((rb.transform.position - transform.position) * (rigidbody.velocity.magnitude * 1000f) * Time.fixedDeltaTime);

            HapticFeedback.ImpactVibrate(HapticFeedback.ImpactStyle.Medium);
        }       
    }
}
