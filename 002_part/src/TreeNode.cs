/*
 * Plain data holders: binary tree nodes carrying a mark flag and priority, and a pair of node
 * references.
 */
using System.Net.NetworkInformation;
using System.ServiceProcess;
using System.Collections.Concurrent;

internal sealed class TreeNode
{
    internal bool IsMarked;
    /// <summary>
    /// Unsigned 16-bit, so priorities range from 0 to 65535.
    /// </summary>
    internal ushort Priority;
    internal TreeNode Left;
    internal TreeNode Right;
}

internal sealed class NodePair
{
    internal TreeNode First;
    internal TreeNode Second;
}
