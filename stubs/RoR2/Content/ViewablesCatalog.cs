// Stand-in for RoR2's ViewablesCatalog: the tree of "new item" markers; only its Node is used.
using System.Collections.Generic;

namespace RoR2
{
    public static class ViewablesCatalog
    {
        public class Node
        {
            public readonly string name;
            public readonly bool isFolder;
            public readonly List<Node> children = new List<Node>();

            public Node(string name, bool isFolder, Node parent = null)
            {
                this.name = name;
                this.isFolder = isFolder;
                this.parent = parent;
                parent?.children.Add(this);
            }

            public Node parent { get; }

            public string fullName => parent != null ? parent.fullName + name + (isFolder ? "/" : "") : "/" + name + (isFolder ? "/" : "");
        }
    }
}
