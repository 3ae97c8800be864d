/*
 * Turns a quest lock on the adventure map from locked to open, playing the opening sequence once
 * and saving whether it is open. OpenAnimation gives the sibling NavMeshSpace its walkable space
 * without rebaking, then starts the Open coroutine. Open blocks clicks and level-selector input,
 * turns the avatar toward the lock, plays sounds, camera shake and effects, and calls UpdateState
 * to swap the locked and opened models. After another 2.5 seconds it builds a ring of path markers
 * and reveals them one at a time. On load, DeserializeBytes restores the flag and calls
 * UpdateState, which shows or hides the markers at once with no animation.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using QuateVia;
using QuateVia.adventuremap;
using QuateVia.adventuremap.serialization;
using Prime31.GoKitLite;
using UnityEngine;
using UnityEngine.AI;

[RequireComponent(typeof(QuestObject))]
public class GenericQuestLock : SaveableScript {

    /// <summary>
    /// Set in Open before any waiting, so a second call returns early. It is the only state saved
    /// apart from the leading int header.
    /// </summary>
    bool opened;
    public GameObject lockedPrefab;
    public GameObject openedPrefab;
    public GameObject openingEffect;
    public GameObject lockedParticleEffect;

    public float waitBeforeOpeningTime;
    public float openingAnimationTime;
    public AudioSource[] openingSound;
    public AudioSource finishSound;


    public AudioSource pathAppearSound;
    public GameObject path;

    /// <summary>
    /// Stays null until CreatePathPoints first runs, either from Open or from UpdateState during
    /// deserialization.
    /// </summary>
    List<GameObject> pathPointsList;

    void Start()
    { }


    void CreatePathPoints()
    {
        // Returns early once the list exists, so Open and a load can both call this without
        // creating a second ring of markers.
        if (pathPointsList != null)
            return;

        pathPointsList = new List<GameObject>();

        int pathPointCount = 14;
        float radius = 2.4f;

        for (int i = 0; i < pathPointCount; i++)
        {
            GameObject candidate = Instantiate(path);
            candidate.transform.parent = transform;

            // Spreads the markers evenly around a full circle. For example, with 14 points, i = 7
            // gives 7/14 · 2π = π, which places the marker at (−2.4, 0, 0) from the lock.
            float angle = ((float)i / (pathPointCount)) * (Mathf.PI * 2);

            candidate.transform.position = transform.position + new Vector3(Mathf.Cos(angle) * radius, 0, Mathf.Sin(angle) * radius);

            var renderer = candidate.GetComponent<Renderer>();
            renderer.sortingLayerName = "Background";
            renderer.sortingOrder = -1;

            // place it on the ground center
            Vector3 position;
            Vector3 normal;
            int instanceID;
            // Casts from 3 units above the marker against the Terrain layer only. If nothing is
            // hit, the marker keeps its flat ring position and its prefab rotation.
            if (PlaceOnTerrain.GetTerrainPlacement(candidate.transform.position + new Vector3(0, 3, 0),
                out position, out normal, out instanceID,
				1 << LayerMask.NameToLayer("Terrain")))
            {
                // Lifts the marker 0.1 along the surface normal and points its forward axis along
                // the normal, with its up vector pointing outward along the ring radius.
                candidate.transform.position = position + (normal * 0.1f);
                candidate.transform.rotation = Quaternion.LookRotation(normal, 
                    new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle)));
            }

            // Markers start inactive. AppearPath or UpdateState turns them on.
            candidate.SetActive(false);
            pathPointsList.Add(candidate);
        }

    }

    IEnumerator AppearPath()
    {

        // Each marker plays the same sound and appears 0.3 s after the previous one, so 14 markers
        // take about 4.2 s.
        foreach (GameObject point in pathPointsList)
        {
            pathAppearSound.Play();
            point.SetActive(true);
            yield return new WaitForSeconds(0.3f);
        }
    }

    public void OpenAnimation()
    {
        GetComponent<NavMeshSpace>().SetMakeNavMeshSpace(true, false);
        StartCoroutine(Open());
    }

    IEnumerator Open()
    {
        // Guards against a second run, because opened is only set a few lines below.
        if (opened)
            yield break;

        // Disables clicks so the lock can't be activated again during the animation. UpdateState
        // later leaves clicks disabled while opened is true.
        GetComponent<MapObjectClickable>().enabled = false;

        opened = true;

        var locomotion = AvatarNavigator.Instance.GetComponent<AvatarLocomotion>();
        locomotion.OverrideLookAtPosition(transform.position, -1f);
        locomotion.IsLooking = true;

        if (AdventureMapLevelSelector.HasInstance)
        {
            // delay for a frame so that the level selector has finished any GUI navigation processing
            // it may've received by quest messages it has registered to
            yield return null;
            AdventureMapLevelSelector.Instance.EnableInputs = false;
        }

        // wait a little so that the player has time to turn the avatar towards the quest lock

        yield return new WaitForSeconds(waitBeforeOpeningTime);

        foreach (AudioSource sound in openingSound)
        {
            sound.Play();
        }

        MapCamera mapCamera = AdventureMap.Instance.MapCamera.GetComponent<MapCamera>();
        // Max keeps any longer shake that is already running instead of cutting it down to 1
        // second.
        mapCamera.ShakeTimer = Mathf.Max(mapCamera.ShakeTimer, 1f);
        openingEffect.SetActive(true);

        yield return new WaitForSeconds(openingAnimationTime);

        finishSound.Play();

        // Grows the opened model from 1% scale to full size over 1 second, with a back ease-out
        // that overshoots slightly before settling.
        GoKitLite.instance.scaleFrom(openedPrefab.transform, 1, new Vector3(0.01f, 0.01f, 0.01f), false).setEaseFunction(GoKitLiteEasing.Back.EaseOut);
        mapCamera.ShakeTimer = Mathf.Max(mapCamera.ShakeTimer, 1f);

        // Passing false skips the path markers; they are created and revealed only after the delay
        // below.
        UpdateState(false);

        // gui updates are allowed again after the lock has opened
        if (AdventureMapLevelSelector.HasInstance)
            AdventureMapLevelSelector.Instance.EnableInputs = true;

        // wait for some more time before showing the stone path
        yield return new WaitForSeconds(2.5f);

        CreatePathPoints();

        StartCoroutine(AppearPath());
    }

    public override byte[] SerializeBytes()
    {
        using (MemoryStream m = new MemoryStream())
        {
            using (BinaryWriter writer = new BinaryWriter(m))
            {
                // The layout is an Int32 header of 0 followed by the Boolean flag.
                // DeserializeBytes reads the header and discards it.
                writer.Write(0);
                writer.Write(opened);
            }

            return m.ToArray();
        }
    }

    public override void DeserializeBytes(byte[] bytes)
    {
        using (MemoryStream m = new MemoryStream(bytes))
        {
            using (BinaryReader reader = new BinaryReader(m))
            {
                // If the bytes are short or malformed, the exception is logged and UpdateState is
                // not run. If the read fails before the flag is assigned, opened keeps its current
                // value.
                try
                {
                    reader.ReadInt32();
                    this.opened = reader.ReadBoolean();

                    this.UpdateState(true);
                }
                catch (System.Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
        }
    }


    void UpdateState(bool updatingFromDeserialize)
    {
        if (opened)
        {

            // Once the lock is open, its sphere collider is removed and the NavMeshObstacle is
            // widened to radius 1.2 with carving on, so the nav mesh is cut around the opened
            // model.
            Destroy(GetComponent<SphereCollider>());

            NavMeshObstacle navMeshObstacle = GetComponent<NavMeshObstacle>();
            navMeshObstacle.radius = 1.2f;
            navMeshObstacle.carving = true;
        }

        lockedPrefab.SetActive(!opened);
        openedPrefab.SetActive(opened);

        ParticleSystem[] particleSystems = lockedParticleEffect.GetComponentsInChildren<ParticleSystem>();

        foreach (ParticleSystem sys in particleSystems)
        {
            // The emission and main modules are struct handles, so setting values through a local
            // copy still changes the particle system.
            ParticleSystem.EmissionModule module = sys.emission;
            module.enabled = !opened;

            if (opened)
            {
                ParticleSystem.MainModule main = sys.main;
                // With emission off, tripling the simulation speed makes the particles already
                // alive finish sooner.
                main.simulationSpeed = 3f;
            }

        }

        // Only runs on load. Markers are created and set to match opened, so a saved open lock
        // shows its path at once and a saved locked lock gets hidden markers.
        if (updatingFromDeserialize)
        {

            CreatePathPoints();

            foreach (GameObject candidate in pathPointsList)
            {
                candidate.SetActive(opened);
            }
        }

        // The lock stays clickable only while it is locked.
        GetComponent<MapObjectClickable>().enabled = !opened;

    }
}
