/*
 * Plays its sound on the first collision only, and when destroy is set, removes the object five
 * seconds later.
 */
using UnityEngine;

public class Cartridge : MonoBehaviour
{
    public bool destroy = true;

    private AudioSource source;

    private bool done = false;

    void Awake()
    {
        source = GetComponent<AudioSource>();
    }

    void OnCollisionEnter(Collision collision)
    {
        if (done) return;
        done = true;
        source.Play();
        if (destroy) Destroy(gameObject, 5);
    }
}
