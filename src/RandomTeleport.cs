/*
 * After a random delay between timeMin and timeMax, mirrors the object's x across zero. It spawns
 * a teleport effect parented to the object and a residue effect at the old spot.
 */
using UnityEngine;

public class RandomTeleport : MonoBehaviour
{
    private float timer = 0;

    public float timeMin = 1f;
    public float timeMax = 1f;

    private float timeTeleport = 0;

    void Start()
    {
        timeTeleport = Random.Range(timeMin, timeMax);
    }

    void Update()
    {
        if (timeTeleport < timer)
        {
            //Teleport
            Instantiate(GameManager.Get().prefabs.effectTeleport, gameObject.transform);
            Instantiate(GameManager.Get().prefabs.effectTeleportResidue, transform.position, Quaternion.identity);
            var temp = transform.position;
            // E.g. x 3 becomes -3, then a new delay is drawn and the timer starts again.
            temp.x = -temp.x;
            transform.position = temp;
            timeTeleport = Random.Range(timeMin, timeMax);
            timer = 0;
        }
        timer += Time.deltaTime;
    }
}
