using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Media.Media3D;
using System.Threading.Tasks;
using System.Windows.Media.Animation;
using System.Windows;

namespace Ascend
{
    /// <summary>
    /// A collection of AscendAnimations for one or more AscendEntities. Allows the user to move a virtual playhead positioned
    /// at a certain frame back and forth along the Timeline, triggering automatic AnimationStateChanged events as needed.
    /// <para/>
    /// By default, a Timeline starts at frame 0 and ends after the last frame of the longest AscendAnimation.
    /// Timeline does not enforce a maximum length; animation progress past the final frame will either reset (loop mode) or
    /// stop (non-loop mode, default behavior).
    /// </summary>
    public class Timeline : DispatcherObject
    {
        #region Constructors

        /// <summary>Creates and returns the Timeline.</summary>
        public Timeline()
        {
            Animations = new ObservableCollection<TimelineAnimation>();
            Animations.CollectionChanged += Animations_CollectionChanged;
            AnimationState = AnimationState.Stopped;
        }

        #endregion

        #region Fields

        /// <summary>The frame the playhead is on regardless of which AscendAnimations the playhead is running. -1 if the
        /// playhead hasn't reached the beginning of any AscendAnimation, EndFrameNumber + 1 if the playhead has reached
        /// the end of all AscendAnimations.</summary>
        private int _currentFrameNumber = -1;

        /// <summary>The latest worker loop; a loop that is no longer the latest exits.</summary>
        private object _playback;

        #endregion

        #region Events

        private AnimationEventHandler _completeHandler;

        /// <summary>
        /// Occurs when an animated Timeline comes to the end. Does not occur in loop mode.
        /// </summary>
        public event AnimationEventHandler Complete
        {
            add { _completeHandler += value; }
            remove { _completeHandler -= value; }
        }

        #endregion

        #region Properties

        /// <summary>The playhead's current frame. -1 if the playhead hasn't reached the beginning of any AscendAnimation,
        /// EndFrameNumber + 1 if the playhead has reached the end of all AscendAnimations.</summary>
        public int CurrentFrameNumber
        {
            get
            {
                return _currentFrameNumber;
            }

            set
            {
                if (value < 0 || value > EndFrameNumber)
                    throw new ArgumentOutOfRangeException("Timeline CurrentFrameNumber property can only be set to a value between 0 and " + EndFrameNumber + ".");
                _currentFrameNumber = value;
                ApplyCurrentFrame();
            }
        }

        /// <summary>
        /// The last frame of the Timeline.
        /// </summary>
        public int EndFrameNumber
        {
            get
            {
                // The largest EndFrame over all animations. Zero when there are no animations.
                return Animations.Count > 0 ? Animations.Max(a => a.EndFrame) : 0;
            }
        }

        /// <summary>
        /// The AscendAnimations being played or paused simultaneously by this Timeline. A TimelineAnimation cannot be added
        /// if it overlaps an existing TimelineAnimation for the same AscendEntity.<para/>
        /// Can also be modified after the Timeline is no longer playing.
        /// </summary>
        public ObservableCollection<TimelineAnimation> Animations { get; private set; }

        /// <summary>The state of all animations on the Timeline. Changes automatically as Play() and Pause() are called.</summary>
        public AnimationState AnimationState { get; private set; }

        #endregion

        #region Animation Control Methods

