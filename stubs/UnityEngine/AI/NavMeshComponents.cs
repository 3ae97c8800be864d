// Stand-in for Unity's NavMesh building components (NavMeshSurface, NavMeshModifier, NavMeshData):
// own code for the headless run, not Unity's. Building keeps the single walkable plane of NavMesh; it only
// records that the surface has been built by giving it navigation data.
namespace UnityEngine.AI
{
    public class NavMeshData : Object
    {
    }

    public class NavMeshSurface : Behaviour
    {
        public Vector3 center { get; set; } = new Vector3(0f, 2f, 0f);
        public NavMeshData navMeshData { get; set; }

        /// <summary>
        /// Builds the surface anew: it gets fresh navigation data.
        /// </summary>
        public void BuildNavMesh()
        {
            navMeshData = new NavMeshData();
            navMeshData.name = name;
        }

        /// <summary>
        /// Rebuilds into the given data; the returned operation is already done.
        /// </summary>
        public AsyncOperation UpdateNavMesh(NavMeshData data)
        {
            AsyncOperation operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }
    }

    public class NavMeshModifier : Behaviour
    {
        public bool overrideArea { get; set; }
        public int area { get; set; }
    }
}
