/*
 * Plays frame-list animations on a model node by applying stored poses to the node and its
 * optional armature. Callers fill AnimationFrames first, then name frame ranges with
 * DefineAnimation, then start one with Play. Play copies the range and starts a background loop
 * that counts elapsed frames from the clock. That loop hands each step to ProgressAnimation on the
 * node's Dispatcher, which moves CurrentFrame and applies its pose. Pause and a per-run token
 * object stop the loop, and the loop stops itself at the end of a range that does not loop,
 * raising AnimationComplete.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Media.Media3D;

using System.Threading.Tasks;

namespace Ascend
{
    public class AnimatedSceneNode : ModelSceneNode
    {
        /// <summary>
        /// Pause runs before _animations exists; this works because Pause only touches the state
        /// fields.
        /// </summary>
        public AnimatedSceneNode()
        {
            // setup data
            this.Data.Children.Add(new Model3DGroup()); // children data
            this.AnimationFrames = new List<AnimationFrame>();

            // setup animation 
            this.Pause();
            this._animations = new Dictionary<string, FrameInterval>();
        }

        // ---- Constructors ----
        public AnimatedSceneNode(GeometryModel3D model) : this()
        {
            // this() runs first, so the extra Data child and the frame list exist before Model is
            // assigned.
            this.Model = model;
        }


        // ---- Events ----
        public event SceneNodeAnimationEventHandler AnimationComplete;


        // ---- Properties ----
        private Model3DGroup ArmatureVisual
        {
            // Index 2 of Data.Children holds the armature's visual group. The setter replaces an
            // existing slot rather than adding one, so that slot must exist before the Armature
            // setter runs.
            get { return this.Data.Children[2] as Model3DGroup; }
            set { this.Data.Children[2] = value; }
        }

        public override IList<ITransformable> TransformChildren
        {
            get
            {
                // The result is a read-only copy with the armature, when present, placed ahead of
                // the ordinary children.
                var children = this.Children.ToList<ITransformable>();
                if (this.Armature != null)
                    children.Insert(0, this.Armature);
                return children.AsReadOnly();
            }
        }

        private List<AnimationFrame> _animationFrames;
        public List<AnimationFrame> AnimationFrames { get => _animationFrames; private set => _animationFrames = value; }

        private AnimationFrame _currentFrame;
        /// <summary>
        /// Setting the same frame again does nothing, so its pose is not reapplied. Setting null is
        /// allowed; it clears the field and leaves the node in its last pose. Any other value must
        /// already be in AnimationFrames.
        /// </summary>
        public AnimationFrame CurrentFrame
        {
            get
            {
                return this._currentFrame;
            }
            set
            {
                // no change
                if (this._currentFrame == value)
                    return;

                // validate new frame is part of animation
                if (value != null && !this.AnimationFrames.Contains(value))
                    throw new ArgumentException("CurrentFrame must be a value from AnimationFrames.");

                this._currentFrame = value;

                // skip if no current frame
                if (this._currentFrame == null)
                    return;

                // apply frame details
                if (this._currentFrame.ModelPose != null)
                {
                    // The ModelPose copies position, rotation angles and scale onto the node's own
                    // transform properties.
                    this.X = this._currentFrame.ModelPose.X;
                    this.Y = this._currentFrame.ModelPose.Y;
                    this.Z = this._currentFrame.ModelPose.Z;

                    this.AngleX = this._currentFrame.ModelPose.AngleX;
                    this.AngleY = this._currentFrame.ModelPose.AngleY;
                    this.AngleZ = this._currentFrame.ModelPose.AngleZ;

                    this.ScaleX = this._currentFrame.ModelPose.ScaleX;
                    this.ScaleY = this._currentFrame.ModelPose.ScaleY;
                    this.ScaleZ = this._currentFrame.ModelPose.ScaleZ;
                }
                // Bones are posed only when an armature exists and the frame carries at least one
                // bone pose.
                if (this.Armature != null && this._currentFrame.BonePoses.Count > 0)
                    this.Armature.ApplyPoses(this._currentFrame.ArmaturePose, this._currentFrame.BonePoses);
            }
        }

        private AnimationState _animationState;
        public AnimationState AnimationState { get => _animationState; internal set => _animationState = value; }

        private string _currentAnimation;
        public string CurrentAnimation { get => _currentAnimation; internal set => _currentAnimation = value; }

        private Armature _armature;
        public Armature Armature
        {
            get
            {
                return this._armature;
            }
            set
            {
                // Any change first swaps in an empty visual group, so clearing the armature also
                // removes its geometry from Data.
                if (this._armature == value)
                    return;

                this.ArmatureVisual = new Model3DGroup(); // clear visual

                this._armature = value;

                if (this._armature != null)
                {
                    // The new armature is told this node is its skin, and its Data becomes the
                    // visual in slot 2.
                    this._armature.Skin = this;
                    this.ArmatureVisual = this._armature.Data;
                }
            }
        }


        // ---- Methods ----
        public void Play(string animationName, bool loop = false, bool restart = false, int fps = 24)
        {
            // validate available state
            if (!this._animations.ContainsKey(animationName))
                throw new ArgumentException($"Animation '{animationName}' does not exist on AnimatedSceneNode.");
            // Only one animation can run at a time; call Pause before starting another.
            if (this.AnimationState == AnimationState.Playing)
                throw new InvalidOperationException("Cannot play animation on AnimatedSceneNode while another is in progress.");

            // nothing to do?
            if (fps == 0)
                return;

            // prepare values
            this.Pause();
            // The range is inclusive at both ends. For example, Start 2 and End 5 give a count of
            // 5 - 2 + 1 = 4, so the copy holds frames 2 to 5. A negative fps plays that copy
            // backwards at the rate |fps|.
            var animation = this._animations[animationName];
            var frames = this.AnimationFrames.GetRange(animation.Start, animation.End - animation.Start + 1);
            bool reverse = fps < 0;

            // Clearing the frame makes ProgressAnimation treat the run as not started. The same
            // happens whenever the current frame lies outside the chosen range.
            if (restart)
                this.CurrentFrame = null;

            // start animation in new thread
            this.StartAnimationThread(animationName, loop, reverse, fps, frames);
        }

        /// <summary>
        /// Changing the state makes the running loop's while test fail, so it exits on its next
        /// pass; no thread is joined.
        /// </summary>
        public void Pause()
        {
            this.AnimationState = AnimationState.Stopped;
            this.CurrentAnimation = null;
        }

        private Dictionary<string, FrameInterval> _animations;
        public void DefineAnimation(string animationName, FrameInterval frameInterval)
        {
            // validate intervals
            if (frameInterval.Start > frameInterval.End)
                throw new ArgumentException("Starting frame index cannot be greater than ending frame index.");
            // Bounds are checked against the frames present now, so frames must be added before
            // ranges are defined. For example, with 10 frames, (0, 9) passes and (0, 10) throws.
            // Defining an existing name overwrites its range.
            if (frameInterval.Start < 0 || frameInterval.End >= this.AnimationFrames.Count)
                throw new ArgumentException("Frame interval outside index range of AnimationFrames");

            // add or update animation
            if (this._animations.ContainsKey(animationName))
                this._animations[animationName] = frameInterval;
            else
                this._animations.Add(animationName, frameInterval);
        }
        public void DefineAnimation(string animationName, int start, int end)
        {
            this.DefineAnimation(animationName, new FrameInterval(start, end));
        }

        public void RemoveAnimation(string animationName)
        {
            // Removing a name that is not defined does nothing.
            this._animations.Remove(animationName);
        }
        public FrameInterval GetAnimation(string animationName)
        {
            if (!this._animations.ContainsKey(animationName))
                throw new ArgumentException($"Animation '{animationName}' does not exist on AnimatedSceneNode.");

            return this._animations[animationName];
        }
        public List<string> ListAnimations()
        {
            // Returns a new list, so later changes to the animations do not alter it.
            return this._animations.Keys.ToList();
        }

        public override Object Clone()
        {
            var node = new AnimatedSceneNode(this.Model != null ? this.Model.Clone() : null);
            // CloneProperties adds the frames before it redefines the ranges, so DefineAnimation's
            // bounds check passes on the copy.
            this.CloneProperties(node);
            this.CloneChildren(node);
            node.Armature = this.Armature != null ? this.Armature.Clone() as Armature : null;
            return node;
        }


        // ---- Helpers ----
        protected void CloneProperties(ISceneNode clone)
        {
            // This hides the base method and calls it first. It then deep-copies each frame and
            // re-points CurrentFrame to the copy at the same index.
            var node = clone as AnimatedSceneNode;
            base.CloneProperties(node);

            // clone animation details
            foreach (var frame in this.AnimationFrames)
                node.AnimationFrames.Add(frame.Clone() as AnimationFrame);
            if (this.CurrentFrame != null)
                node.CurrentFrame = node.AnimationFrames[this.AnimationFrames.IndexOf(this.CurrentFrame)];
            foreach (var animation in this._animations)
                node.DefineAnimation(animation.Key, animation.Value);
        }

        /// <summary>
        /// Each run stores a fresh object here. A loop keeps going only while the field still holds
        /// its own object, so a loop left over from a Pause followed by a new Play exits.
        /// </summary>
        private object _animationRun;
        private void StartAnimationThread(string animationName, bool loop, bool reverse, int fps, List<AnimationFrame> frames)
        {
            // Playing is set before the loop starts, so a second Play is refused at once; each loop
            // runs only while it is the latest, so one left over from a Pause then Play exits.
            this.AnimationState = AnimationState.Playing;
            this.CurrentAnimation = animationName;
            var run = this._animationRun = new object();

            // run animation in new thread
            Task.Factory.StartNew(() =>
            {
                var timer = DateTime.Now;
                int lastFrameCount = 0;
                while (this.AnimationState == AnimationState.Playing && this._animationRun == run)
                {
                    // calculate current frame
                    var elapsedTime = DateTime.Now - timer;
                    // The loop counts whole frames since it started and steps by the difference.
                    // For example, at 24 fps after 0.5 s the count is 12; if the last count was
                    // 10, it advances by 2. Frames are never skipped for lack of a tick, only
                    // grouped.
                    var currentFrameCount = (int)(Math.Abs(fps) * elapsedTime.TotalSeconds);
                    var frameDelta = currentFrameCount - lastFrameCount;
                    lastFrameCount = currentFrameCount;

                    // animate
                    if (frameDelta >= 1)
                        this.Dispatcher.Invoke(() => this.ProgressAnimation(frameDelta, reverse, loop, frames));

                    // yield thread
                    System.Threading.Thread.Sleep(750 / Math.Abs(fps));
                }
            });
        }

        private void ProgressAnimation(int frameDelta, bool reverse, bool loop, List<AnimationFrame> frames)
        {
            // IndexOf returns -1 when the current frame is null or outside this range. Going
            // forward, -1 plus a delta of 1 lands on frame 0. Going backward, the index is moved
            // to Count, so a delta of 1 lands on the last frame.
            int idx = frames.IndexOf(this.CurrentFrame);

            // default to end if not started
            if (idx == -1 && reverse)
                idx = frames.Count;

            var nextIdx = reverse ? idx - frameDelta : idx + frameDelta;

            // check for end of animation
            if ((nextIdx <= 0 && reverse)
                || (nextIdx >= frames.Count - 1 && !reverse))
            {
                // stop animation if not looping
                if (!loop)
                {
                    this.CurrentFrame = reverse ? frames.First() : frames.Last();
                    // The name is saved before Pause clears CurrentAnimation, so the event can
                    // still report it.
                    string animationName = this.CurrentAnimation;
                    this.Pause();
                    this.RaiseAnimationCompleteEvent(animationName);
                    return;
                }

                // loop around
                nextIdx = nextIdx < 0 ? ((nextIdx % frames.Count) + frames.Count) % frames.Count : nextIdx % frames.Count;
            }

            // apply frame
            this.CurrentFrame = frames[nextIdx];
        }
        private void ResetAnimation(bool reverse, List<AnimationFrame> frames)
        {
            // Moves to the first frame of the direction of play: the last frame when reversing,
            // otherwise the first.
            this.CurrentFrame = reverse ? frames.Last() : frames.First();
        }
        private void RaiseAnimationCompleteEvent(string animationName)
        {
            if (this.AnimationComplete != null)
            {
                var args = new SceneNodeAnimationEventArgs() { AnimationName = animationName };
                // Every handler gets the same args object, and the remaining handlers are skipped
                // once one of them sets Handled.
                foreach (SceneNodeAnimationEventHandler eh in this.AnimationComplete.GetInvocationList())
                {
                    if (args.Handled)
                        return;
                    eh(this, args);
                }
            }
        }
    }
}
