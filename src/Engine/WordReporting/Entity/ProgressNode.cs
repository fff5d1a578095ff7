/*
 * Tracks report progress as a tree. Every node shares one root, and that root raises
 * ProgressChanged whenever any node completes, passing that node's description and the root's
 * overall fraction.
 */
using System;
using System.Linq;

namespace ECOPES.Engine.WordReporting.Entity
{
    public class ProgressNode
    {
        /// <summary>
        /// false means not started (0) and true means done (1). null, set by InitializeChildren,
        /// means the value is the mean of the children.
        /// </summary>
        private bool? hasCompleted { get; set; } = false;

        public string description { get; set; }

        public ProgressNode[] childNodes { get; private set; }

        public ProgressNode root { get; private set; }

        public event Action<string, float> ProgressChanged;

        public ProgressNode(string description, ProgressNode root = null)
        {
            this.description = description;
            this.root = root == null ? this : root;
        }

        public void InitializeChildren(int count, string description)
        {
            hasCompleted = null;
            childNodes = new ProgressNode[count];
            for (int i = 0; i < count; ++i)
            {
                childNodes[i] = new ProgressNode($"{description}{i}", root);
            }
        }

        public void SetAsCompleted()
        {
            hasCompleted = true;
            root.ProgressChanged?.Invoke(description, root.percentage);
        }

        public float percentage
        {
            get
            {
                if (hasCompleted == false)
                    return 0F;
                if (hasCompleted == true)
                    return 1F;
                if (childNodes is null || childNodes.Length <= 0)
                    return 0F;
                // Example: four children, where one is done and another has two children with one
                // done, give (1 + 0.5 + 0 + 0) / 4 = 0.375.
                return childNodes.Select(p => p.percentage).Sum() / childNodes.Length;
            }
        }
    }
}
