using System;
using System.Collections.Generic;

using System.Windows.Media.Media3D;

namespace Ascend
{
    /// <summary>
    /// The skeleton of an AnimatedSceneNode: a tree of Bones that deforms the node's mesh when a frame's poses
    /// are applied.
    /// </summary>
    public class Armature : TransformableObject
    {
        // ---- Properties ----
        public string Name { get; set; }

        /// <summary>The node whose mesh this armature deforms; set by AnimatedSceneNode.Armature.</summary>
        public AnimatedSceneNode Skin { get; internal set; }

        private Bone _rootBone;
        public Bone RootBone
        {
            get
            {
                return this._rootBone;
            }
            set
            {
                if (this._rootBone != null)
                    this._rootBone._transformParent = null;

                // The root bone's Data is the one child of this armature's Data.
                this._rootBone = value;
                this.Data.Children.Clear();

                if (this._rootBone != null)
                {
                    this._rootBone._transformParent = this;
                    this.Data.Children.Add(this._rootBone.Data);
                }
            }
        }

        public override ITransformable TransformParent
        {
            get { return this.Skin; }
        }

        public override IList<ITransformable> TransformChildren
        {
            get
            {
                var children = new List<ITransformable>();
                if (this.RootBone != null)
                    children.Add(this.RootBone);
                return children.AsReadOnly();
            }
        }

        public override Transform3D LocalTransform
        {
            get { return this.Data.Transform.Clone(); }
        }


        // ---- Methods ----
        /// <summary>
        /// Poses the armature and its bones, then skins the Skin's mesh. bonePoses[i] goes to the i-th bone in
        /// depth-first pre-order from RootBone, the order Loader reads them in; a null armaturePose leaves the
        /// armature's pose as it is.
        /// </summary>
        public void ApplyPoses(ObjectPose armaturePose, List<ObjectPose> bonePoses)
        {
            if (armaturePose != null)
                ApplyPose(this, armaturePose);

            // Bones only: an attachment's descendants may hold bones of another armature.
            var bones = new List<Bone>();
            void AddBones(Bone bone)
            {
                bones.Add(bone);
                foreach (var child in bone.Children)
                    AddBones(child);
            }
            if (this.RootBone != null)
                AddBones(this.RootBone);
            for (int i = 0; i < bones.Count && i < bonePoses.Count; i++)
                ApplyPose(bones[i], bonePoses[i]);

            this.SkinMesh(bones);
        }

        public override Object Clone()
        {
            var armature = new Armature() { Name = this.Name };
            this.ClonePose(armature);
            armature.RootBone = this.RootBone != null ? this.RootBone.Clone() as Bone : null;
            return armature;
        }


        // ---- Helpers ----
        private static void ApplyPose(TransformableObject target, ObjectPose pose)
        {
            target.X = pose.X;
            target.Y = pose.Y;
            target.Z = pose.Z;

            target.AngleX = pose.AngleX;
            target.AngleY = pose.AngleY;
            target.AngleZ = pose.AngleZ;

            target.ScaleX = pose.ScaleX;
            target.ScaleY = pose.ScaleY;
            target.ScaleZ = pose.ScaleZ;
        }

        /// <summary>
        /// Linear blend skinning from the Skin's rest positions and normals: each position is the weighted mean
        /// of its rest value moved by the skinning matrix of every bone that names it; one that no bone names
        /// keeps its rest value.
        /// </summary>
        private void SkinMesh(List<Bone> bones)
        {
            if (this.Skin == null || this.Skin.Model == null || this.Skin.RestVertexPositions == null)
                return;
            var mesh = this.Skin.Model.Geometry as MeshGeometry3D;
            if (mesh == null)
                return;

            var restPositions = this.Skin.RestVertexPositions;
            var restNormals = this.Skin.RestNormals;
            bool hasNormals = restNormals.Count == restPositions.Count;

            var positionSums = new Vector3D[restPositions.Count];
            var normalSums = new Vector3D[restPositions.Count];
            var weightSums = new double[restPositions.Count];

            var armatureMatrix = this.LocalTransform.Value;
            foreach (var bone in bones)
            {
                // A bone's skinning matrix is inverse(rest matrix) x pose matrix; both run from the bone up
                // through its parent bones and the armature.
                var restMatrix = Matrix3D.Identity;
                var poseMatrix = Matrix3D.Identity;
                for (ITransformable t = bone; t is Bone; t = t.TransformParent)
                {
                    restMatrix.Append(((Bone)t).RestMatrix);
                    poseMatrix.Append(t.LocalTransform.Value);
                }
                restMatrix.Append(armatureMatrix);
                poseMatrix.Append(armatureMatrix);

                var skinning = restMatrix;
                skinning.Invert();
                skinning.Append(poseMatrix);

                foreach (var influence in bone.VertexInfluences)
                    foreach (int index in influence.Vertices)
                    {
                        positionSums[index] += influence.Weight * (Vector3D)skinning.Transform(restPositions[index]);
                        if (hasNormals)
                            normalSums[index] += influence.Weight * skinning.Transform(restNormals[index]);
                        weightSums[index] += influence.Weight;
                    }
            }

            var positions = new Point3DCollection(restPositions.Count);
            var normals = new Vector3DCollection(restNormals.Count);
            for (int i = 0; i < restPositions.Count; i++)
            {
                if (weightSums[i] == 0)
                {
                    positions.Add(restPositions[i]);
                    if (hasNormals)
                        normals.Add(restNormals[i]);
                    continue;
                }

                positions.Add((Point3D)(positionSums[i] / weightSums[i]));
                if (hasNormals)
                {
                    normalSums[i].Normalize();
                    normals.Add(normalSums[i]);
                }
            }

            mesh.Positions = positions;
            if (hasNormals)
                mesh.Normals = normals;
        }
    }
}
