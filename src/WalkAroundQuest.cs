/*
 * Controls a quest creature that sleeps as a nav mesh obstacle and, once woken, moves as a
 * NavMeshAgent. Awake, it either follows a target (the avatar when none is set) or wanders to
 * random points while the map camera sees it. UpdateAnim switches between the two modes and
 * fetches the agent that Update depends on, so it must run after any change to the wake flag. Wake
 * state, stop distance, follow mode and target ID are saved, and a loaded target is looked up
 * again by its map object ID.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections;
using QuateVia.adventuremap;
using QuateVia.adventuremap.serialization;
using System.IO;
using System;
using QuateVia;

[RequireComponent(typeof(NavMeshAgent))]
public class WalkAroundQuest : SaveableScript {

    private static readonly int PARAM_SPEED = Animator.StringToHash("Speed");

	bool wake;
	public float WalkTime = 5;
	public float WalkRange = 10;
    /// <summary>
    /// A value of -1 means unset, and UpdateAnim then leaves the agent's stopping distance alone;
    /// the setter also applies a new value to an agent that has already been found.
    /// </summary>
    private float stopDistance = -1;

    public float StopDistance
    {
        get
        {
            return stopDistance;
        }

        set
        {
            stopDistance = value;
            if (agent != null)
            {
                agent.stoppingDistance = value;
            }
        }
    }

	NavMeshAgent agent;
	float timer;

	public bool followTarget;
	public IdentifiableMapObject target;
    Animator animController;

    bool hasParamSpeed = false;

    Vector3 destination;

    void OnEnable()
    {
        animController = this.gameObject.GetComponentInChildren<Animator>();

        UpdateAnim();

        hasParamSpeed = false;
        // Speed is written to the animator only when its controller defines that parameter, which
        // is checked by hash on each enable.
        var pars = animController.parameters;
        foreach (var p in pars)
        {
            if (p.nameHash == PARAM_SPEED)
            {
                hasParamSpeed = true;
                break;
            }
        }


    }

	void Start () {
	}

   

    // Update is called once per frame
    void Update () {



        if (agent != null && agent.enabled)
        {
            // While off the nav mesh, the agent is warped every 5 seconds to the nearest nav mesh
            // point within 1 unit, if one exists.
            if (!agent.isOnNavMesh)
            {
                timer -= Time.deltaTime;
                if (timer < 0)
                {
                    timer = 5;
                    NavMeshHit hit;
                    if (NavMesh.SamplePosition(this.transform.position, out hit, 1f, NavMesh.AllAreas))
                        agent.Warp(hit.position);
                }
            }
            else
            {
                if (this.hasParamSpeed) animController.SetFloat(PARAM_SPEED, agent.velocity.magnitude);

                if (followTarget)
                {
                    Vector3 targetPos;
                    if (target == null)
                    {
                        targetPos = AvatarNavigator.Instance.transform.position;
                    }
                    else
                    {
                        targetPos = target.transform.position;
                    }

                    // Re-paths only when the target has moved more than 0.5 units from the last
                    // destination set, not on every frame.
                    if (Vector3.Distance(this.destination, targetPos) > 0.5f)
                    {
                        this.destination = targetPos;
                        agent.destination = targetPos;
                    }




                }
                else
                {
                    timer -= Time.deltaTime;
                    if (timer < 0)
                    {
                        // Random.Range with int arguments adds 0 or 1, so with WalkTime 5 the next
                        // move comes after 5 or 6 seconds.
                        timer = WalkTime + UnityEngine.Random.Range(0, 2);

                        // New wander points are picked only while the creature is in the map
                        // camera's view; offscreen it keeps its last destination.
                        bool visible = CameraFrustumPlanes.IsPointVisibleInViewPort(AdventureMap.Instance.MapCamera, this.transform.position);
                        if (visible)
                        {
                            Vector3 randomPoint = UnityEngine.Random.insideUnitSphere * WalkRange;
                            randomPoint += this.transform.position;
                            NavMeshHit hit;
                            if (NavMesh.SamplePosition(randomPoint, out hit, WalkRange, NavMesh.AllAreas))
                            {

                                agent.destination = (hit.position);
                            }
                            else
                            {
                                // When no nav mesh point lies near the random point, the wait
                                // shrinks to a tenth for a quick retry, for example from 5 to 0.5
                                // seconds.
                                timer = timer * 0.1f;
                            }
                        }

                    }
                }
            }
        }
	}


	public bool isWake() {
		return wake;
	}

	/// <summary>
	/// Waking resets the wander timer. During an active conversation, the switch to walking waits
	/// until the conversation ends, plus one second.
	/// </summary>
	public void WakeUp(){
		if (!wake) {
            wake = true;

            timer = WalkTime;

			if (ConversationSystem.HasInstance && ConversationSystem.Instance.enabled)
            {
				ConversationSystem.Instance.conversationEndCallback += UpdateAnimLater;
            }
			else
			{
				UpdateAnim();
			}
		}
    }

	/// <summary>
	/// With updateState false only the flag changes, and agent and obstacle stay as they are until
	/// UpdateAnim runs.
	/// </summary>
	public void Sleep(bool updateState){
        wake = false;
        if (updateState)
        {
            if (this.hasParamSpeed) animController.SetFloat(PARAM_SPEED, 0);
            UpdateAnim();
        }
	}

	void UpdateAnimLater(){
		StartCoroutine (UpdateAnimLater2 ());
	}

	System.Collections.IEnumerator UpdateAnimLater2(){
		yield return new WaitForSeconds (1);
		UpdateAnim();
	}

	/// <summary>
	/// Sets the found object's IdentifiableMapObject as the target and wakes the creature; it only
	/// moves toward the target while followTarget is true. An object without that component leaves
	/// the target null, which Update treats as the avatar.
	/// </summary>
	public void StartFollowing(string name){
        GameObject followObject = GameObjectExtensions.FindApproximate(name);
        if (followObject == null)
        {
            Debug.LogError("Didn't find GameObject '" + name + "' to follow!");
        }
        else
        {
            this.target = followObject.GetComponent<IdentifiableMapObject>();
            WakeUp();
        }
	}


	/// <summary>
	/// The agent and obstacle are toggled opposite to each other, so only one is active at a time;
	/// waking also turns off the object's NavMeshSpace.
	/// </summary>
	void UpdateAnim () {
        NavMeshObstacle obstacle = this.GetComponentInChildren<NavMeshObstacle>();
        if(obstacle != null)
        {
			obstacle.enabled = !wake;
        }

        agent = this.GetComponentInChildren<NavMeshAgent>();
		if (agent != null)
		{
            agent.enabled = wake;
            if (stopDistance >= 0) agent.stoppingDistance = stopDistance;
		}

		if(wake){
			NavMeshSpace navMeshSpace = this.GetComponent<NavMeshSpace>();
            if (navMeshSpace != null) navMeshSpace.makeNavMeshSpace = false;
			
		}
	}

    public override byte[] SerializeBytes()
    {
        using (var ms = new MemoryStream())
        {
            using (var writer = new BinaryWriter(ms))
            {
                // Version 1 layout: a 32-bit version, the wake flag, the stop distance as a float,
                // the follow flag, then the target map object ID (0 for none).
                writer.Write(1); //version
                writer.Write(wake);
                writer.Write(this.stopDistance);
                writer.Write(this.followTarget);
                if (this.target != null)
                {
                    writer.Write(this.target.mapObjectID);
                }
                else
                {
                    writer.Write(0);
                }
            }

            return ms.ToArray();
        }
    }

    public override void DeserializeBytes(byte[] bytes)
    {
        using (var ms = new MemoryStream(bytes))
        {
            using (var reader = new BinaryReader(ms))
            {
                try
                {
                    // Version 0 data holds only the wake flag, so the later fields keep their
                    // current values.
                    int version = reader.ReadInt32();
                    wake = reader.ReadBoolean();
                    if (version >= 1)
                    {
                        this.stopDistance = reader.ReadSingle();
                        this.followTarget = reader.ReadBoolean();
                        var targetId = reader.ReadInt32();
                        if (targetId != 0)
                        {
                            // A target ID that no longer resolves leaves the target null, so a
                            // following creature falls back to the avatar.
                            this.target = AdventureMap.Instance.FindMapObjectByID(targetId); //possible null
                            targetId = 0;
                        }
                        else
                        {
                            this.target = null;
                        }
                    }
                    UpdateAnim();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
