/*
 * Runs the reward-gem sequence on the adventure map: SpawnCollectibles creates gems that fly in
 * arcs from a level position to spots around the avatar, and Update drives a small state machine
 * that waits out an optional delay, makes landed gems hover, pulls them toward the avatar once it
 * has moved and picks them up. Each pickup steps the coin counter from the pre-reward balance
 * toward the player's real balance and replays a fading counter popup. After the last gem, two
 * hide intervals run in turn before the component disables itself.
 */
using System.Collections.Generic;
using QuateVia.adventuremap.serialization;
using QuateVia.player;
using QuateVia.sound;
using TMPro;
using UnityEngine;
using UnityEngine.AI;

namespace QuateVia.adventuremap
{
    public class CollectibleRewards : MonoBehaviour
    {
        /// <summary>
        /// Waiting while delay runs, CollectingRewards while gems remain, Finishing for one hide
        /// interval after the last pickup, then Deactivating for a second interval before the
        /// component disables itself.
        /// </summary>
        private enum State
        {
            Waiting,
            CollectingRewards,
            Finishing,
            Deactivating
        }

        /// <summary>
        /// Per-gem runtime data. While the gem is in the air, flightTimer counts arc time; after
        /// landing it is reused as the hover phase, starting negative as a random wait.
        /// </summary>
        private class Collectible
        {
            public Vector3 spawnPos;
            public Vector3 landingPos;
            public float flightTimer;
            public float flightDuration;
            public float flightHeight;
            public GameObject go;
            public Transform transform;
            public Transform graphicsTr;
            public TrailRenderer trails;
            public bool landed;
        }

        /// <summary>
        /// Seconds the popup stays after the latest pickup; Finishing and Deactivating each also
        /// wait this long.
        /// </summary>
        private const float COIN_COUNTER_TIME_TO_HIDE = 2;
        private static readonly int ANIM_PARAM_VISIBLE = Animator.StringToHash("Visible");
        private static readonly int fadeParamID = Shader.PropertyToID("_Fade");

        [SerializeField]
        private GameObject collectiblePrefab;
        [SerializeField]
        private ParticleSystem avatarEffectPrefab;
        private ParticleSystem avatarEffect;

        [Header("Coin counter")]
        [SerializeField]
        private CoinCounterNew coinCounter;
        [SerializeField]
        private Transform fadingCoinCounter;
        private TMP_Text fadingCounterText;
        private Animator fadingCounterAnimator;
        private Material fadingGemOutlineMat;
        private Material fadingGemMat;

        [Header("Sounds")]
        [SerializeField]
        private SoundSet collectSounds;
        [SerializeField]
        private SoundSet landingSounds;
        private float lastSoundTime;
        private int soundPitchCounter;

        [SerializeField]
        private Vector3 rotationSpeed = Vector3.zero;
        [SerializeField]
        private float collectDistance = 5;
        [SerializeField]
        private float collectPower = 3;
        [SerializeField]
        private LayerMask terrainLayer = 0;
        [SerializeField]
        private float heightOffset = 0.5f;
        [SerializeField]
        private AnimationCurve flightCurve = AnimationCurve.Linear(0,0,1,1);
        [SerializeField]
        private AnimationCurve hoverCurve = AnimationCurve.Linear(0,0,1,1);
        [SerializeField]
        private float startPitch = 1;
        [SerializeField]
        private float endPitch = 2;

        private List<Collectible> collectibles;
        private int walkableMask;

        /// <summary>
        /// Seconds left before hidden gems appear; counted down only in Update.
        /// </summary>
        private float delay;

        private AvatarNavigator avatarNav;
        /// <summary>
        /// Gems are neither attracted nor picked up until the avatar is more than 0.4 units from
        /// avatarStartPos.
        /// </summary>
        private bool avatarHasMoved;
        private Vector3 avatarStartPos;

        private State currentState;

        /// <summary>
        /// Balance before the reward, gems taken so far and total gems spawned; together they set
        /// the interpolated counter value.
        /// </summary>
        private int previousPlayerMoney;
        private int collectedRewards;
        private int visualGems;
        private Vector3 scaleAnimVel;
        /// <summary>
        /// Countdown to hiding the popup; each pickup restarts it, and it is reused for the
        /// Finishing and Deactivating waits.
        /// </summary>
        private float hideTimer;

        private CanvasGroup canvasGroup;

