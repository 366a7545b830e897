/*
 * Holds a tree of items in which each node keeps its parent and a set of children. AddPath merges
 * a sequence into the tree starting at the calling node, reusing a child whose Item equals the
 * next step.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProjectBase.Data.Extension
{
    public class TreeNode<T>
    {
        public TreeNode(T item) : this(null, item) { }
        public TreeNode(TreeNode<T> parent, T item)
        {
            Parent = parent;
            Item = item;
            Children = new HashSet<TreeNode<T>>();
        }

        internal T Item { get; set; }
        internal TreeNode<T> Parent { get; set; }
        internal HashSet<TreeNode<T>> Children { get; set; }

        
        public void AddPath(IEnumerable<T> path)
        {
            var node = this;
            var diverged = false;
            foreach (var item in path)
            {
                // Once a step has created a node, every later step is new as well, so the search
                // is skipped: with A→B present, AddPath([A, C, D]) reuses A, adds C under A and
                // then adds D under C.
                var child = diverged ? null : node.Children.Where(p => p.Item.Equals(item))
                    .FirstOrDefault();
                if (child == null)
                {
                    child = new TreeNode<T>(node, item);
                    node.Children.Add(child);
                    diverged = true;
                }
                node = child;
            }
        }
    }
}
