/*
 * Handler signatures for scene node animation and mouse events, each taking the sender and its
 * matching event-args type.
 */
namespace Ascend
{
    public delegate void SceneNodeAnimationEventHandler(object sender, SceneNodeAnimationEventArgs e);
    public delegate void SceneNodeMouseButtonEventHandler(object sender, SceneNodeMouseButtonEventArgs e);
    public delegate void SceneNodeMouseEventHandler(object sender, SceneNodeMouseEventArgs e);
    public delegate void SceneNodeMouseWheelEventHandler(object sender, SceneNodeMouseWheelEventArgs e);
}
