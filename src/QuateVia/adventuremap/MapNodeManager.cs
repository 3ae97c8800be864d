/*
 * Keeps the map's registry of nodes and level-star nodes. Registering a node wires its clickable
 * child to NodeActivated and asks the map's path manager to refresh that node's paths.
 * NodeActivated decides whether the node's level is queued for creation by checking quest gates
 * and any MapNodeState that postpones it, then notifies every MapNodeState on the node. The find
 * methods search the registered nodes by ID or by component type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.AI;

using QuateVia.adventuremap.serialization;
using QuateVia.player;

namespace QuateVia.adventuremap
{
	[DisallowMultipleComponent]
	public class MapNodeManager : MonoBehaviour
	{
		#region Private vars

		private AdventureMap _map;

		private List<MapNode> mapNodes = new List<MapNode>();
		private List<MapLevelNode> levelStarNodes = new List<MapLevelNode>();

		#endregion

		#region Public props
		
		public int NodeCount { get { return mapNodes.Count; } }

		public List<MapLevelNode> LevelStarNodes { get { return levelStarNodes; } }

		/// <summary>
		/// Fetched from this GameObject on first use and cached; it can still be null, which
		/// RegisterMapNode checks.
		/// </summary>
		private AdventureMap Map
		{
			get
			{
				if(_map == null)
				{
					_map = GetComponent<AdventureMap>();
				}
				return _map;
			}
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Finds a map node by its ID.
		/// </summary>
		public MapNode FindMapNodeByID(int id)
		{
			// Linear scan: the first node with a matching ID wins, and an unknown ID returns null.
			foreach(MapNode node in mapNodes)
			{
				if(node.mapObjectID == id)
				{
					return node;
				}
			}
			return null;
		}

        public List<MapPortalNode> FindPortalNodes()
        {
            List<MapPortalNode> portalNodes = new List<MapPortalNode>();
            foreach (MapNode node in mapNodes)
            {
                MapPortalNode portalNode = node.GetComponent<MapPortalNode>();
                if (portalNode != null)
                {
                    portalNodes.Add(portalNode);
                }
            }
            // Fewer than two portals only logs a warning; the list, possibly empty, is still
            // returned.
            if(portalNodes.Count < 2)
            {
                Debug.LogWarning("Didn't find enough portal nodes on the map! There should be at least two!");
            }
            return portalNodes;
        }

        public List<MapRandomNode> FindRandomNodes(bool filterActivated = false)
        {
            // Created lazily, so callers get null rather than an empty list when nothing matches.
            List<MapRandomNode> randomNodes = null;
            foreach (MapNode node in mapNodes)
            {
                MapRandomNode randomNode = node.GetComponent<MapRandomNode>();
                if (randomNode != null)
                {
                    // With filterActivated set, only nodes not yet activated are kept.
                    if (!filterActivated || !randomNode.Activated)
                    {
                        if(randomNodes == null)
                        {
                            randomNodes = new List<MapRandomNode>();
                        }
                        randomNodes.Add(randomNode);
                    }
                }
            }
            return randomNodes;
        }
        #endregion

        #region Private methods


        /// <summary>
        /// Shared buffer reused by every NodeActivated call; it is cleared before filling and after
        /// use so no component references linger.
        /// </summary>
        static List<MapNodeState> nodeScripts = new List<MapNodeState>();

        internal static void NodeActivated(SaveableMapObject node)
        {
            nodeScripts.Clear();
            node.GetComponents(nodeScripts);

            AdventureState state = AdventureState.Instance;
            
            // Check if requirements are met for level to be present:
            bool requirementsMet = true;

            QuestTrigger questTrigger = node.GetComponent<QuestTrigger>();
            // Quest gates block level creation while any quest is active; otherwise creation is
            // queued only when QueryQuestAvailable returns false.
            if(questTrigger != null && questTrigger.TriggerType == QuestTrigger.QuestTriggerType.QuestGate)
            {
                if(state.QuestState.HasActiveQuest)
                {
                    // NOTE: currently allow only a single active quest at a time, 
                    // so cant trigger new quest when there is already one going on.
                    // Otherwise the current one will be overwritten by a new one
                    // and we just kind of forget about it.
                    requirementsMet = false;
                }
                else
                {
                    requirementsMet = !state.QuestState.QueryQuestAvailable(questTrigger);
                }
            }

            // Or some other trigger postponing node?
            if (requirementsMet)
            {
                foreach (MapNodeState nodeScript in nodeScripts)
                {
                    // The first MapNodeState that asks to postpone is enough to skip queuing.
                    if (nodeScript.PostponeLevelCreation())
                    {
                        requirementsMet = false;
                        break;
                    }
                }
            }

            // Level should be created later:
            if (requirementsMet)
            {
                state.QueueLevelCreation(node);
            }

            // Inform all node state scripts that node has been activated:
            foreach (MapNodeState nodeScript in nodeScripts)
            {
                // OnActivate runs on every MapNodeState whether or not the level was queued.
                nodeScript.OnActivate();
            }

            nodeScripts.Clear();
        }
        
        #endregion

        #region Public methods

        public void RegisterMapNode(MapNode node)
		{
			// Duplicates return here, before the click listener is added, so a node never gets a
			// second listener from this method.
			if(mapNodes.Contains(node))
			{
				return;
			}
			mapNodes.Add(node);

            // Setup node's MapObjectClickable to execute logic
            MapObjectClickable clickable = node.GetComponentInChildren<MapObjectClickable>();
            if (clickable != null)
            {
                // The lambda captures node, so each click activates the node it was registered
                // for.
                clickable.onClick.AddListener(() => { NodeActivated(node); });
            }

            if (Map != null)
            {
                // Update node mesh interconnections to align with new/removed node
                Map.PathManager.RefreshPathsForNode(node);
            }
        }

		/// <summary>
		/// Returns false when the node was not registered.
		/// </summary>
		public bool UnregisterMapNode(MapNode node)
		{
			return mapNodes.Remove(node);
		}

		public void RegisterLevelStarNode(MapLevelNode level)
		{
			if(levelStarNodes.Contains(level))
			{
				return;
			}
			levelStarNodes.Add(level);
		}

		public bool UnregisterLevelStarNode(MapLevelNode level)
		{
			return levelStarNodes.Remove(level);
		}

		#endregion
	}

}
