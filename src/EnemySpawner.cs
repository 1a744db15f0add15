/*
 * Spawns an enemy at a random point in a 100 by 100 square around itself, first after three
 * seconds. The interval shrinks by 0.05 s per spawn, down to about 0.5 s.
 */
using UnityEngine;

public class EnemySpawner : MonoBehaviour
{
    [SerializeField]
    private Transform enemyPrefab;
    private float rate = 3f;
    private float lastSpawn = 0;

    void Update()
    {
        if (Time.time > lastSpawn + rate)
        {
            Spawn();
            lastSpawn = Time.time;

            if (rate > 0.5f) rate -= 0.05f;
        }
    }

    private void Spawn()
    {
        Instantiate(enemyPrefab, transform.position + new Vector3(Random.Range(-50f, 50f), 0, Random.Range(-50f, 50f)), Quaternion.identity);
    }

    /// <summary>
    /// Draws the spawn area in the editor; it is 10 units tall only for visibility.
    /// </summary>
    private void OnDrawGizmos() {
        Gizmos.DrawWireCube(transform.position, new Vector3(100, 10, 100));
    }
}
