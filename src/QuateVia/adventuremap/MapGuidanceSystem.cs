/*
 * Highlights the route from the map's start portal to its end portal and animates guide arrows
 * along it. HighlightMainRoute gets the chain of paths from the path manager and flips the drawn
 * lines of paths stored the other way round. It then gives those paths a scrolling material copy
 * and spawns a hidden arrow on each long enough path. LateUpdate waits out a delay, fades the
 * arrows in, slides each along its path on a shared looping clock, hides those far from the avatar
 * and scrolls the material. The component exposes itself through a static instance.
 */
using System.Collections.Generic;
using QuateVia.adventuremap.serialization;
using QuateVia.player;
using UnityEngine;

namespace QuateVia.adventuremap
{
	public class MapGuidanceSystem : MonoBehaviour
	{
        /// <summary>
        /// Set in Awake and cleared by any instance's OnDestroy.
        /// </summary>
        private static MapGuidanceSystem _instance;
        public static bool HasInstance { get { return _instance != null; } }
        public static MapGuidanceSystem Instance { get { return _instance; } }

        public List<MapPath> MainRoutePaths { get; private set; }
        
        /// <summary>
        /// arrowAlphaCurve maps squared distance to the avatar, as a fraction of 20 squared, to
        /// alpha; arrowAlphaCurvePath maps the arrow's place along its path to alpha.
        /// </summary>
        [SerializeField] private AnimationCurve arrowAlphaCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
        [SerializeField] private AnimationCurve arrowAlphaCurvePath = AnimationCurve.Linear(0f, 1f, 1f, 0f);
        [SerializeField] private float guideArrowSpeed = 0.25f;
        [SerializeField] private GameObject guideArrowPrefab;
        [SerializeField] private Material guidedPathMat;

        private Material guidedPathMatInstance;

        private List<GuideArrow> arrows;
        private float arrowAnimationTime;

        /// <summary>
        /// Counts up from -5 in LateUpdate: arrows appear when it reaches 0 and fade in until it
        /// reaches 1.
        /// </summary>
        private float initialDelay;
        private bool arrowsActive;

        private class GuideArrow
        {
            public GameObject arrow;
            public SpriteRenderer spriteRenderer;
            public MapPath path;
            public bool reversedPath;

            public GuideArrow(GameObject arrow, MapPath path, bool reversedPath)
            {
                this.arrow = arrow;
                this.path = path;
                this.reversedPath = reversedPath;
                spriteRenderer = arrow.GetComponentInChildren<SpriteRenderer>(true);
            }
        }

        private void Awake()
        {
            _instance = this;
            if(guidedPathMat != null)
            {
                // Need a private instance with its own texture offset:
                guidedPathMatInstance = Object.Instantiate(guidedPathMat);
            }
        }

        private void OnDestroy()
        {
            _instance = null;
            if(guidedPathMatInstance != null)
            {
                Object.Destroy(guidedPathMatInstance);
                guidedPathMatInstance = null;
            }
        }