        private void Awake()
        {
            // Shift binds before OR, so the mask is the Walkable area's bit combined with 16;
            // SpawnCollectible samples landing spots with it.
            walkableMask = 1 << NavMesh.GetAreaFromName("Walkable") | 16;
            // Stays idle until SpawnCollectibles enables it.
            enabled = false;
            if (coinCounter != null)
            {
                coinCounter.counterType = CoinCounterNew.CounterType.Static;
                if (AdventureMapLevelSelector.HasInstance)
                    coinCounter.CoinCount = AdventureState.Instance.LastCoinCount;
            }
            if (fadingCoinCounter != null)
            {
                fadingCounterAnimator = fadingCoinCounter.GetComponent<Animator>();
                fadingCounterText = fadingCoinCounter.GetComponentInChildren<TMP_Text>();
                fadingCoinCounter.gameObject.SetActive(false);
                // Fills the text from coinCounter without showing the popup.
                UpdateFadingCounter(false);

                canvasGroup = fadingCoinCounter.GetComponent<CanvasGroup>();

                Transform gem = fadingCoinCounter.FindTransformInChildren("Gem");
                Renderer rend = gem.GetComponent<Renderer>();
                rend.sortingLayerName = "GUI";
                // Renderer.material gives this renderer its own material instance, so the fading
                // in Update leaves other users of the material untouched.
                fadingGemOutlineMat = rend.material;
                rend = gem.GetChild(0).GetComponent<Renderer>();
                rend.sortingLayerName = "GUI";
                fadingGemMat = rend.material;
            }
        }

        private void OnDisable()
        {
            DestroyCollectibles();
        }

