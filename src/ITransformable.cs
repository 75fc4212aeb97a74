/*
 * An object placed in 3D by a position, a rotation angle per axis and a scale per axis. It sits in
 * a parent/child hierarchy and exposes both its own local transform and the combined global
 * transform. Implementers must also support cloning.
 */
namespace Ascend
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Media.Media3D;

    public interface ITransformable : ICloneable
    {
        Double X { get; set; }
        Double Y { get; set; }
        Double Z { get; set; }

        Double AngleX { get; set; }
        Double AngleY { get; set; }
        Double AngleZ { get; set; }

        Double ScaleX { get; set; }
        Double ScaleY { get; set; }
        Double ScaleZ { get; set; }

        ITransformable TransformParent { get; }
        IList<ITransformable> TransformChildren { get; }

        Transform3D LocalTransform { get; }
        Transform3D GlobalTransform { get; }

        /// <summary>
        /// SceneViewer3D puts a node in front of the list this returns and treats the result as its
        /// bubbling route, so the order returned here is the order in which plain events are
        /// raised.
        /// </summary>
        IList<ITransformable> GetAncestors();
        IList<ITransformable> GetDescendants();
    }
}