        public void HighlightMainRoute(AdventureMap map)
		{
			// highlight
			try
			{
				// An ID of 0 counts as unset and is taken from the first End portal. With no End
				// portal, Find returns null and the next line throws, which the catch below logs.
				if (map.endPortalID == 0)
				{
                    List<MapPortalNode> portalNodes = map.NodeManager.FindPortalNodes();
					MapPortalNode endPortal = portalNodes.Find((MapPortalNode p) => { return p.portalType == MapPortalNode.PortalType.End; });
					map.endPortalID = endPortal.GetComponent<IdentifiableMapObject>().mapObjectID;
				}

				List<MapPath> mainRoutePaths = new List<MapPath>();
				// On failure MainRoutePaths keeps its earlier value and no arrows are spawned.
				if(!map.PathManager.IsNodeReachable(map.startPortalID, map.endPortalID, null, mainRoutePaths))
				{
					Debug.LogWarning("Cannot highlight main route through map!");
					return;
				}

                MainRoutePaths = mainRoutePaths;

                HashSet<MapPath> reversedPaths = new HashSet<MapPath>();
                // Has to run before arrows are placed, because their direction and reversed flag
                // depend on which paths were flipped.
                FixRoutePathDirections(MainRoutePaths, map.startPortalID, map.endPortalID, reversedPaths);

                if (guideArrowPrefab != null)
				{
					// Add arrows that animate on the path: 
					arrows = new List<GuideArrow>();
					foreach (MapPath path in mainRoutePaths)
					{
                        if(guidedPathMatInstance != null)
                        {
                            // All route paths share one material copy, so the scroll set in
                            // LateUpdate moves them together.
                            path.pathLineRenderer.sharedMaterial = guidedPathMatInstance;
                        }

                        float pathLength = path.ApproximateLength();
                        // Paths under 12 units still get the scrolling material, just no arrow.
                        if (pathLength < 12f)
                        {
                            // No arrows for short paths
                            continue;
                        }

                        bool reversedPath = reversedPaths.Contains(path);

						const float CENTER_OFFSET = 0.5f;
						float[] rotationFractions = null;
                        float fraction;
						// The out fraction is used to sample the path direction at the spawned
						// point.
						Vector3 middleOfPath = path.ComputePathPointEvenly(CENTER_OFFSET, ref rotationFractions, pathLength, out fraction);
                        Vector3 moveDirection = path.GetPathDirection(fraction);

                        if(reversedPath)
                        {
                            moveDirection = -moveDirection;
                        }

                        GameObject arrow = Instantiate(guideArrowPrefab, middleOfPath, Quaternion.LookRotation(moveDirection), transform);
						arrow.SetActive(false);
						arrows.Add(new GuideArrow(arrow, path, reversedPath));
					}

					initialDelay = -5f;
                    arrowsActive = false;
				}

                if(PlayerHandler.CurrentPlayer != null && PlayerHandler.CurrentPlayer.progress != null)
                {
                    // The player's guide-arrow setting, true by default, decides whether this
                    // GameObject, and so the arrow animation, stays active.
                    gameObject.SetActive(PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.showAdventureMapGuideArrowsSetting, true));
                }
			}
			catch(System.Exception e)
			{
				Debug.LogWarning("Exception while highlighting main route on the map!");
				Debug.LogException(e);
			}
		}

        private void FixRoutePathDirections(List<MapPath> route, int startNodeID, int endNodeID, HashSet<MapPath> reversedPaths)
        {
            if (route == null || route.Count == 0)
            {
                // No path, nothing to fix.
                return;
            }

            AdventureMap map = AdventureMap.Instance;
            IdentifiableMapObject startNode = map.FindMapObjectByID(startNodeID);
            IdentifiableMapObject endNode = map.FindMapObjectByID(endNodeID);
            if (startNode == null || endNode == null)
            {
                Debug.LogError("Didn't find route start and/or end nodes, with IDs: " + startNodeID + ", " + endNodeID);
                return;
            }

            // Walks the route as a chain in which each path should leave from the node the
            // previous one reached. For start 1 and a first path stored from 2 to 1, fromID 2
            // differs, so the path is flipped and the chain goes on from node 2.
            int lastToNode = startNodeID;
            for (int i = 0; i < route.Count; i++)
            {
                MapPath path = route[i];

                bool pathReversed = false;
                if (path.fromID != lastToNode)
                {
                    ReverseVisualPath(path);
                    pathReversed = true;
                    reversedPaths.Add(path);
                }
                
                lastToNode = (pathReversed ? path.fromID : path.toID);

                if( i == route.Count-1 && lastToNode != endNodeID)
                {
                    Debug.LogWarning("Route final path " + path + " does not connect to the given end node " + endNodeID);
                }
            }
        }

