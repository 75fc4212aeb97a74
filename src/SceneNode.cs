/*
 * Base scene-graph node that keeps a tree of child nodes in step with a WPF Model3D tree and
 * raises mouse events. The constructor puts a Model3DGroup in Data.Children and subscribes to the
 * Children collection. Adds and removes on that collection then insert or drop the child's Data in
 * that group and fix the child's parent link, so a child has one parent at a time. The Parent
 * setter only edits the parent's collection and lets that handler do the work. Each raiser hands
 * the same event args to the handlers in order and stops once one of them sets Handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

namespace Ascend
{
	public abstract class SceneNode : TransformableObject, ISceneNode, ITransformable
	{
		#region Construction

		public SceneNode()
		{
			Data.Children.Add(new Model3DGroup());
			Children = new SceneNodeCollection();
			Children.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Children_CollectionChanged);
		} 

		#endregion

		#region Events

		#region MouseDoubleClick Event

		public event SceneNodeMouseButtonEventHandler MouseDoubleClick;

		#endregion

		#region PreviewMouseDoubleClick Event

		public event SceneNodeMouseButtonEventHandler PreviewMouseDoubleClick;

		#endregion

		#region MouseDown Event

		public event SceneNodeMouseButtonEventHandler MouseDown;

		#endregion

		#region PreviewMouseDown Event

		public event SceneNodeMouseButtonEventHandler PreviewMouseDown;

		#endregion

		#region MouseUp Event

		public event SceneNodeMouseButtonEventHandler MouseUp;

		#endregion

		#region PreviewMouseUp Event

		public event SceneNodeMouseButtonEventHandler PreviewMouseUp;

		#endregion

		#region MouseMove Event

		public event SceneNodeMouseEventHandler MouseMove;

		#endregion

		#region PreviewMouseMove Event

		public event SceneNodeMouseEventHandler PreviewMouseMove;

		#endregion

		#region MouseWheel Event

		public event SceneNodeMouseWheelEventHandler MouseWheel;

		#endregion

		#region PreviewMouseWheel Event

		public event SceneNodeMouseWheelEventHandler PreviewMouseWheel;

		#endregion

		#endregion

		/// <summary>
		/// Reads slot 0 of Data.Children, the group the constructor adds; it holds the Data of each
		/// child node, and ModelSceneNode puts its own model in slot 1 after it.
		/// </summary>
		internal Model3DCollection VisualChildren
		{ get { return ((Model3DGroup)Data.Children[0]).Children; } }

		#region Properties

		public string Name { get; set; }

		private ISceneNode _parent;
		public ISceneNode Parent
		{
			get { return _parent; }
			set
			{
				// Equal values return early, so setting null on a node that has no parent does
				// nothing.
				if (_parent == value) return;

				// Null means detach: removing the node from the current parent's collection fires
				// that parent's Remove handler when the parent is a SceneNode, and that handler
				// clears _parent.
				if (value == null)
				{
					_parent.Children.Remove(this);
				}
				else												// Don't support making this a child of a null. That means remove from parent.
				{
					value.Children.Add(this);						// Add our self to our parents child collection and let defined abilities assimilate us.
				}
			}
		}

		public SceneNodeCollection Children { get; private set; }

		public Bone BoneParent { get; internal set; }

		/// <summary>
		/// A scene parent takes precedence over a bone parent; a node attached to neither has no
		/// transform parent.
		/// </summary>
		public override ITransformable TransformParent
		{
			get
			{
				if (Parent != null)
					return Parent;
				else if (BoneParent != null)
					return BoneParent;
				else return null;
			}
		}

		/// <summary>
		/// Returns a read-only snapshot, so children added or removed later do not appear in a list
		/// already handed out.
		/// </summary>
		public override IList<ITransformable> TransformChildren
		{ get { return Children.ToList<ITransformable>().AsReadOnly(); } }

		/// <summary>
		/// Returns a copy, so changing the returned transform does not move the node.
		/// </summary>
		public override Transform3D LocalTransform
		{ get { return Data.Transform.Clone(); } }

		#endregion

		#region Cloning

		protected virtual void CloneProperties(SceneNode clone)
		{
			clone.Name = Name;
			// Assigning Parent adds the clone to this node's parent, so the clone becomes a
			// sibling of the original rather than standing alone.
			clone.Parent = Parent;

			ClonePose(clone);
		}

		protected virtual void CloneChildren(ISceneNode clone)
		{
			// When a child's Clone copies Parent through CloneProperties, the copy first joins
			// this node's collection. Adding it to the clone's collection then takes it back out,
			// because the Add handler removes a child from its previous parent.
			for (int i = 0; i < Children.Count; i++)
				clone.Children.Add(Children[i].Clone() as ISceneNode);
		}

		#endregion

		#region Event Raisers

		#region RaiseMouseDoubleClickEvent

		/// <summary>
		/// Static form of the raiser below, for callers that hold the target node.
		/// </summary>
		internal static void RaiseMouseDoubleClickEvent(SceneNode target, SceneNodeMouseButtonEventArgs e)
		{ target.RaiseMouseDoubleClickEvent(e); }
		/// <summary>
		/// Stops before the next handler once any handler sets Handled; args that are already
		/// handled on entry reach no handler.
		/// </summary>
		internal void RaiseMouseDoubleClickEvent(SceneNodeMouseButtonEventArgs e)
		{
			if (MouseDoubleClick != null)
				foreach (SceneNodeMouseButtonEventHandler del in MouseDoubleClick.GetInvocationList())
				{
					if (e.Handled) return;
					del(this, e);
				}
		}

		#endregion

		#region RaisePreviewMouseDoubleClickEvent

		internal static void RaisePreviewMouseDoubleClickEvent(SceneNode target, SceneNodeMouseButtonEventArgs e)
		{ target.RaisePreviewMouseDoubleClickEvent(e); }
		/// <summary>
		/// Uses the same early stop as the other raisers; nothing in this class calls a preview
		/// raiser before its plain one, so that order is up to the caller.
		/// </summary>
		internal void RaisePreviewMouseDoubleClickEvent(SceneNodeMouseButtonEventArgs e)
		{
			if (PreviewMouseDoubleClick != null)
				foreach (SceneNodeMouseButtonEventHandler del in PreviewMouseDoubleClick.GetInvocationList())
				{
					if (e.Handled) return;
					del(this, e);
				}
		}

		#endregion

		#region RaiseMouseDownEvent

		internal static void RaiseMouseDownEvent(SceneNode target, SceneNodeMouseButtonEventArgs e)
		{ target.RaiseMouseDownEvent(e); }
		internal void RaiseMouseDownEvent(SceneNodeMouseButtonEventArgs e)
		{
			if (MouseDown != null)
				foreach (SceneNodeMouseButtonEventHandler del in MouseDown.GetInvocationList())
				{
					if (e.Handled) return;
					del(this, e);
				}
		}

		#endregion

		#region RaisePreviewMouseDownEvent

		internal static void RaisePreviewMouseDownEvent(SceneNode target, SceneNodeMouseButtonEventArgs e)
		{ target.RaisePreviewMouseDownEvent(e); }
		internal void RaisePreviewMouseDownEvent(SceneNodeMouseButtonEventArgs e)
		{
			if (PreviewMouseDown != null)
				foreach (SceneNodeMouseButtonEventHandler del in PreviewMouseDown.GetInvocationList())
				{
					if (e.Handled) return;
					del(this, e);
				}
		}

		#endregion

		#region RaiseMouseUpEvent

		internal static void RaiseMouseUpEvent(SceneNode target, SceneNodeMouseButtonEventArgs e)
		{ target.RaiseMouseUpEvent(e); }
		internal void RaiseMouseUpEvent(SceneNodeMouseButtonEventArgs e)
		{
			if (MouseUp != null)
				foreach (SceneNodeMouseButtonEventHandler del in MouseUp.GetInvocationList())
				{
					if (e.Handled) return;
					del(this, e);
				}
		}

		#endregion

		#region RaisePreviewMouseUpEvent

		internal static void RaisePreviewMouseUpEvent(SceneNode target, SceneNodeMouseButtonEventArgs e)
		{ target.RaisePreviewMouseUpEvent(e); }
		internal void RaisePreviewMouseUpEvent(SceneNodeMouseButtonEventArgs e)
		{
			if (PreviewMouseUp != null)
				foreach (SceneNodeMouseButtonEventHandler del in PreviewMouseUp.GetInvocationList())
				{
					if (e.Handled) return;
					del(this, e);
				}
		}

		#endregion

		#region RaiseMouseMoveEvent

		internal static void RaiseMouseMoveEvent(SceneNode target, SceneNodeMouseEventArgs e)
		{ target.RaiseMouseMoveEvent(e); }
		internal void RaiseMouseMoveEvent(SceneNodeMouseEventArgs e)
		{
			if (MouseMove != null)
				foreach (SceneNodeMouseEventHandler del in MouseMove.GetInvocationList())
				{
					if (e.Handled) return;
					del(this, e);
				}
		}

		#endregion

		#region RaisePreviewMouseMoveEvent

		internal static void RaisePreviewMouseMoveEvent(SceneNode target, SceneNodeMouseEventArgs e)
		{ target.RaisePreviewMouseMoveEvent(e); }
		internal void RaisePreviewMouseMoveEvent(SceneNodeMouseEventArgs e)
		{
			if (PreviewMouseMove != null)
				foreach (SceneNodeMouseEventHandler del in PreviewMouseMove.GetInvocationList())
				{
					if (e.Handled) return;
					del(this, e);
				}
		}

		#endregion

		#region RaiseMouseWheelEvent

		internal static void RaiseMouseWheelEvent(SceneNode target, SceneNodeMouseWheelEventArgs e)
		{ target.RaiseMouseWheelEvent(e); }
		/// <summary>
		/// Wheel events use their own args type but follow the same Handled rule.
		/// </summary>
		internal void RaiseMouseWheelEvent(SceneNodeMouseWheelEventArgs e)
		{
			if (MouseWheel != null)
				foreach (SceneNodeMouseWheelEventHandler del in MouseWheel.GetInvocationList())
				{
					if (e.Handled) return;
					del(this, e);
				}
		}

		#endregion

		#region RaisePreviewMouseWheelEvent

		internal static void RaisePreviewMouseWheelEvent(SceneNode target, SceneNodeMouseWheelEventArgs e)
		{ target.RaisePreviewMouseWheelEvent(e); }
		internal void RaisePreviewMouseWheelEvent(SceneNodeMouseWheelEventArgs e)
		{
			if (PreviewMouseWheel != null)
				foreach (SceneNodeMouseWheelEventHandler del in PreviewMouseWheel.GetInvocationList())
				{
					if (e.Handled) return;
					del(this, e);
				}
		}

		#endregion

		#endregion

		#region Event Handlers

		#region ChildrenCollectionChanged
		private void Children_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// Any other action, including Replace, Move and Reset, throws NotSupportedException,
			// so the collection may only change by adding or removing items.
			switch (e.Action)
			{
				case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
					HandleCollectionActionAdd(sender, e);
					break;
				case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
					HandleCollectionActionRemove(sender, e);
					break;
				default:
					throw new NotSupportedException("NotifyCollectionChangedAction.Reset is not supported.");
			}
		}

		private void HandleCollectionActionAdd(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// NewItems may hold several nodes, and each is handled the same way.
			foreach (SceneNode child in e.NewItems)
			{
				VisualChildren.Add(child.Data);

				// Detaching from a bone first and then from an old scene parent keeps the child
				// under one owner; the old parent's Remove handler drops its visual and clears
				// _parent, which the next assignment overwrites.
				if (child.BoneParent != null) child.BoneParent.RigidAttachments.Remove(child);
				if (child.Parent != null) child.Parent.Children.Remove(child);

				child._parent = this;   // Set the parent directly to avoid endless recursion.
			}
		}

		private void HandleCollectionActionRemove(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			foreach (SceneNode child in e.OldItems)
			{
				// Only this node's visual group and the child's parent link change; the child
				// keeps its subtree and Data, so it can be added elsewhere.
				VisualChildren.Remove(child.Data);
				child._parent = null;		// Set the parent directly to avoid endless recursion.
			}
		}
		#endregion 

		#endregion
	}
}
