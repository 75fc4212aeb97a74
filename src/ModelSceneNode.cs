/*
 * Scene node that draws one mesh model and reports when the mouse enters or leaves it. The base
 * constructor puts the child group in the first slot of Data.Children, and this constructor fills
 * the second slot with an empty GeometryModel3D. The Model setter swaps that slot, so it stays
 * filled even when Model is null. Setting a mesh also copies its positions and normals into the
 * rest lists. SetMouseOverState turns a change of hover state into MouseEnter or MouseLeave, and
 * each event reaches handlers until one marks it handled.
 */
using System;
using System.Windows.Media.Media3D;
using System.Collections.Generic;

namespace Ascend
{
	public class ModelSceneNode : SceneNode
	{
		public ModelSceneNode()
		{
			MouseHasEntered = false;
			Data.Children.Add(new GeometryModel3D());
		}

		public ModelSceneNode(GeometryModel3D model) : this()
		{
			Model = model;
		}

		public override object Clone()
		{
			var clone = new ModelSceneNode();
			// The WPF model is cloned, so the clone's geometry can be edited without touching this
			// node's geometry.
			clone.Model = (Model != null) ? Model.Clone() : null;

			CloneProperties(clone);
			CloneChildren(clone);

			return clone;
		}

		#region Events

		public event SceneNodeMouseEventHandler MouseEnter;
		public event SceneNodeMouseEventHandler MouseLeave;

		#endregion

		#region Properties		//-------------------------------------------------------------------

		private GeometryModel3D _model;
		public GeometryModel3D Model
		{
			get { return _model; }
			set
			{
				if (_model == value) return;

				if (value != null && value.Geometry != null)
					if (!(value.Geometry is MeshGeometry3D))
						throw new NotSupportedException("Only MeshGeometry3D is supported on a ModelSceneNode model.");

				_model = value;
				Data.Children[1] = (_model != null) ? _model : new GeometryModel3D();

				if (_model != null && _model.Geometry != null)
				{
					// These are copies, so later edits to the mesh's Positions and Normals leave
					// the rest values unchanged.
					RestVertexPositions = new List<Point3D>(((MeshGeometry3D)_model.Geometry).Positions);
					RestNormals = new List<Vector3D>(((MeshGeometry3D)_model.Geometry).Normals);
				}
			}
		}

		internal List<Point3D> RestVertexPositions { get; private set; }

		internal List<Vector3D> RestNormals { get; private set; }

		internal bool MouseHasEntered { get; set; }

		private bool _isMouseOver = false;
		internal void SetMouseOverState(bool isMouseOver, SceneNodeMouseEventArgs e)
		{
			// Repeated calls with the same state raise nothing; only a change from over to not
			// over, or back, raises an event.
			if (_isMouseOver == isMouseOver) return;
			_isMouseOver = isMouseOver;

			if (isMouseOver)
				RaiseMouseEnterEvent(e);
			else
				RaiseMouseLeaveEvent(e);
		}

		private void RaiseMouseEnterEvent(SceneNodeMouseEventArgs e)
		{
			if (MouseEnter != null)
				foreach (SceneNodeMouseEventHandler del in MouseEnter.GetInvocationList())
				{
					if (e.Handled) return;
					del(this, e);
				}
		}

		private void RaiseMouseLeaveEvent(SceneNodeMouseEventArgs e)
		{
			if (MouseLeave != null)
				foreach (SceneNodeMouseEventHandler del in MouseLeave.GetInvocationList())
				{
					if (e.Handled) return;
					del(this, e);
				}
		}

		#endregion
	}
}