        /// <summary>
        /// Only the drawn line is reversed; fromID and toID stay as stored, which is why
        /// reversedPaths records the flipped paths.
        /// </summary>
        private void ReverseVisualPath(MapPath path)
        {
            if (path.pathLineRenderer != null)
            {
                Vector3[] positions = new Vector3[path.pathLineRenderer.positionCount];
                path.pathLineRenderer.GetPositions(positions);
                System.Array.Reverse(positions);
                path.pathLineRenderer.SetPositions(positions);
            }
        }

        private void LateUpdate()
		{
			if(arrows == null || arrows.Count == 0)
			{
				return;
			}

            
			// Shared 0 to 1 clock for all arrows, wrapped by subtracting 1 so the motion loops; at
			// speed 0.25 a loop takes 4 seconds.
			arrowAnimationTime += Time.deltaTime * guideArrowSpeed;
			if(arrowAnimationTime > 1f)
			{
				arrowAnimationTime--;
			}

            if (initialDelay < 1f)
			{
				initialDelay += Time.deltaTime;

                // Happens once per highlight: arrows are activated with their sprites off, and the
                // distance check below decides which ones show.
                if(initialDelay >= 0f && !arrowsActive)
                {
                    arrowsActive = true;
                    foreach (GuideArrow arrow in arrows)
                    {
                        arrow.arrow.SetActive(true);
                        arrow.spriteRenderer.enabled = false;
                    }
                }
            }

			if(initialDelay < 0f)
			{
				return;
			}

            // Arrows update on even frames only; the material scroll below still runs every frame.
            if (Time.frameCount % 2 == 0)
            {
                // Ramps alpha from 0 to full over the first second after the wait.
                float scale = Mathf.Clamp01(initialDelay); // Scale alpha anim at the beginning

                Vector3 avatarPosition = AvatarNavigator.Instance.transform.position;

                foreach (GuideArrow guideArrow in arrows)
                {
                    // Reversed paths run the clock backwards, so the arrow moves against the
                    // stored direction and follows the route.
                    float pathAnimTime = guideArrow.reversedPath ? (1f - arrowAnimationTime) : arrowAnimationTime;
                    guideArrow.path.GetPathPointAndDirection(pathAnimTime, out Vector3 position, out Vector3 direction);
                    if(guideArrow.reversedPath)
                    {
                        direction = -direction;
                    }

                    guideArrow.arrow.transform.SetPositionAndRotation(position, Quaternion.LookRotation(direction));
                    
                    SpriteRenderer spriteRenderer = guideArrow.spriteRenderer;

                    // New alpha based on the animated direction path curve:
                    float pathAlpha = arrowAlphaCurvePath.Evaluate(pathAnimTime);
                                        
                    // Check distance to avatar:
                    float sqrDist = (guideArrow.arrow.transform.position - avatarPosition).sqrMagnitude;
                    if (sqrDist >= 20f * 20f)
                    {
                        spriteRenderer.enabled = false;
                        continue;
                    }

                    spriteRenderer.enabled = true;

                    // New alpha based on the distance alpha curve:
                    pathAnimTime = sqrDist / (20f*20f);

                    Color arrowColor = spriteRenderer.color;
                    arrowColor.a = arrowAlphaCurve.Evaluate(pathAnimTime) * pathAlpha;

                    if (initialDelay < 1f)
                    {
                        arrowColor.a *= scale;
                    }

                    spriteRenderer.color = arrowColor;
                }
            }

            if(guidedPathMatInstance != null)
            {
                guidedPathMatInstance.SetFloat("_UVScrollX", -Time.time);
            }
		}

        public void OnGuideArrowsToggled(bool enabled)
        {
            if(gameObject != null)
            {
                // Arrows are children of this transform, so deactivating hides them and also halts
                // LateUpdate and the path scroll.
                gameObject.SetActive(enabled);
            }
        }
    }
}
