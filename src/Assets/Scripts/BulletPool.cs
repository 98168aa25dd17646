/*
 * Keeps a fixed-size queue of pre-made objects for each tag, built in Start from the Inspector
 * list, and reuses them rather than instantiating during play. Each spawn takes the front object,
 * activates and places it, then puts it straight back at the end. A tag of size n therefore reuses
 * its oldest object on the (n+1)th spawn, even if that object is still active. The instance
 * survives scene loads, and later copies destroy themselves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BulletPool : MonoBehaviour
{
    public static BulletPool Instance;
    public GameObject criticalBullet;

    [System.Serializable]
    public class Pool {
        public string tag;
        public GameObject prefab;
        public int size;
    }

    [SerializeField] public List<Pool> pools;
    public Dictionary<string, Queue<GameObject>> poolDict;

    void Awake() {
        if (Instance == null) {
            Instance = this;
            DontDestroyOnLoad(this);
        }
        else if (Instance != this) {
            Destroy(gameObject);
        }
    }

    void Start() {
        poolDict = new Dictionary<string, Queue<GameObject>>();

        foreach (Pool pool in pools) {
            Queue<GameObject> objPool = new Queue<GameObject>();

            //Create a pool
            for (int i = 0; i < pool.size; i++) {
                GameObject obj = Instantiate(pool.prefab);
                // Parenting to the pool keeps the copies with this persistent object across scene
                // loads.
                obj.transform.SetParent(transform);
                obj.SetActive(false);
                objPool.Enqueue(obj);
            }

            poolDict.Add(pool.tag, objPool);
        }
    }

    //Spawn gameobjects which are not projectiles
    public GameObject spawnFromPool(string tag, Vector2 position, Quaternion rotation) {
        // An unknown tag throws KeyNotFoundException from the dictionary lookup.
        var spawnedObj = poolDict[tag].Dequeue();
        spawnedObj.SetActive(true);
        spawnedObj.transform.position = position;
        spawnedObj.transform.rotation = rotation;

        poolDict[tag].Enqueue(spawnedObj);

        return spawnedObj;
    }

    //Spawn projectiles
    public GameObject spawnFromPool(string tag, Vector2 position, float velocity, Quaternion rotation) {
        var spawnedObj = poolDict[tag].Dequeue();
        spawnedObj.SetActive(true);
        spawnedObj.transform.position = position;
        spawnedObj.transform.rotation = rotation;

        Rigidbody2D rb = spawnedObj.GetComponent<Rigidbody2D>();
        // Velocity follows the object's up axis after rotation is applied, so rotation sets the
        // firing direction.
        rb.velocity = rb.transform.up * velocity;

        poolDict[tag].Enqueue(spawnedObj);

        return spawnedObj;
    }

    //Despawn all pooled objects
    public void despawnAll(string tag) {
        // This only deactivates objects and leaves the queue order unchanged, so later spawns
        // continue from the same point in the rotation.
        foreach (var obj in poolDict[tag]) {
            obj.SetActive(false);
        }
    }

    //Change all player bullets to critical bullets
    public void updateToCrit() {
        // Each pass dequeues one object and enqueues one, so Count stays fixed and every pooled
        // player bullet is replaced exactly once.
        for (int i = 0; i < poolDict["PlayerBullet"].Count; i++) {
            Destroy(poolDict["PlayerBullet"].Dequeue());

            var spawnedObj = Instantiate(criticalBullet);
            spawnedObj.transform.SetParent(transform);
            spawnedObj.SetActive(false);
            poolDict["PlayerBullet"].Enqueue(spawnedObj);
        }
    }
}
