/*
 * A two-value playback state and the handler signature used for animation events.
 */
namespace Ascend
{
    using System;

    public enum AnimationState
    {
        Playing,
        Stopped
    }

    public delegate void AnimationEventHandler(Object sender, AnimationEventArgs e);
}
