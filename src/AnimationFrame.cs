using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

namespace Ascend
{
    /// <summary>Encapsulates a single frame of a skeleton animation.</summary>
    public class AnimationFrame : ICloneable
    {
        public AnimationFrame()
            : base()
        {
            BonePoses = new List<ObjectPose>();
        }

        /// <summary>This frame's pose of the entire Model.</summary>
        public ObjectPose ModelPose { get; set; }
        /// <summary>This frame's pose of the root Armature.</summary>
        public ObjectPose ArmaturePose { get; set; }
        /// <summary>This frame's pose of all Bones. We use a List instead of a Dictionary because multiple Bones can
        /// have the same name, and it's up to the modeler to ensure Bones without unique names have unique poses.</summary>
        public List<ObjectPose> BonePoses { get; set; }

        #region ICloneable Members

        public object Clone()
        {
            // Deep copy: poses are cloned, so editing the clone's poses leaves this frame
            // untouched.
            AnimationFrame clone = new AnimationFrame();
            clone.ModelPose = this.ModelPose != null ? this.ModelPose.Clone() as ObjectPose : null;
            clone.ArmaturePose = this.ArmaturePose != null ? this.ArmaturePose.Clone() as ObjectPose : null;
            // BonePoses must not be null and must hold no null entries, or this throws.
            clone.BonePoses = this.BonePoses.Select(p => p.Clone() as ObjectPose).ToList();
            return clone;
        }

        #endregion
    }
}
