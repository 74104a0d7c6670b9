/*
 * Walks an enemy forward each physics step until it is killed. Death then stops its animator,
 * removes its root rigidbody, fades it to white and destroys it after 30 seconds. KillEnemy raises
 * the static OnEnemyDeath event, and the two throw methods push every Rigidbody found under the
 * enemy.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace DallaVo.Catapult.Views
{
    public class EnemyController : MonoBehaviour
    {
        public delegate void EnemyAction(EnemyController enemy);

        public static event EnemyAction OnEnemyDeath;
        
        [SerializeField] private float acceleration = 5f;
        
        private Vector3 target;
        private new Rigidbody rigidbody;
        private Animator animator;
        private bool isAlive = true;

        private void Awake()
        {
            animator = GetComponentInChildren<Animator>();
            rigidbody = GetComponent<Rigidbody>();
        }

        private void Start()
        {
            FindTarget();
        }
        
        private void FindTarget()
        {
            SetTarget(new Vector3(5f, 0f, -17.5f));
        }

        private void FixedUpdate()
        {
            if (IsAlive())
                Move();
        }
        
        private void Move()
        {
            animator.SetFloat("Speed_f", 0.5f);
            // Moves acceleration units per second along transform.forward, so the heading set at
            // spawn never changes; with the default of 5 and a 0.02 s fixed step, that is 0.1
            // units per step.
            rigidbody.MovePosition(transform.position + transform.forward * acceleration * Time.fixedDeltaTime);
        }

        private void SetTarget(Vector3 t)
        {
            target = t;
        }

        private Vector3 GetTarget()
        {
            return target;
        }

        private void SetIsAlive(bool v)
        {
            isAlive = v;
        }

        public bool IsAlive()
        {
            return isAlive;
        }

        public void KillEnemy()
        {
            // The guard makes a second kill do nothing, so the death event and any score it drives
            // fire only once per enemy.
            if (!IsAlive()) return;
            
            OnEnemyDeath?.Invoke(this);
            HapticFeedback.ImpactVibrate(HapticFeedback.ImpactStyle.Medium);
            // isAlive turns false before the rigidbody is destroyed, so FixedUpdate stops calling
            // Move, which uses that rigidbody.
            SetIsAlive(false);
            SetDeathColour();

            SetMovementColliderOn(false);
            
            Destroy(rigidbody);
            
            SetAnimatorOn(false);
            StartCoroutine(DestroyGameObjectRoutine(30f));
        }

        private void SetMovementColliderOn(bool v)
        {
        }

        private void SetAnimatorOn(bool v)
        {
            animator.enabled = v;
        }

        private void SetDeathColour()
        {
            // Reading Renderer.material gives this renderer its own material copy, so only the
            // first renderer found under this enemy fades, over one second.
            GetComponentInChildren<Renderer>().material.DOColor(Color.white, 1f);
        }

        public void ThrowEnemy(Vector3 direction, float force)
        {
            var rigidbodyJoints = GetRigidbodyJoints();
            if(rigidbodyJoints == null || rigidbodyJoints.Length == 0) return;
            for(var i = 0; i < rigidbodyJoints.Length; i++)
            {
                // Example: direction (1, 0, 0) and force 1000 with a 0.02 s fixed step push each
                // body by (20, 20, 0); adding Vector3.up gives every throw an upward part.
                rigidbodyJoints[i].AddForce((direction + Vector3.up) * force * Time.fixedDeltaTime);
            }
        }
        
        public void ExplosionThrowEnemy(Vector3 explosionPoint, float explosionForce, float explosionRadius)
        {
            var rigidbodyJoints = GetRigidbodyJoints();
            if(rigidbodyJoints == null || rigidbodyJoints.Length == 0) return;
            for(var i = 0; i < rigidbodyJoints.Length; i++)
            {
                rigidbodyJoints[i].AddExplosionForce(explosionForce, explosionPoint, explosionRadius, 10f);
            }
        }

        private Rigidbody[] GetRigidbodyJoints()
        {
            return GetComponentsInChildren<Rigidbody>();
        }

        private IEnumerator DestroyGameObjectRoutine(float delay)
        {
            yield return new WaitForSeconds(delay);
            Destroy(gameObject);
        }
    }
}
