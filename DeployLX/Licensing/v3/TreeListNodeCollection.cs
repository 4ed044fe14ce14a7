/*
 * Typed list of TreeListNode over WithEventsCollection, with each member forwarding to the base
 * List. TreeListNode listens to this collection's Changed event to adopt the nodes added to it.
 */
using System;
using System.Windows.Forms;

namespace DeployLX.Licensing.v3
{
	internal sealed class TreeListNodeCollection : WithEventsCollection
	{
		public TreeListNodeCollection() : base()
		{
		}

		public TreeListNode this[int index]
		{
			// Because the getter uses as, an entry that is not a node reads as null.
			get { return List[index] as TreeListNode; }
			set { List[index] = value; }
		}

		public int AddNode(TreeListNode value)
		{
			return List.Add(value);
		}

		/// <summary>
		/// A null argument is ignored; nodes are added one by one through AddNode.
		/// </summary>
		public void AddRange(TreeListNode[] value)
		{
			if (value == null) return;
			foreach (TreeListNode n in value)
				AddNode(n);
		}

		public void AddNodes(TreeListNodeCollection value)
		{
			if (value == null) return;
			foreach (TreeListNode n in value)
				AddNode(n);
		}

		public void InsertNode(int index, TreeListNode value)
		{
			List.Insert(index, value);
		}

		public void RemoveNode(TreeListNode value)
		{
			List.Remove(value);
		}

		public void CopyToArray(TreeListNode[] array, int index)
		{
			this.List.CopyTo(array, index);
		}

		public int IndexOfNode(TreeListNode value)
		{
			return List.IndexOf(value);
		}

		public bool ContainsNode(TreeListNode value)
		{
			return List.Contains(value);
		}
	}
}
