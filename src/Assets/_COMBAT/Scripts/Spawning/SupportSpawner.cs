/*
 * Spawns pickup orbs at random points in a rectangle on a fixed z plane, each with a cloned
 * modifier and the icon picked by the same random index. Update counts down a random delay and
 * spawns until the live count reaches maxOrbs. DecreaseCount frees a slot when an orb is removed.
 * When a network manager exists, only the server spawns and passes the index on, and
 * ClientSpawnOrb builds an orb from a given position and index without changing the count.
 * EndGameCloseDown stops spawning and shrinks the tracked orbs away.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class SupportSpawner : MonoBehaviour
{
    /// <summary>
    /// Orbs spawned here and not yet passed to DecreaseCount, used to tear them down at the end of
    /// the game.
    /// </summary>
    List<GameObject> orbs = new List<GameObject>();
    public GameObject baseOrb;
    public Camera mainCamera;

    /// <summary>
    /// Modifier prototypes, read with the same index as icons, so the two arrays have to stay in
    /// the same order.
    /// </summary>
    BaseModifier[] supportOrbs;
    public Texture2D[] icons;

    public float yOffset;
    public float zPlane;
    public Vector2 size;
    public Vector2 spawnTimeRange;

    /// <summary>
    /// Seconds left until the next spawn, reset to a new random value after each spawn.
    /// </summary>
    float currentTime = 0;

    public int maxOrbs = 5;
    int orbCount = 0;
    L_HandMovementV2 lHandMovement;
    R_HandMovementV2 rHandMovement;
    void Start()
    {
        currentTime = Random.Range(spawnTimeRange.x, spawnTimeRange.y);
        orbCount = 0;
        // This order fixes the index sent over the network and the tutorial layout, and icons
        // needs at least this many entries.
        supportOrbs = new BaseModifier[] { new BounceModifier(), new MultishotModifier(), new ScaleModifier(), new DistanceDamageModifier(), new ImpulseModifier() };
        lHandMovement = GameObject.Find("OVRPlayerController").transform.Find("OVRCameraRig").Find("TrackingSpace").Find("LeftHandAnchor").GetComponent<L_HandMovementV2>();
        rHandMovement = GameObject.Find("OVRPlayerController").transform.Find("OVRCameraRig").Find("TrackingSpace").Find("RightHandAnchor").GetComponent<R_HandMovementV2>();

    }

    // Update is called once per frame
    void Update()
    {
        // At the cap the timer stops, so spawning resumes only after DecreaseCount lowers the
        // count.
        if (orbCount >= maxOrbs)
        {
            return;
        }
        if (currentTime <= 0)
        {
            SpawnOrb();
            currentTime = Random.Range(spawnTimeRange.x, spawnTimeRange.y);
        }
        else
        {
            currentTime -= Time.deltaTime;
        }
    }

    void SpawnOrb()
    {
        // Clients return before counting, so spawning never raises their orbCount. With no manager
        // at all, the orb is spawned locally.
        if (MyNetworkManager.GetInstance() && !MyNetworkManager.GetInstance().IsServer())
        {
            return;
        }
        if (supportOrbs.Length == 0)
        {
            return;
        }

        // For example, size (2, 1) and yOffset 1.5 give x in [-2, 2] and y in [0.5, 2.5].
        Vector3 spawnPos = new Vector3(Random.Range(-size.x, size.x), Random.Range(-size.y, size.y) + yOffset, zPlane);

        int index = Random.Range(0, supportOrbs.Length);
        GameObject orb = Instantiate(baseOrb);
        orb.transform.position = spawnPos;

        Renderer icon = orb.transform.Find("Icon").GetComponent<Renderer>();
        // A fresh material for each orb means setting its texture does not change the material of
        // other orbs.
        icon.material = new Material(Shader.Find("Unlit/Transparent Cutout"));
        icon.material.mainTexture = icons[index];
        orb.GetComponent<OrbEffector>().modifier = supportOrbs[index].Clone();
        orb.GetComponent<OrbEffector>().spawner = this;
        orb.GetComponent<OrbEffector>().lHandMovement = lHandMovement;
        orb.GetComponent<OrbEffector>().rHandMovement = rHandMovement;

        orbCount++;
        orbs.Add(orb);
        if (!MyNetworkManager.GetInstance())
        {
            return;
        }
        MyNetworkManager.GetInstance().NetworkSpawnSupportOrb(orb, index);

    }

    public GameObject ClientSpawnOrb(Vector3 pos, int orb_id)
    {
        GameObject orb = Instantiate(baseOrb);
        orb.transform.position = pos;

        Renderer icon = orb.transform.Find("Icon").GetComponent<Renderer>();
        icon.material = new Material(Shader.Find("Unlit/Transparent Cutout"));
        icon.material.mainTexture = icons[orb_id];
        orb.GetComponent<OrbEffector>().modifier = supportOrbs[orb_id].Clone();
        orb.GetComponent<OrbEffector>().spawner = this;
        orb.GetComponent<OrbEffector>().lHandMovement = lHandMovement;
        orb.GetComponent<OrbEffector>().rHandMovement = rHandMovement;

        orbs.Add(orb);

        return orb;
    }

    /// <summary>
    /// The count drops on every call, whether or not go is in the list.
    /// </summary>
    public void DecreaseCount(GameObject go)
    {
        orbCount--;
        orbs.Remove(go);
    }

    void OnDrawGizmosSelected()
    {
        Vector3 topLeft = new Vector3(-size.x, (size.y) + yOffset, zPlane);
        Vector3 topRight = new Vector3(size.x, (size.y) + yOffset, zPlane);
        Vector3 bottomLeft = new Vector3(-size.x, -size.y + yOffset, zPlane);
        Vector3 bottomRight = new Vector3(size.x, -size.y + yOffset, zPlane);

        Gizmos.color = new Color(1, 1, 1, 0.2f);
        Debug.DrawLine(topLeft, topRight);
        Debug.DrawLine(topLeft, bottomLeft);
        Debug.DrawLine(topRight, bottomRight);
        Debug.DrawLine(bottomLeft, bottomRight);

        Gizmos.DrawCube(new Vector3(0, yOffset, zPlane), new Vector3(size.x * 2f, size.y * 2f, 0));
    }

    public void EndGameCloseDown()
    {
        // Disabling the component stops Update, so no new orbs spawn while the existing ones
        // animate out.
        this.enabled = false;
        for (int i = 0; i < orbs.Count; i++)
        {
            if (orbs[i])
            {
                orbs[i].transform.DOKill(false);
                orbs[i].transform.DOScale(1.2f, 0.1f);
                // The orb is copied into a local so the completion callback destroys this orb and
                // not whatever orbs[i] holds later.
                GameObject orb = orbs[i];
                // Each orb pops to 1.2 scale over 0.1 s, then shrinks to 0 over 0.3 s and is
                // destroyed. DOKill first stops any tweens it is already running.
                orbs[i].transform.DOScale(0f, 0.3f).SetDelay(0.1f).OnComplete(() =>
                {
                    if (orb)
                    {
                        Destroy(orb);
                    }
                });
            }
        }
    }


    /// <summary>
    /// Spawns one orb for each of the first five prototypes without the timer or the server check,
    /// and counts them toward maxOrbs.
    /// </summary>
    public void DoTutorialSpawn()
    {
        for (int i = 0; i < 5; i++)
        {
            // Lays the orbs out in an arch. With size.x 2, x steps through -2, -1, 0, 1, 2 and y
            // is yOffset plus 0, 0.5, 1, 0.5, 0.
            Vector3 spawnPos = new Vector3(-size.x + i * (size.x * 2) / 4, yOffset + (i <= 2 ? i * 0.5f : (4 - i) * 0.5f), zPlane);

            int index = i;
            GameObject orb = Instantiate(baseOrb);
            orb.transform.position = spawnPos;

            Renderer icon = orb.transform.Find("Icon").GetComponent<Renderer>();
            icon.material = new Material(Shader.Find("Unlit/Transparent Cutout"));
            icon.material.mainTexture = icons[index];
            orb.GetComponent<OrbEffector>().modifier = supportOrbs[index].Clone();
            orb.GetComponent<OrbEffector>().spawner = this;
            orb.GetComponent<OrbEffector>().lHandMovement = lHandMovement;
            orb.GetComponent<OrbEffector>().rHandMovement = rHandMovement;

            orbCount++;
            orbs.Add(orb);
        }
    }
}
