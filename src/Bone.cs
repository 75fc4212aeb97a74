using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

using System.Windows.Media.Media3D;

namespace Ascend
{
    /// <summary>
    /// One joint of an Armature. It has a rest pose, weights on the skin's mesh positions, child bones and
    /// scene nodes rigidly attached to it. Its Data holds the Data of its child bones and attachments, so they
    /// move with it.
    /// </summary>
    public class Bone : TransformableObject
    {
        public Bone()
        {
            this.VertexInfluences = new List<VertexInfluence>();

            this.Children = new ObservableCollection<Bone>();
            this.Children.CollectionChanged += this.Children_CollectionChanged;

            this.RigidAttachments = new SceneNodeCollection();
            this.RigidAttachments.CollectionChanged += this.RigidAttachments_CollectionChanged;
        }


        // ---- Properties ----
        public string Name { get; set; }

        public double RestX { get; set; }
        public double RestY { get; set; }
        public double RestZ { get; set; }

        public double RestAngleX { get; set; }
        public double RestAngleY { get; set; }
        public double RestAngleZ { get; set; }

        public double RestScaleX { get; set; } = 1;
        public double RestScaleY { get; set; } = 1;
        public double RestScaleZ { get; set; } = 1;

        /// <summary>The skin mesh's positions this bone moves, each set with its weight.</summary>
        public List<VertexInfluence> VertexInfluences { get; private set; }

        public ObservableCollection<Bone> Children { get; private set; }

        public SceneNodeCollection RigidAttachments { get; private set; }

        /// <summary>The parent bone, or the Armature for the root bone; set by them.</summary>
        internal ITransformable _transformParent;
        public override ITransformable TransformParent
        {
            get { return this._transformParent; }
        }

        /// <summary>
        /// Child bones first, then rigid attachments, as a read-only snapshot.
        /// </summary>
        public override IList<ITransformable> TransformChildren
        {
            get
            {
                var children = this.Children.ToList<ITransformable>();
                children.AddRange(this.RigidAttachments);
                return children.AsReadOnly();
            }
        }

        public override Transform3D LocalTransform
        {
            get { return this.Data.Transform.Clone(); }
        }

        /// <summary>
        /// The rest pose as one matrix: scale, then rotate about Y, Z and X, then translate, the order
        /// TransformableObject applies the pose in.
        /// </summary>
        internal Matrix3D RestMatrix
        {
            get
            {
                var matrix = Matrix3D.Identity;
                matrix.Scale(new Vector3D(this.RestScaleX, this.RestScaleY, this.RestScaleZ));
                matrix.Rotate(new Quaternion(new Vector3D(0, 1, 0), this.RestAngleY));
                matrix.Rotate(new Quaternion(new Vector3D(0, 0, 1), this.RestAngleZ));
                matrix.Rotate(new Quaternion(new Vector3D(1, 0, 0), this.RestAngleX));
                matrix.Translate(new Vector3D(this.RestX, this.RestY, this.RestZ));
                return matrix;
            }
        }


        // ---- Methods ----
        /// <summary>
        /// Puts the bone in its rest pose.
        /// </summary>
        public void Rest()
        {
            this.X = this.RestX;
            this.Y = this.RestY;
            this.Z = this.RestZ;

            this.AngleX = this.RestAngleX;
            this.AngleY = this.RestAngleY;
            this.AngleZ = this.RestAngleZ;

            this.ScaleX = this.RestScaleX;
            this.ScaleY = this.RestScaleY;
            this.ScaleZ = this.RestScaleZ;
        }

        public override Object Clone()
        {
            var bone = new Bone()
            {
                Name = this.Name,
                RestX = this.RestX,
                RestY = this.RestY,
                RestZ = this.RestZ,
                RestAngleX = this.RestAngleX,
                RestAngleY = this.RestAngleY,
                RestAngleZ = this.RestAngleZ,
                RestScaleX = this.RestScaleX,
                RestScaleY = this.RestScaleY,
                RestScaleZ = this.RestScaleZ
            };
            this.ClonePose(bone);
            bone.VertexInfluences.AddRange(this.VertexInfluences);

            foreach (var child in this.Children)
                bone.Children.Add(child.Clone() as Bone);
            foreach (var attachment in this.RigidAttachments)
                bone.RigidAttachments.Add(attachment.Clone() as ISceneNode);

            return bone;
        }


        // ---- Helpers ----
        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (Bone child in e.OldItems)
                {
                    this.Data.Children.Remove(child.Data);
                    child._transformParent = null;
                }

            if (e.NewItems != null)
                foreach (Bone child in e.NewItems)
                {
                    this.Data.Children.Add(child.Data);
                    child._transformParent = this;
                }
        }

        /// <summary>
        /// A node is attached either to a bone or to a scene parent, never both, so attaching it takes it
        /// from where it was.
        /// </summary>
        private void RigidAttachments_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (SceneNode node in e.OldItems)
                {
                    this.Data.Children.Remove(node.Data);
                    node.BoneParent = null;
                }

            if (e.NewItems != null)
                foreach (SceneNode node in e.NewItems)
                {
                    if (node.Parent != null)
                        node.Parent.Children.Remove(node);
                    if (node.BoneParent != null && node.BoneParent != this)
                        node.BoneParent.RigidAttachments.Remove(node);

                    node.BoneParent = this;
                    this.Data.Children.Add(node.Data);
                }
        }
    }
}