        private void DestroyCollectibles()
        {
            if (collectibles != null)
                collectibles.Clear();
            // Destroys every child of this object, which is where SpawnCollectible parents each
            // gem; the avatar effect hangs under the avatar and is not affected.
            for (int i = transform.childCount-1; i >= 0; i--)
            {
                Destroy(transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Stops the sequence, drops all gems and syncs the counter to the player's current coins.
        /// Clearing avatarNav and avatarEffect makes the next SpawnCollectibles fetch the avatar
        /// again and instantiate a new effect.
        /// </summary>
        internal void ResetCollectibles()
        {
            enabled = false;
            DestroyCollectibles();
            if (coinCounter != null)
            {
                coinCounter.CoinCount = PlayerHandler.CurrentPlayer.progress.CoinCount;
            }
            fadingCoinCounter.gameObject.SetActive(false);
            avatarNav = null;
            avatarEffect = null;
        }

        private void Update()
        {
            // Capped so that a long frame, say 0.5 s, advances flights and timers by only 0.1 s.
            float deltaTime = Mathf.Min(Time.deltaTime, 0.1f);
            // While the delay runs nothing else updates. When it ends, the hidden gems appear and
            // the avatar start position is taken then, so movement during the wait doesn't count.
            if (currentState != State.Deactivating && delay > 0f)
            {
                delay -= deltaTime;
                if (delay <= 0f)
                {
                    foreach (var col in collectibles)
                        col.go.SetActive(true);
                    avatarHasMoved = false;
                    avatarStartPos = avatarNav.transform.position;
                    currentState = State.CollectingRewards;
                }
                return;
            }

            // The popup keeps animating during Deactivating until its hide timer runs out.
            if (currentState != State.Deactivating || hideTimer > 0f)
            {
                if (fadingCoinCounter != null && fadingCoinCounter.gameObject.activeSelf)
                {
                    // Eases the 1.333 pop scale set in UpdateFadingCounter back to 1 on unscaled
                    // time, at most 1 unit per second.
                    fadingCoinCounter.localScale = Vector3.SmoothDamp(fadingCoinCounter.localScale, Vector3.one, ref scaleAnimVel, 0.25f, 1f, Time.unscaledDeltaTime);

                    if (fadingGemOutlineMat != null)
                    {
                        // Copies the canvas group's alpha into the gem materials so the 3D gem
                        // fades with the counter.
                        Color col = fadingGemOutlineMat.color;
                        col.a = canvasGroup.alpha;
                        fadingGemOutlineMat.color = col;
                    }
                    if (fadingGemMat != null)
                    {
                        fadingGemMat.SetFloat(fadeParamID, canvasGroup.alpha);
                    }
                }
            }

            Vector3 avatarPos = avatarNav.transform.position;

            float collectDistanceSq = collectDistance * collectDistance;
            if (!avatarHasMoved)
            {
                var avatarDelta = avatarPos - avatarStartPos;
                if (avatarDelta.sqrMagnitude > 0.4f*0.4f)
                    avatarHasMoved = true;
            }

            if (currentState == State.CollectingRewards)
            {
                SimulateCollectibles(deltaTime, avatarPos, collectDistanceSq);
            }

            // Each expiry clears the animator's Visible flag. During CollectingRewards that only
            // hides the popup; Finishing moves on to Deactivating and restarts the timer, and an
            // expiry in Deactivating shuts everything down.
            if (hideTimer > 0f)
            {
                hideTimer -= deltaTime;
                if (hideTimer <= 0f)
                {
                    fadingCounterAnimator.SetBool(ANIM_PARAM_VISIBLE, false);
                    if (currentState == State.Finishing)
                    {
                        currentState = State.Deactivating;
                        hideTimer = COIN_COUNTER_TIME_TO_HIDE;
                    }
                    else if (currentState == State.Deactivating)
                    {
                        // Update stops until SpawnCollectibles enables the component again.
                        enabled = false;
                        if (avatarEffect != null)
                            avatarEffect.gameObject.SetActive(false);
                        fadingCoinCounter.gameObject.SetActive(false);
                    }
                }
            }
        }

        private void SimulateCollectibles(float deltaTime, Vector3 avatarPos, float collectDistanceSq)
        {
            // Iterates backward because a pickup removes the current index.
            for (int i = collectibles.Count - 1; i >= 0; i--)
            {
                Collectible col = collectibles[i];
                if (!col.landed)
                {
                    if (col.flightTimer < col.flightDuration)
                    {
                        col.flightTimer += deltaTime;
                        float timer = col.flightTimer;
                        // On landing, flightTimer becomes a random value between -1 and 0. That
                        // holds back the gem's hover and pickup for up to a second and staggers
                        // gems that land together.
                        if (timer >= col.flightDuration)
                        {
                            col.landed = true;
                            col.flightTimer = -Random.value;
                            // Landing and pickup sounds share lastSoundTime, so only one of them
                            // plays within any 0.1 s.
                            if (Time.time-lastSoundTime > 0.1f)
                            {
                                SoundEngine.Instance.Play(landingSounds, 0.5f, Random.Range(0.9f, 1.1f));
                                lastSoundTime = Time.time;
                            }
                        }

                        // The horizontal path is a straight lerp, and the curve adds height scaled
                        // by flightHeight; at t 0.5, a curve value of 0.5 with height 1.2 lifts
                        // the gem 0.6.
                        float t = Mathf.Clamp01(timer / col.flightDuration);

                        Vector3 pos = Vector3.Lerp(col.spawnPos, col.landingPos, t);
                        pos.y += flightCurve.Evaluate(t) * col.flightHeight;
                        col.transform.position = pos;
                    }
                }
                else
                {
                    Vector3 colPos = col.transform.position;

                    col.flightTimer += deltaTime;
                    // Wraps the hover phase back into the curve's 0 to 1 range; a negative value
                    // just counts up toward zero.
                    if (col.flightTimer > 1f)
                        col.flightTimer--;
                    if (col.flightTimer >= 0f)
                    {
                        float yOffset = hoverCurve.Evaluate(col.flightTimer);

                        // Only the graphics child bobs; col.transform stays on the landing point,
                        // which attraction measures from and moves.
                        col.graphicsTr.position = colPos + new Vector3(0, yOffset, 0);
                        if (col.trails != null && col.trails.enabled)
                            col.trails.enabled = false;
                    }
                    col.graphicsTr.Rotate(rotationSpeed * deltaTime);

                    // Gems in their random wait, or any gem while the avatar hasn't moved, stay
                    // where they are.
                    if (!avatarHasMoved || col.flightTimer < 0f)
                        continue;

                    AttractAndPickupCollectible(i, col, colPos, deltaTime, avatarPos, collectDistanceSq);
                }
            }
        }

        private void AttractAndPickupCollectible(int i, Collectible col, Vector3 colPos, float deltaTime, Vector3 avatarPos, float collectDistanceSq)
        {
            // Pull falls off linearly with squared distance: with collectDistance 5 (25 squared)
            // and the avatar 3 away (9), mul is 0.64, so the gem moves 0.64 * collectPower *
            // deltaTime toward the avatar.
            Vector3 delta = avatarPos - colPos;
            float sqrDist = delta.sqrMagnitude;
            if (sqrDist < collectDistanceSq)
            {
                float mul = 1f - (sqrDist / collectDistanceSq);
                col.transform.position += delta.normalized * mul * deltaTime * collectPower;

                if (sqrDist < 0.5f*0.5f)
                {
                    col.go.SetActive(false);
                    collectibles.RemoveAt(i);
                    collectedRewards++;
                    // Taking the last gem starts Finishing; the popup still stays for one hide
                    // interval.
                    if (collectibles.Count <= 0)
                    {
                        currentState = State.Finishing;
                        hideTimer = COIN_COUNTER_TIME_TO_HIDE;
                    }
                    if (avatarEffect != null)
                    {
                        avatarEffect.Emit(1);
                    }

                    if (coinCounter != null)
                    {
                        int realMoney = PlayerHandler.CurrentPlayer.progress.CoinCount;
                        // Lerps from the pre-reward balance to the real one by the share of gems
                        // taken, rounding up: previous 100, real 110, 20 gems and 5 taken give
                        // 102.5, shown as 103, and the last gem shows exactly 110.
                        int currentMoney = Mathf.CeilToInt(Mathf.Lerp(previousPlayerMoney, realMoney, collectedRewards / (float)visualGems));
                        // The shown value is capped at the real balance, and an error is logged.
                        if (currentMoney > realMoney)
                        {
                            Debug.LogError("Something wrong with gem counting? currentMoney: " + currentMoney + " vs real: " + realMoney);
                            currentMoney = realMoney;
                        }
                        // Logs when the balance is not above the pre-reward value; the counter
                        // still updates.
                        if (realMoney <= previousPlayerMoney)
                        {
                            Debug.LogError("Something wrong with gem counting? realMoney: " + realMoney + " vs previous: " + previousPlayerMoney);
                        }

                        coinCounter.CoinCount = currentMoney;
                        UpdateFadingCounter(true);
                        hideTimer = COIN_COUNTER_TIME_TO_HIDE;
                    }
                    // Pitch climbs from startPitch to endPitch with the pickup count, and a gap of
                    // more than a second restarts the climb. Pickups within 0.1 s of the last
                    // sound play nothing but still advance the count.
                    float timeDiff = Time.time-lastSoundTime;
                    if (timeDiff > 0.1f)
                    {
                        if (timeDiff > 1f)
                            soundPitchCounter = 0;
                        SoundEngine.Instance.Play(collectSounds, 1, Mathf.Lerp(startPitch, endPitch, soundPitchCounter / (float)visualGems));
                        lastSoundTime = Time.time;
                    }
                    soundPitchCounter++;
                }
            }
        }

        /// <summary>
        /// Starts a reward sequence. previousPlayerMoney is the balance before the reward;
        /// GemSpawner reads it before adding the amount. count is scaled into a gem count, and
        /// delay keeps the gems hidden in Waiting. A repeat call syncs the counters to the current
        /// balance and destroys the earlier gems first.
        /// </summary>
        public void SpawnCollectibles(int previousPlayerMoney, int count, Vector3 levelPos, Vector3 avatarPos, float delay = 0)
        {
            this.delay = delay;
            if (collectibles == null)
            {
                collectibles = new List<Collectible>();
            }
            else
            {
                if (coinCounter != null)
                {
                    coinCounter.CoinCount = PlayerHandler.CurrentPlayer.progress.CoinCount;
                    fadingCounterText.SetText("{0}", coinCounter.CoinCount);
                }
                DestroyCollectibles();
            }
            // Rounded up: a reward of 10 with multiplier 1.5 spawns 15 gems.
            visualGems = Mathf.CeilToInt(count * QuateVia.game.GameSettings.adventureMapSettings.CollectibleGemsMultiplier);
            currentState = delay > 0f ? State.Waiting : State.CollectingRewards;

            avatarNav = AvatarNavigator.Instance;
            avatarHasMoved = false;
            avatarStartPos = avatarNav.transform.position;

            this.previousPlayerMoney = previousPlayerMoney;
            collectedRewards = 0;

            soundPitchCounter = 0;

            Debug.Log("REWARD: "+count+" -> spawn gems: "+visualGems+", mul: "+QuateVia.game.GameSettings.adventureMapSettings.CollectibleGemsMultiplier+"\n Player money: "+PlayerHandler.CurrentPlayer.progress.CoinCount+", prev money: "+previousPlayerMoney);

            // Created once, under the avatar at the prefab's position offset, and reused by later
            // calls.
            if (avatarEffect == null && avatarEffectPrefab != null)
            {
                avatarEffect = Instantiate(avatarEffectPrefab, avatarNav.transform.position+avatarEffectPrefab.transform.position, avatarEffectPrefab.transform.rotation, avatarNav.transform);
            }
            if (avatarEffect != null)
                avatarEffect.gameObject.SetActive(true);

            for (int i = 0; i < visualGems; ++i)
            {
                SpawnCollectible(levelPos, avatarPos);
            }
            enabled = true;
        }
        private void SpawnCollectible(Vector3 levelPos, Vector3 avatarPos)
        {
            // Picks a point within 6 units of the avatar at its height and snaps it to the NavMesh
            // within 7 units. The point is raised by heightOffset, then x and z are jittered by up
            // to 2 units without snapping again; without a NavMesh hit, the terrain raycast
            // supplies the height.
            Vector3 randomPos = avatarPos + Random.insideUnitSphere * 6;
            randomPos.y = avatarPos.y;
            if (NavMesh.SamplePosition(randomPos, out NavMeshHit hit, 7, walkableMask))
            {
                randomPos = hit.position + Vector3.up * heightOffset;
                Vector3 randomOffsetPos = randomPos + Random.insideUnitSphere * 2;
                randomPos.x = randomOffsetPos.x;
                randomPos.z = randomOffsetPos.z;
            }
            else
            {
                randomPos = SampleTerrain(randomPos) + Vector3.up * heightOffset;
            }
            // Each gem starts at levelPos as a child of this object, which DestroyCollectibles
            // relies on.
            GameObject collectibleObject = Instantiate(collectiblePrefab, levelPos, collectiblePrefab.transform.rotation, transform);
            // landed is false and flightTimer 0 by default, so every gem starts in flight.
            var collectible = new Collectible
            {
                go = collectibleObject,
                transform = collectibleObject.transform,
                graphicsTr = collectibleObject.transform.GetChild(0),
                spawnPos = levelPos,
                landingPos = randomPos,
                flightHeight = Random.Range(0.75f, 1.5f),
                trails = collectibleObject.GetComponentInChildren<TrailRenderer>()
            };
            // Hidden during a delay; Update shows it when the delay ends.
            if (delay > 0f)
            {
                collectibleObject.SetActive(false);
            }

            // Gives each gem a random starting angle of up to twice rotationSpeed.
            collectible.graphicsTr.Rotate(rotationSpeed * Random.value * 2);

            collectible.graphicsTr.GetComponent<MeshRenderer>().sortingOrder = 1000;
            // The child's renderer sorts at 900, below the parent's 1000.
            collectible.graphicsTr.GetChild(0).GetComponent<MeshRenderer>().sortingOrder = 900;

            Vector3 distVec = randomPos - levelPos;
            distVec.y = 0;
            float dist = distVec.magnitude;
            // Duration grows with arc height and horizontal distance: height 1, distance 10 and
            // factor 0.08 give 0.5 + 0.8 = 1.3 s.
            collectible.flightDuration = (0.5f * collectible.flightHeight) + dist * Random.Range(0.05f, 0.10f);

            collectibles.Add(collectible);
        }

        /// <summary>
        /// Refreshes the popup text from coinCounter. With animate set, it also shows the popup,
        /// sets Visible and snaps the scale to 1.333 for Update to ease back. It does nothing
        /// unless both the text and the coin counter exist.
        /// </summary>
        private void UpdateFadingCounter(bool animate = false, bool updateText = true)
        {
            if (fadingCounterText != null && coinCounter != null)
            {
                if (updateText)
                {
                    fadingCounterText.SetText("{0}", coinCounter.CoinCount);
                }
                if (animate)
                {
                    fadingCoinCounter.gameObject.SetActive(true);
                    fadingCounterAnimator.SetBool(ANIM_PARAM_VISIBLE, true);
                    fadingCoinCounter.localScale = new Vector3(1.333f, 1.333f, 1.333f);
                    scaleAnimVel = Vector3.zero;
                }
            }
        }

        private Vector3 SampleTerrain(Vector3 pos)
        {
            // Casts from 10 units above over 50 units, finding surfaces from 10 above to 40 below
            // the point; on a miss the point comes back unchanged.
            if (Physics.Raycast(pos + new Vector3(0, 10, 0), Vector3.down, out RaycastHit hit, 50, terrainLayer))
            {
                pos = hit.point;
            }
            return pos;
        }
    }
}
