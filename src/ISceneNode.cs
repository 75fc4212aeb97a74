/*
 * A named, transformable scene node linked to a parent, a child collection and possibly a bone.
 * Every mouse event it exposes comes in a pair: a plain event and a Preview counterpart.
 */
namespace Ascend
{
    using System;

    public interface ISceneNode : ITransformable
    {
        String Name { get; set; }

        ISceneNode Parent { get; set; }

        SceneNodeCollection Children { get; }

        Bone BoneParent { get; }

        /// <summary>
        /// SceneViewer3D raises the Preview events from the outermost ancestor down to the hit
        /// node, then the plain events from the hit node back outward, stopping once a handler sets
        /// Handled.
        /// </summary>
        event SceneNodeMouseButtonEventHandler MouseDoubleClick;
        event SceneNodeMouseButtonEventHandler PreviewMouseDoubleClick;

        event SceneNodeMouseButtonEventHandler MouseDown;
        event SceneNodeMouseButtonEventHandler PreviewMouseDown;

        event SceneNodeMouseButtonEventHandler MouseUp;
        event SceneNodeMouseButtonEventHandler PreviewMouseUp;

        event SceneNodeMouseEventHandler MouseMove;
        event SceneNodeMouseEventHandler PreviewMouseMove;

        event SceneNodeMouseWheelEventHandler MouseWheel;
        event SceneNodeMouseWheelEventHandler PreviewMouseWheel;
    }
}
