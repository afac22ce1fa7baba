using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zennetia.GeoBase;

#if IPHONE
using MonoTouch.Foundation;
using MonoTouch.UIKit;
using MonoTouch.ObjCRuntime;
#endif

using System.IO;

namespace Zennetia.GeoBase.Indexes
{
	internal class RTreeNode : IRTreeItem
	{
		private const int PageSize = 16;

		public RTreeNode parent;
		public RTree owner;
		private RTreeRect BBox;

		private int NumEntries = 0;
		private bool IsLeafNode = true;

		private IRTreeItem[] Nodes = new IRTreeItem[PageSize];

		public RTreeNode(RTree owner)
		{
			this.owner = owner;
		}

		public void Check()
		{
			for (int i = 0; i < NumEntries; i++)
			{
			}

			if (!IsLeafNode)
			{
				for (int i = 0; i < NumEntries; i++)
				{
					((RTreeNode)Nodes[i]).Check();
				}
			}
		}

		protected void AddBoxRecursive(RTreeRect rect)
		{
			if (BBox == null)
			{
				BBox = rect.Copy();
			}
			else
			{
				BBox.AddBox(rect);
			}

			if (parent != null)
			{
				parent.AddBoxRecursive(rect);
			}
		}

		public void AddChild(IRTreeItem child)
		{
			if (NumEntries < PageSize)
			{
				Nodes[NumEntries++] = child;

				if (!IsLeafNode)
				{
					((RTreeNode)child).parent = this;
				}

				AddBoxRecursive(child.BoundingBox);
			}
			else
			{
				SplitNode();

				if (IsLeafNode)
				{
					parent.ChooseLeaf(child.BoundingBox).AddChild(child);
				}
				else
				{
					parent.FindBest(child.BoundingBox).AddChild(child);
				}
			}
		}

		private RTreeNode FindBest(RTreeRect query)
		{
			long LowestEnlargement = long.MaxValue;
			RTreeNode BestNode = null;

			for (int i = 0; i < NumEntries; i++)
			{
				long Enlargement = Nodes[i].BoundingBox.AreaOfUnion(query) - Nodes[i].BoundingBox.Area;

				if (Enlargement <= LowestEnlargement)
				{
					if (Enlargement == LowestEnlargement)
					{
						RTreeNode nn = (RTreeNode)Nodes[i];

						if (nn.BoundingBox.Area < BestNode.BoundingBox.Area)
						{
							BestNode = nn;
						}
					}
					else
					{
						BestNode = (RTreeNode)Nodes[i];
					}
					LowestEnlargement = Enlargement;
				}
			}

			return BestNode;
		}

		public RTreeNode ChooseLeaf(RTreeRect query)
		{
			if (IsLeafNode)
			{
				return this;
			}

			return FindBest(query).ChooseLeaf(query);
		}

		private void SplitNode()
		{
			//Add the new node to the tree
			if (parent == null) //root! Make a new root!
			{
				RTreeNode new_root = new RTreeNode(owner);
				owner.root = new_root;

				new_root.IsLeafNode = false;
				new_root.AddChild(this);
			}

			int s1, s2;
			PickSeeds(out s1, out s2);

			RTreeNode ns1 = this;
			BBox = null;

			RTreeNode ns2 = new RTreeNode(owner);
			ns2.IsLeafNode = IsLeafNode;

			IRTreeItem[] new_nodes = Nodes;
			int old_no_entries = NumEntries;

			Nodes = new IRTreeItem[PageSize];
			NumEntries = 0;

			ns1.AddChild(new_nodes[s1]);
			ns2.AddChild(new_nodes[s2]);

			new_nodes[s1] = new_nodes[s2] = null;


			for (int i = 0; i < old_no_entries; i++)
			{
				if (new_nodes[i] == null)
					continue;

				IRTreeItem thisitem = new_nodes[i];

				long ArEnl1 = ns1.BBox.AreaIncrease(thisitem.BoundingBox);
				long ArEnl2 = ns2.BBox.AreaIncrease(thisitem.BoundingBox);

				if (ArEnl1 < ArEnl2)
				{
					ns1.AddChild(thisitem);
				}
				else if (ArEnl2 < ArEnl1)
				{
					ns2.AddChild(thisitem);
				}
				else if (ns1.NumEntries < ns2.NumEntries)
				{
					ns1.AddChild(thisitem);
				}
				else
				{
					ns2.AddChild(thisitem);
				}
			}

			parent.AddChild(ns2);
		}