        /// <summary>
        /// Starts playing all animations on the Timeline. Stops on the last frame or loops continuously (non-loop by default).
        /// </summary>
        /// <param name="loop">If true, the animation will play in a continuous loop instead of stopping.</param>
        /// <param name="restart">If true, the Timeline playhead starts at frame 0 and plays in the normal order,
        /// regardless of the current frame or FPS.</param>
        /// <param name="fps">If positive, the animation starts at the current frame and plays in the normal order.
        /// If negative, the animation starts at the last frame and plays in reverse order.
        /// If zero, the animation does not play.
        /// Using the reverse order with a steep enough ease-in or ease-out curve for an animation type can lead to incorrect behavior for said animation.
        /// </param>
        public void Play(bool loop = false, bool restart = false, int fps = 24)
        {
            // Only a second Play while already Playing is rejected; AnimationState turns Playing
            // before the worker task starts, so a second call close behind is rejected too.
            if (AnimationState == AnimationState.Playing)
                throw new InvalidOperationException("Cannot play Timeline while it is already playing.");

            if (fps == 0)
                return;   // was supposed to stop playing, but nothing to do since it's not playing :)

            // Only the sign of fps picks the direction; its magnitude is the rate.
            bool reverse = fps < 0;
            // make sure the playhead starts in the right position on a restart, or once the previous play has ended
            if (restart || CurrentFrameNumber < 0 || CurrentFrameNumber > EndFrameNumber)
                _currentFrameNumber = reverse ? EndFrameNumber + 1 : -1;

            StartAnimationThread(loop, reverse, fps);
        }

        /// <summary>
        /// Pauses the animation of all AscendEntities in this Timeline. Doesn't change the AnimationState of any AscendEntity.
        /// </summary>
        public void Pause()
        {
            // Setting Stopped is also what ends the worker loop in StartAnimationThread.
            AnimationState = AnimationState.Stopped;
            foreach (TimelineAnimation a in Animations)
                a.SceneNode.Pause();
        }

        private void StartAnimationThread(bool loop, bool reverse, int fps)
        {
            // The loop runs off the UI thread; every change to the frame is marshalled back
            // through Dispatcher.Invoke, because the scene nodes are WPF objects bound to the
            // dispatcher.
            AnimationState = AnimationState.Playing;
            object playback = _playback = new object();
            Task.Factory.StartNew(() =>
            {
                // lastTime is never moved forward, so totalFrames counts frames since playback
                // began. Only the difference from the previous count is applied, which keeps
                // fractions of a frame from being lost. At 24 fps after 1.3 s, totalFrames is 31.
                DateTime lastTime = DateTime.Now;
                int lastTotalFrames = 0;

                while (AnimationState == AnimationState.Playing && _playback == playback)
                {
                    // determine how many frames to progress
                    DateTime thisTime = DateTime.Now;
                    TimeSpan deltaTime = thisTime - lastTime;
                    int totalFrames = (int)(Math.Abs(fps) * deltaTime.TotalSeconds);
                    int frameDelta = totalFrames - lastTotalFrames;
                    lastTotalFrames = totalFrames;

                    if (frameDelta >= 1)   // only need to do something if at least one frame moves off the current frame
                    {
                        Dispatcher.Invoke(new Action(() => { ProgressGlobalAnimation(frameDelta, reverse, loop); }));
                    }

                    // Sleeps for three quarters of a frame, about 31 ms at 24 fps, so each frame
                    // boundary is seen soon after it passes. A rate above 750 fps makes this 0, so
                    // the loop only yields.
                    Thread.Sleep(750 / Math.Abs(fps));
                }
            });
        }

        private void ProgressGlobalAnimation(int frameDelta, bool reverse, bool loop)
        {
            // determine the current frame, taking loop mode into consideration
            int currentFrame = CurrentFrameNumber + frameDelta * (reverse ? -1 : 1);
            // The && binds tighter than the ||, so overshoot is checked only in the direction of
            // travel. Passing -1 or EndFrameNumber + 1 in the other direction is not caught here,
            // and the setter then throws.
            if (currentFrame < 0 && reverse || currentFrame > EndFrameNumber && !reverse)
            {
                if (!loop)
                {   // stop at the end
                    // Without loop, playback applies the last frame reached, leaves the playhead
                    // past it so the next Play starts over, and raises Complete once, after Pause.
                    Pause();
                    CurrentFrameNumber = reverse ? 0 : EndFrameNumber;
                    _currentFrameNumber = reverse ? -1 : EndFrameNumber + 1;
                    RaiseCompleteEvent();
                    return;
                }
                else
                {   // reset to the beginning
                    // In C# the % operator keeps the sign of the left operand, so negative frames
                    // are shifted up by the length and wrapped once more. With EndFrameNumber 9
                    // (length 10), -3 becomes -3 + 10 = 7, -10 becomes 0, and 12 becomes 2.
                    currentFrame = currentFrame < 0 ? (currentFrame % (EndFrameNumber + 1) + EndFrameNumber + 1) % (EndFrameNumber + 1) : currentFrame % (EndFrameNumber + 1);   // C#'s modulo doesn't work like most people think
                }
            }

            // Going through the setter checks the range and applies the frame to every node.
            CurrentFrameNumber = currentFrame;
        }

