/*
 * Destroys its own GameObject `delay` seconds after Start, using a coroutine that waits on
 * WaitForSeconds.
 */
using UnityEngine;
using System.Collections;

public class AutoDestroy : MonoBehaviour
{
    [SerializeField]
    float delay;

    void Start()
    {
        StartCoroutine(DelayDestroy());
    }

    IEnumerator DelayDestroy()
    {
        yield return new WaitForSeconds(delay);
        Destroy(gameObject);    
    }
}
