// Implementation of the O(logN) Interval Overlap Query
// Red-Black Tree

namespace Zennetia.GeoBase.Indexes
{
	/// <summary>
	/// Keeps non-overlapping closed integer ranges in a left-leaning red-black tree, each node
	/// holding a range's start as key and its end as value. Insert asks RangeOverlaps first and
	/// only then descends through the recursive insert, which splits four-nodes on the way down and
	/// rotates red right links left on the way back up.
	/// </summary>
	internal class ODNOERTree
	{
		private class Node
		{
			public int key;
			public int value;
			public bool isRed;
			public Node left;
			public Node right;
		}

		private Node root;

		public ODNOERTree()
		{
			root = null;
		}

		public bool Insert(int start, int end)
		{
			// Rejecting overlaps first keeps stored ranges disjoint, which the single-path search
			// in RangeOverlaps relies on.
			if (RangeOverlaps(start, end))
				return false;
			root = insert(root, start, end);
			// The root is recoloured black after every insertion.
			root.isRed = false;
			return true;
		}

		public bool RangeOverlaps(int start, int end)
		{
			// With [10,20] stored: query [15,25] has end 25 above 10 and start 15 within 20, so it
			// overlaps; [21,30] moves right and finds nothing; [5,9] ends below 10 and moves left.
			for (var node = root; node != null; )
			{
				if (end == node.key)
					return true;
				if (end < node.key)
				{
					node = node.left;
				}
				else if (start <= node.value)
				{
					return true;
				}
				else
				{
					node = node.right;
				}
			}
			return false;
		}

		private Node insert(Node head, int key, int value)
		{
			if (head == null)
			{
				head = new Node();
				head.key = key;
				head.isRed = true;
				head.value = value;
				return head;
			}
			// Two red left links in a row form a four-node, which one right rotation splits before
			// descending.
			if (head.left != null && head.left.left != null && head.left.isRed && head.left.left.isRed)
			{
				head = splitFourNode(head);
			}
			if (head.key == key)
			{
				throw new System.Exception("Key already exists");
			}
			if (key < head.key)
			{
				head.left = insert(head.left, key, value);
			}
			else
			{
				head.right = insert(head.right, key, value);
			}
			if (head.right != null && head.right.isRed)
			{
				head = leanLeft(head);
			}
			return head;
		}

		private Node splitFourNode(Node head)
		{
			head = rotateRight(head);
			head.left.isRed = false;
			return head;
		}

		private Node leanLeft(Node head)
		{
			head = rotateLeft(head);
			head.isRed = head.left.isRed;
			head.left.isRed = true;
			return head;
		}

		private Node leanRight(Node head)
		{
			head = rotateRight(head);
			head.isRed = head.right.isRed;
			head.right.isRed = true;
			return head;
		}

		private Node rotateLeft(Node head)
		{
			var newHead = head.right;
			head.right = newHead.left;
			newHead.left = head;
			return newHead;
		}

		private Node rotateRight(Node head)
		{
			var newHead = head.left;
			head.left = newHead.right;
			newHead.right = head;
			return newHead;
		}

		private Node moveRedLeft(Node head)
		{
			head.isRed = false;
			head.left.isRed = true;
			
			if (head.right != null)
			{
				if (head.right.left != null &&
				    head.right.left.isRed)
				{
					head.right = rotateRight(head.right);
					head = rotateLeft(head);
				}
				else
				{
					head.right.isRed = true;
				}
			}
			return head;
		}
		
		private Node moveRedRight(Node head)
		{
			head.isRed = false;
			head.right.isRed = true;
			
			if (head.left != null)
			{
				if(head.left.left != null &&
				   head.left.left.isRed)
				{
					head = rotateRight (head);
					head.isRed = true;
					head.left.isRed = false;
				}
				else
				{
					head.left.isRed = true;
				}
			}
			return head;
		}
	}
}
