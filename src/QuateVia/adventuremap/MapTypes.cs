/*
 * Adventure map node and path kinds, and the contract of objects that block a path until
 * activated.
 */
namespace QuateVia.adventuremap
{
    public enum NodeType
    {
        EmptyNode,
        LevelNode,
        /// <summary>
        /// An alias of LevelNode (1); RandomNode counts on from it as 2.
        /// </summary>
        LEVEL = LevelNode,
        RandomNode,
        PortalNode,
        FluffNode,
        DummyNode
    }

    public enum MapPathType
    {
        Path,
        OpenPath,
        InvisiblePath
    }

    public interface IPathBlockingObject
    {
        bool BlocksPathUntilActivated();

        void UnblockPath();
    }
}