		private void PickSeeds(out int s1, out int s2)
		{
			s1 = s2 = -1;
			long maxDeltaE = long.MinValue;

			for (int i = 0; i < NumEntries - 1; i++)
			{
				for (int j = i + 1; j < NumEntries; j++)
				{
					long deltaE = Nodes[i].BoundingBox.AreaOfUnion(Nodes[j].BoundingBox) - Nodes[i].BoundingBox.Area - Nodes[j].BoundingBox.Area;

					if (deltaE > maxDeltaE)
					{
						s1 = i;
						s2 = j;
						maxDeltaE = deltaE;
					}
				}
			}
		}

		private void AdjustTree()
		{
			BBox = CalculateBBox();

			if (parent != null)
			{
				parent.AdjustTree();
			}
		}

		private RTreeRect CalculateBBox()
		{
			if (NumEntries == 0)
			{
				return null;
			}

			RTreeRect Tmp = Nodes[0].BoundingBox.Copy();

			for (int i = 1; i < NumEntries; i++)
			{
				Tmp.AddBox(Nodes[i].BoundingBox);
			}

			return Tmp;
		}

		public IEnumerable<IRTreeItem> Query(RTreeRect rect)
		{
			for (int i = 0; i < NumEntries; i++)
			{
				if (Nodes[i].BoundingBox.Intersects(rect))
				{
					if (IsLeafNode)
					{
						yield return Nodes[i];
					}
					else
					{
						foreach (IRTreeItem item in ((RTreeNode)Nodes[i]).Query(rect))
						{
							yield return item;
						}
					}
				}
			}
		}

		public void Query(RTreeRect rect, RTreeAbortableResult result, out bool abort)
		{
			for (int i = 0; i < NumEntries; i++)
			{
				if (Nodes[i].BoundingBox.Intersects(rect))
				{
					if (IsLeafNode)
					{
						result(Nodes[i], out abort);
					}
					else
					{
						((RTreeNode)Nodes[i]).Query(rect, result, out abort);
					}
					if (abort)
						return;
				}
			}
			abort = false;
		}

		[System.Diagnostics.DebuggerHidden]
		public RTreeRect BoundingBox { get { return BBox; } }

		public bool Delete(IRTreeItem item, bool must_delete)
		{
			for (int i = 0; i < NumEntries; i++)
			{
				if (Nodes[i] == item)
				{
					NumEntries--;
					Nodes[i] = Nodes[NumEntries];
					Nodes[NumEntries] = null;

					//Remove this if we're empty
					if (NumEntries == 0 && parent != null)
					{
						parent.Delete(this, true);
					}
					else
					{
						AdjustTree();
					}
					return true;
				}
				else if (!IsLeafNode && !must_delete)
				{
					if (Nodes[i].BoundingBox.Contains(item.BoundingBox))
					{
						if (((RTreeNode)Nodes[i]).Delete(item, false))
						{

							if (NumEntries == 0 && parent == null)
							{
								IsLeafNode = true; //We're empty and the root node, let's become a leaf
							}
							return true;
						}
					}
				}
			}
			return false;
		}

		public void Dump(int level, StreamWriter wr)
		{
			if (level < 0)
				return;

			for (int i = 0; i < NumEntries; i++)
			{
				RTreeRect RTR = Nodes[i].BoundingBox;

				if (level == 0)
				{
					RTR.WriteWKT(wr);
				}
				else if (!IsLeafNode)
				{
					((RTreeNode)Nodes[i]).Dump(level - 1, wr);
				}
			}

		}
	}
}
