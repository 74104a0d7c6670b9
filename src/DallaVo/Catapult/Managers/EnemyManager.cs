/*
 * Spawns a random enemy prefab every spawnRate seconds at a random point along the spawn area, and
 * adds its EnemyController to currentEnemies, a list the public add and remove methods also edit.
 * The loop is a coroutine that restarts itself after each spawn.
 */
using System.Collections;
using System.Collections.Generic;
using DallaVo.Catapult.Views;
using UnityEngine;

namespace DallaVo.Catapult.Managers
{
    public class EnemyManager : MonoBehaviour
    {
        [SerializeField] private List<EnemyController> currentEnemies = new List<EnemyController>();
        [SerializeField] private float spawnRate;
        [SerializeField] private int maxEnemies;
        [SerializeField] private Transform spawnArea;
        [SerializeField] private GameObject[] enemyPrefabs;

        private IEnumerator spawnRoutine;

        private void Start()
        {
            SetSpawnRoutine();
        }

        private void SetSpawnRoutine()
        {
            // Stopping the earlier routine first keeps at most one spawn loop running, including
            // when SpawnRoutine calls this at its end.
            if (spawnRoutine != null)
                StopSpawnRoutine();
            spawnRoutine = SpawnRoutine();
            StartCoroutine(spawnRoutine);
        }

        private void StopSpawnRoutine()
        {
            StopCoroutine(spawnRoutine);
            spawnRoutine = null;
        }

        private IEnumerator SpawnRoutine()
        {
            yield return new WaitForSeconds(spawnRate);
            SpawnEnemy();
            SetSpawnRoutine();
        }

        private void SpawnEnemy()
        {
            // Integer Random.Range excludes its maximum, so the offset is -40 to 39 on x and the
            // aim point's x is -15 to 14.
            var xOffset = Random.Range(-40, 40);
            var xTarget = Random.Range(-15, 15);
            var randomSpawnLocation = new Vector3(spawnArea.position.x + xOffset, spawnArea.position.y,
                spawnArea.position.z);
            var spawnRotation = Quaternion.LookRotation(new Vector3(xTarget, 0f, -13f) - randomSpawnLocation, Vector3.up);
            // Zeroing x and z keeps only the turn about the vertical axis, so the enemy faces the
            // aim point without tilting.
            spawnRotation.x = 0f;
            spawnRotation.z = 0f;
            var enemyController = Instantiate(GetRandomEnemyPrefab(), randomSpawnLocation, spawnRotation)
                .GetComponent<EnemyController>();

            AddToCurrentEnemies(enemyController);
        }

        private GameObject GetRandomEnemyPrefab()
        {
            return enemyPrefabs[Random.Range(0, enemyPrefabs.Length)];
        }
        
        public void AddToCurrentEnemies(EnemyController enemy)
        {
            currentEnemies.Add(enemy);
        }

        public void RemoveFromCurrentEnemies(EnemyController enemy)
        {
            currentEnemies.Remove(enemy);
        }
    }
}