        #endregion

        #region Helper Methods

        private void ApplyCurrentFrame()
        {
            // get a list of animation frames for each timeline animation, apply the frame corresponding to the current playhead frame
            foreach (TimelineAnimation a in Animations)
            {
                AnimatedSceneNode node = a.SceneNode;   // not strictly necessary, but cleaner
                FrameInterval animInterval = node.GetAnimation(a.AnimationName);

                // The frames are copied out for each animation on every frame change. Reversing
                // the copy leaves the node's AnimationFrames untouched.
                List<AnimationFrame> animFrames = node.AnimationFrames.GetRange(animInterval.Start, animInterval.End - animInterval.Start + 1);
                if (a.Reverse)
                    animFrames.Reverse();

                UpdateNodeAnimation(node, animFrames, a.StartFrame, a.AnimationName);
            }
        }

        private void UpdateNodeAnimation(AnimatedSceneNode node, List<AnimationFrame> frames, int frameDelay, string animationName)
        {
            // The frame is local to the animation: the playhead minus the animation's StartFrame,
            // used only while it falls within that animation's frames.
            if (CurrentFrameNumber >= frameDelay && CurrentFrameNumber < frames.Count + frameDelay)
            {
                // frames is already reversed for a reversed animation, so the same index plays it
                // backwards.
                node.CurrentFrame = frames[CurrentFrameNumber - frameDelay];
                if (AnimationState == Ascend.AnimationState.Playing)
                {
                    node.AnimationState = Ascend.AnimationState.Playing;
                    node.CurrentAnimation = animationName;
                }
            }
            else if (AnimationState == Ascend.AnimationState.Stopped &&
                !(from a in Animations
                  where a.SceneNode == node && CurrentFrameNumber >= a.StartFrame && CurrentFrameNumber <= a.EndFrame
                  select a).Any())
            {
                // stop when the Timeline ends
                node.AnimationState = Ascend.AnimationState.Stopped;
                node.CurrentAnimation = null;
            }
        }

        private void Animations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only additions are checked. Replacing an item or changing StartFrame later skips
            // this check.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (TimelineAnimation newAnim in e.NewItems.Cast<TimelineAnimation>())
                    foreach (TimelineAnimation oldAnim in Animations.Where(a => a != newAnim && a.SceneNode == newAnim.SceneNode))
                        if (newAnim.StartFrame >= oldAnim.StartFrame && newAnim.StartFrame <= oldAnim.EndFrame ||
                            oldAnim.StartFrame >= newAnim.StartFrame && oldAnim.StartFrame <= newAnim.EndFrame)
                        {
                            // The add has happened by now, so it is undone before the throw.
                            Animations.Remove(newAnim);
                            throw new InvalidOperationException("Added TimelineAnimation overlaps an existing TimelineAnimation.");
                        }
            }
        }

        private void RaiseCompleteEvent()
        {
            if (_completeHandler != null)
            {
                AnimationEventArgs e = new AnimationEventArgs();
                // Handlers run in order. Any handler can set Handled to keep the remaining
                // handlers from running.
                foreach (AnimationEventHandler handler in _completeHandler.GetInvocationList())
                {
                    if (e.Handled) break;
                    handler(this, e);
                }
            }
        }

        #endregion
    }
}
