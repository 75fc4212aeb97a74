/*
 * Places one named animation of an AnimatedSceneNode at a start frame on a timeline, optionally
 * played in reverse. The constructor rejects unknown names and negative starts, and the values
 * stay fixed afterwards. EndFrame is recomputed from the node's frame interval on each read.
 */
using System;
using System.Linq;

namespace Ascend
{
    public class TimelineAnimation
    {
        #region Constructors

        public TimelineAnimation(AnimatedSceneNode sceneNode, string animationName, int startFrame = 0, bool reverse = false)
        {
            if (!sceneNode.ListAnimations().Contains(animationName))
                throw new ArgumentException(string.Format("Animation '{0}' does not exist on AnimatedSceneNode.",
                                                          animationName));
            if (startFrame < 0)
                throw new ArgumentException("Frame delay must be non-negative.");

            SceneNode = sceneNode;
            AnimationName = animationName;
            StartFrame = startFrame;
            Reverse = reverse;
        }

        #endregion

        #region Properties

        public AnimatedSceneNode SceneNode { get; private set; }
        public string AnimationName { get; private set; }
        public int StartFrame { get; private set; }
        public int EndFrame
        {
            get
            {
                FrameInterval interval = this.SceneNode.GetAnimation(AnimationName);
                // An interval from frame 10 to 14 placed at start frame 3 ends at 3 + 4 = 7,
                // covering five frames inclusive.
                return StartFrame + (interval.End - interval.Start);
            }
        }
        public bool Reverse { get; private set; }

        #endregion
    }
}
