/*
 * A WPF control that displays a Scene3D, turns mouse input over rendered models into routed scene
 * node events, and can drive the scene's camera with the mouse. Each mouse handler hit-tests the
 * pointer, maps the hit model to its ModelSceneNode, and routes preview then plain events along
 * that node's ancestors. When MouseCameraControl is on, MouseDown stores the pointer, the camera
 * position and the orbit angles as a reference. MouseMove then pans or orbits relative to that
 * reference until MouseUp, a released emulator key or a lost capture clears the drag flags. The
 * wheel zooms a perspective camera toward its target or narrows an orthographic camera.
 */
namespace Ascend
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;

    public class SceneViewer3D : Control
    {
        public static readonly DependencyProperty SceneProperty = DependencyProperty.Register("Scene", typeof(Scene3D), typeof(SceneViewer3D));
        public static readonly DependencyProperty MouseCameraControlProperty = DependencyProperty.Register("MouseCameraControl", typeof(Boolean), typeof(SceneViewer3D), new PropertyMetadata(false));
        public static readonly DependencyProperty KeyboardMouseEmulationProperty = DependencyProperty.Register("KeyboardMouseEmulation", typeof(Boolean), typeof(SceneViewer3D), new PropertyMetadata(false));
        /// <summary>
        /// Defaults: while KeyboardMouseEmulation is on, holding LeftAlt turns a left-button drag
        /// into a middle drag, and holding LeftCtrl turns it into a right drag.
        /// </summary>
        public static readonly DependencyProperty MiddleMouseEmulatorKeyProperty = DependencyProperty.Register("MiddleMouseEmulatorKey", typeof(Key), typeof(SceneViewer3D), new PropertyMetadata(Key.LeftAlt));
        public static readonly DependencyProperty RightMouseEmulatorKeyProperty = DependencyProperty.Register("RightMouseEmulatorKey", typeof(Key), typeof(SceneViewer3D), new PropertyMetadata(Key.LeftCtrl));
        /// <summary>
        /// The registered names begin with Mouse while these fields begin with Camera; XAML, styles
        /// and bindings see the registered names, such as MousePanSensitivity.
        /// </summary>
        public static readonly DependencyProperty CameraPanSensitivityProperty = DependencyProperty.Register("MousePanSensitivity", typeof(Double), typeof(SceneViewer3D), new PropertyMetadata(1.0));
        public static readonly DependencyProperty CameraZoomSensitivityProperty = DependencyProperty.Register("MouseZoomSensitivity", typeof(Double), typeof(SceneViewer3D), new PropertyMetadata(1.0));
        public static readonly DependencyProperty CameraRotationSensitivityProperty = DependencyProperty.Register("MouseRotationSensitivity", typeof(Double), typeof(SceneViewer3D), new PropertyMetadata(1.0));

        /// <summary>
        /// Both reference values are captured on MouseDown, and every move measures its offset from
        /// them rather than from the previous move, so a drag places the camera absolutely instead
        /// of adding up small steps.
        /// </summary>
        private Point _mouseReferencePosition;
        private Point3D _cameraReferencePosition;
        /// <summary>
        /// Orbit angles in radians, set by ComputeCameraAngles at MouseDown: horizontal is the
        /// angle about the Y axis and vertical is the elevation above the target.
        /// </summary>
        private Double _horizontalAngle;
        private Double _verticalAngle;
        /// <summary>
        /// The drag flags are set on MouseDown and cleared only by ReleaseMouseButtons; MouseMove
        /// reads them to choose between pan and orbit.
        /// </summary>
        private Boolean _leftMouseDown = false;
        private Boolean _rightMouseDown = false;
        private Boolean _midMouseDown = false;
        /// <summary>
        /// True while a left drag emulates the middle or right button through a key; letting go of
        /// that key ends the drag in MouseMove.
        /// </summary>
        private Boolean _midKeyDown = false;
        private Boolean _rightKeyDown = false;
        /// <summary>
        /// The node the pointer was last over, kept so MouseMove can clear its mouse-over state
        /// when the pointer leaves it or moves onto another node.
        /// </summary>
        private ModelSceneNode _lastEnteredNode;

        static SceneViewer3D()
        {
            // Makes the control look up a default style keyed by its own type rather than by
            // Control.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SceneViewer3D), new FrameworkPropertyMetadata(typeof(SceneViewer3D)));
        }
        /// <summary>
        /// The handlers are attached to the control's own events, so node routing and camera
        /// control cover every mouse action over its area.
        /// </summary>
        public SceneViewer3D()
        {
            MouseDoubleClick += new MouseButtonEventHandler(this.SceneViewer3D_MouseDoubleClick);
            MouseDown += new MouseButtonEventHandler(this.SceneViewer3D_MouseDown);
            MouseUp += new MouseButtonEventHandler(this.SceneViewer3D_MouseUp);
            MouseMove += new MouseEventHandler(this.SceneViewer3D_MouseMove);
            MouseWheel += new MouseWheelEventHandler(this.SceneViewer3D_MouseWheel);
            // A drag whose capture is lost, e.g. to another window, ends as if the button had been
            // released.
            LostMouseCapture += (sender, e) => this.ReleaseMouseButtons();
        }

        public Scene3D Scene
        {
            get { return (Scene3D)GetValue(SceneProperty); }
            set { SetValue(SceneProperty, value); }
        }
        public Boolean MouseCameraControl
        {
            get { return (Boolean)GetValue(MouseCameraControlProperty); }
            set { SetValue(MouseCameraControlProperty, value); }
        }
        public Boolean KeyboardMouseEmulation
        {
            get { return (Boolean)GetValue(KeyboardMouseEmulationProperty); }
            set { SetValue(KeyboardMouseEmulationProperty, value); }
        }
        public Key MiddleMouseEmulatorKey
        {
            get { return (Key)GetValue(MiddleMouseEmulatorKeyProperty); }
            set { SetValue(MiddleMouseEmulatorKeyProperty, value); }
        }
        public Key RightMouseEmulatorKey
        {
            get { return (Key)GetValue(RightMouseEmulatorKeyProperty); }
            set { SetValue(RightMouseEmulatorKeyProperty, value); }
        }
        public Double MousePanSensitivity
        {
            get { return (Double)GetValue(CameraPanSensitivityProperty); }
            set { SetValue(CameraPanSensitivityProperty, value); }
        }
        public Double MouseZoomSensitivity
        {
            get { return (Double)GetValue(CameraZoomSensitivityProperty); }
            set { SetValue(CameraZoomSensitivityProperty, value); }
        }
        public Double MouseRotationSensitivity
        {
            get { return (Double)GetValue(CameraRotationSensitivityProperty); }
            set { SetValue(CameraRotationSensitivityProperty, value); }
        }

        /// <summary>
        /// Moves the camera from its MouseDown position. A horizontal drag moves it along right; a
        /// vertical drag moves it along screen-up with the right button, or along the horizontal
        /// forward direction with the middle button. Example: sensitivity 1 and a target 10 units
        /// away give constant 0.02, so a 50-pixel drag moves the camera 1 unit.
        /// </summary>
        private void PanCamera(MouseEventArgs e)
        {
            // Pan the camera according to the mouse movement.
            ProjectionCamera camera = this.Scene.Camera;

            // A horizontal vector a quarter turn from the stored horizontal angle. For angle 0 it
            // is (1,0,0), the right side of a camera on +Z looking toward -Z.
            Vector3D right = new Vector3D(Math.Sin(_horizontalAngle + Math.PI / 2), 0, Math.Cos(_horizontalAngle + Math.PI / 2));
            // The look direction; its length is the distance to the target.
            Vector3D towards = camera.LookDirection;
            // Computed before normalizing, from the full look direction. For angle 0 the cross
            // product of (1,0,0) with (0,0,-1) is (0,1,0).
            Vector3D up = Vector3D.CrossProduct(right, towards);
            // The look direction flattened onto the XZ plane, so a middle drag moves the camera
            // forward or back without changing its height.
            Vector3D forwardXZ = new Vector3D(towards.X, 0, towards.Z);

            // Normalizing removes each vector's length so that the step size comes from constant
            // alone.
            right.Normalize();
            up.Normalize();
            forwardXZ.Normalize();

            // Reference minus current position, so dragging right gives a negative X and moves the
            // camera along -right.
            Vector mouseDelta = this._mouseReferencePosition - e.GetPosition(this);
            Double distance = towards.Length;

            // Orthographic cameras scale by view width, perspective cameras by target distance.
            // For example, width 20 gives 0.9 × 0.002 × 20 = 0.036 units per pixel.
            Double constant = 0.002 * this.MousePanSensitivity;
            if (camera is OrthographicCamera)
                constant = 0.9 * constant * ((OrthographicCamera)camera).Width;
            else
                constant = constant * distance;

            Double dx = mouseDelta.X * constant;
            // Convert.ToByte turns each flag into 0 or 1. A single press never sets both flags, so
            // a vertical drag feeds exactly one of dy and dz.
            Double dy = Convert.ToByte(this._rightMouseDown) * mouseDelta.Y * -constant;
            Double dz = Convert.ToByte(this._midMouseDown) * mouseDelta.Y * -constant;

            // LookDirection is left unchanged, so the target moves by the same offset as the
            // camera.
            camera.Position = this._cameraReferencePosition + dx * right + dy * up + dz * forwardXZ;
        }
        /// <summary>
        /// Orbits the camera around its target at a fixed distance, adding 0.02 radians per pixel,
        /// times sensitivity, to the angles taken at MouseDown. For example, a 50-pixel horizontal
        /// drag at sensitivity 1 adds 1 radian.
        /// </summary>
        private void RotateCamera(MouseEventArgs e)
        {
            ProjectionCamera camera = this.Scene.Camera;

            // Determine the camera target, the center of the rotation sphere.
            Point3D cameraTarget = camera.Position + this.Scene.Camera.LookDirection;

            // Determine the delta of the mouse movement.
            Vector mouseDelta = (this._mouseReferencePosition - e.GetPosition(this)) * this.MouseRotationSensitivity;
            Double horizontalAngle = this._horizontalAngle + mouseDelta.X * 0.02;
            Double verticalAngle = this._verticalAngle + mouseDelta.Y * -0.02;

            // Create the rotation around the target.
            Double distance = camera.LookDirection.Length;
            // Spherical to Cartesian conversion: horizontalRadius is the projection onto the XZ
            // plane. At vertical 0 the camera is level with the target at the full distance; at
            // π/2 it sits directly above the target.
            Double horizontalRadius = distance * Math.Cos(verticalAngle);

            Double x = horizontalRadius * Math.Sin(horizontalAngle);
            Double y = distance * Math.Sin(verticalAngle);
            Double z = horizontalRadius * Math.Cos(horizontalAngle);

            // The cast lets the target point be added to the offset point, giving the new camera
            // position.
            camera.Position = (Vector3D)cameraTarget + new Point3D(x, y, z);
            // Keeps the length of LookDirection equal to the distance. The target recomputed on
            // the next move therefore stays put, and panning and zooming read that same distance.
            camera.LookDirection = cameraTarget - camera.Position;

            Vector3D right = new Vector3D(Math.Sin(horizontalAngle + Math.PI / 2), 0, Math.Cos(horizontalAngle + Math.PI / 2));
            Vector3D towards = camera.LookDirection;
            // Up is rebuilt from the new angles. With angle 0 it works out to (0, d·cos v, -d·sin
            // v), so past π/2 its Y becomes negative, which ComputeCameraAngles reads as an
            // inverted camera.
            camera.UpDirection = Vector3D.CrossProduct(right, towards);
        }

        /// <summary>
        /// Clears every drag flag and the capture. ReleaseMouseCapture raises LostMouseCapture,
        /// which calls this method once more; that second pass finds everything already cleared.
        /// </summary>
        private void ReleaseMouseButtons()
        {
            this._leftMouseDown = false;
            this._rightMouseDown = false;
            this._midMouseDown = false;
            this._midKeyDown = false;
            this._rightKeyDown = false;
            this.ReleaseMouseCapture();
        }
        /// <summary>
        /// Recovers the orbit angles from the reversed look direction, i.e. the target-to-camera
        /// direction, matching the formulas in RotateCamera. For example, look (0,0,-10) gives
        /// magnitude 10, vertical Asin(0) = 0 and horizontal Atan2(0,10) = 0, placing the camera on
        /// +Z.
        /// </summary>
        private void ComputeCameraAngles()
        {
            ProjectionCamera camera = this.Scene.Camera;

            Double x = -camera.LookDirection.X;
            Double y = -camera.LookDirection.Y;
            Double z = -camera.LookDirection.Z;
            Double magnitude = camera.LookDirection.Length;

            this._verticalAngle = Math.Asin(y / magnitude);
            this._horizontalAngle = Math.Atan2(x, z);

            // In case the camera is inverted, invert the angles.
            if (this.Scene.Camera.UpDirection.Y < 0)
            {
                this._verticalAngle = Math.PI - this._verticalAngle;
                this._horizontalAngle = this._horizontalAngle + Math.PI;
            }
        }

        /// <summary>
        /// Clicks over empty space, or over a model that no ModelSceneNode owns, raise no node
        /// events.
        /// </summary>
        private void CheckSceneNodeMouseButtonEvent(MouseButtonEventArgs e, Action<SceneNode, SceneNodeMouseButtonEventArgs> eventRaiseMethod, Action<SceneNode, SceneNodeMouseButtonEventArgs> previewEventRaiseMethod)
        {
            RayHitTestResult result;
            ModelSceneNode sourceNode = this.GetHitSceneNode(e.GetPosition(this), out result);

            if (sourceNode != null)
            {
                this.RouteSceneNodeMouseButtonEvent(sourceNode, result, e, eventRaiseMethod, previewEventRaiseMethod);
            }
        }
        /// <summary>
        /// A single args object is shared by both phases. Preview events go from the outermost
        /// ancestor down to the hit node, then plain events go from the hit node outward. Handled
        /// set in any handler stops the rest, so a handled preview suppresses every plain event.
        /// </summary>
        private void RouteSceneNodeMouseButtonEvent(ModelSceneNode sourceNode, RayHitTestResult result, MouseButtonEventArgs e, Action<SceneNode, SceneNodeMouseButtonEventArgs> eventRaiseMethod, Action<SceneNode, SceneNodeMouseButtonEventArgs> previewEventRaiseMethod)
        {
            SceneNodeMouseButtonEventArgs args = new SceneNodeMouseButtonEventArgs(e, this, sourceNode, result);
            var ancestors = this.GetBubblingEventRoute(sourceNode);

            // A reversed copy is used because the original list must stay in bubbling order for
            // the second loop.
            var ancestorsList = ancestors.ToList();
            ancestorsList.Reverse();

            foreach (ISceneNode node in ancestorsList)
            {
                // Every node on the route must be a SceneNode; any other ISceneNode would throw
                // InvalidCastException at this cast.
                SceneNode curNode = (SceneNode)node;
                previewEventRaiseMethod(curNode, args);
                if (args.Handled) return;
            }

            foreach (ISceneNode node in ancestors)
            {
                SceneNode curNode = (SceneNode)node;
                eventRaiseMethod(curNode, args);
                if (args.Handled) return;
            }
        }
        /// <summary>
        /// Handles enter and leave as well as routing. When the hit node changes, the previous node
        /// gets mouse-over false and the new node true before the move is routed. When nothing is
        /// hit, only the previous node is cleared.
        /// </summary>
        private void CheckSceneNodeMouseMoveEvent(MouseEventArgs e)
        {
            RayHitTestResult result;
            ModelSceneNode sourceNode = this.GetHitSceneNode(e.GetPosition(this), out result);

            if (sourceNode != null)
            {
                if (_lastEnteredNode != sourceNode)
                {
                    if (_lastEnteredNode != null)
                        _lastEnteredNode.SetMouseOverState(false, new SceneNodeMouseEventArgs(e, this, _lastEnteredNode, result));
                    this._lastEnteredNode = sourceNode;
                    sourceNode.SetMouseOverState(true, new SceneNodeMouseEventArgs(e, this, sourceNode, result));
                }

                this.RouteSceneNodeMouseMoveEvent(sourceNode, result, e);
            }
            else
            {
                if (_lastEnteredNode != null)
                {
                    // result may be null here, or a hit on a model with no node, and it is passed
                    // on as-is.
                    _lastEnteredNode.SetMouseOverState(false, new SceneNodeMouseEventArgs(e, this, _lastEnteredNode, result));
                    this._lastEnteredNode = null;
                }
            }
        }
        /// <summary>
        /// The same tunnel-then-bubble order as the button route, using the mouse-move raisers.
        /// </summary>
        private void RouteSceneNodeMouseMoveEvent(ModelSceneNode sourceNode, RayHitTestResult result, MouseEventArgs e)
        {
            SceneNodeMouseEventArgs args = new SceneNodeMouseEventArgs(e, this, sourceNode, result);
            var ancestors = this.GetBubblingEventRoute(sourceNode);

            var ancestorsList = ancestors.ToList();
            ancestorsList.Reverse();

            foreach (ISceneNode node in ancestorsList)
            {
                SceneNode curNode = (SceneNode)node;
                SceneNode.RaisePreviewMouseMoveEvent(curNode, args);
                if (args.Handled) return;
            }

            foreach (ISceneNode node in ancestors)
            {
                SceneNode curNode = (SceneNode)node;
                SceneNode.RaiseMouseMoveEvent(curNode, args);
                if (args.Handled) return;
            }
        }
        private void CheckSceneNodeMouseWheelEvent(MouseWheelEventArgs e)
        {
            RayHitTestResult result;
            ModelSceneNode sourceNode = this.GetHitSceneNode(e.GetPosition(this), out result);

            if (sourceNode != null)
            {
                this.RouteSceneNodeMouseWheelEvent(sourceNode, result, e);
            }
        }
        /// <summary>
        /// The same tunnel-then-bubble order as the button route, using the wheel raisers.
        /// </summary>
        private void RouteSceneNodeMouseWheelEvent(ModelSceneNode sourceNode, RayHitTestResult result, MouseWheelEventArgs e)
        {
            SceneNodeMouseWheelEventArgs args = new SceneNodeMouseWheelEventArgs(e, this, sourceNode, result);
            var ancestors = this.GetBubblingEventRoute(sourceNode);

            var ancestorsList = ancestors.ToList();
            ancestorsList.Reverse();

            foreach (ISceneNode node in ancestorsList)
            {
                SceneNode curNode = (SceneNode)node;
                SceneNode.RaisePreviewMouseWheelEvent(curNode, args);
                if (args.Handled) return;
            }

            foreach (ISceneNode node in ancestors)
            {
                SceneNode curNode = (SceneNode)node;
                SceneNode.RaiseMouseWheelEvent(curNode, args);
                if (args.Handled) return;
            }
        }

        /// <summary>
        /// Returns null, and a null result, when there is no scene or no render root. The node
        /// found is the first ModelSceneNode among RenderRoot's descendants whose Model is the very
        /// instance that was hit.
        /// </summary>
        private ModelSceneNode GetHitSceneNode(Point mousePosition, out RayHitTestResult result)
        {
            result = null;
            ModelSceneNode node = null;

            if (this.Scene != null && this.Scene.RenderRoot != null)
            {
                // A hit that is not a 3D ray hit gives a null result here, and so no node.
                result = VisualTreeHelper.HitTest(this, mousePosition) as RayHitTestResult;

                if (result != null)
                {
                    Model3D modelHit = result.ModelHit;

                    node = this.Scene.RenderRoot.GetDescendants().OfType<ModelSceneNode>().FirstOrDefault(n => n.Model == modelHit);
                }
            }
            return node;
        }

        /// <summary>
        /// Builds the bubbling route: the node itself first, then whatever GetAncestors returns, in
        /// that order, keeping only ISceneNode entries.
        /// </summary>
        private List<ISceneNode> GetBubblingEventRoute(ISceneNode node)
        {
            List<ISceneNode> route = node.GetAncestors().OfType<ISceneNode>().ToList();

            route.Insert(0, node);

            return route;
        }

        void SceneViewer3D_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.CheckSceneNodeMouseButtonEvent(e, SceneNode.RaiseMouseDoubleClickEvent, SceneNode.RaisePreviewMouseDoubleClickEvent);
            return;
        }
        /// <summary>
        /// Node events are routed first, whatever MouseCameraControl is set to. After that, the
        /// drag mode is chosen, the references are stored and the mouse is captured, so moves
        /// outside the control still reach MouseMove.
        /// </summary>
        void SceneViewer3D_MouseDown(Object sender, MouseButtonEventArgs e)
        {
            this.CheckSceneNodeMouseButtonEvent(e, SceneNode.RaiseMouseDownEvent, SceneNode.RaisePreviewMouseDownEvent);

            // The camera belongs to the scene, so with no scene there is none to move.
            if (!this.MouseCameraControl || this.Scene == null) return;

            // Each emulator key counts only while the other one is up, so holding both keys gives
            // a plain left-button orbit.
            this._midKeyDown = this.KeyboardMouseEmulation && Keyboard.IsKeyDown(this.MiddleMouseEmulatorKey) && !Keyboard.IsKeyDown(this.RightMouseEmulatorKey);
            this._rightKeyDown = this.KeyboardMouseEmulation && Keyboard.IsKeyDown(this.RightMouseEmulatorKey) && !Keyboard.IsKeyDown(this.MiddleMouseEmulatorKey);

            // Example: emulation is on, LeftCtrl is held and left is pressed. Then _rightKeyDown
            // is true, so _rightMouseDown is true, _leftMouseDown is false, and the drag pans.
            this._leftMouseDown = e.ChangedButton == MouseButton.Left && !_midKeyDown && !_rightKeyDown;
            this._rightMouseDown = e.ChangedButton == MouseButton.Right || (e.ChangedButton == MouseButton.Left && _rightKeyDown);
            this._midMouseDown = e.ChangedButton == MouseButton.Middle || (e.ChangedButton == MouseButton.Left && _midKeyDown);

            this._mouseReferencePosition = e.GetPosition(this);
            this._cameraReferencePosition = this.Scene.Camera.Position;
            // The angles are recomputed on every press, so camera changes made elsewhere between
            // drags are picked up.
            this.ComputeCameraAngles();
            this.CaptureMouse();
            return;
        }
        /// <summary>
        /// Any button release ends the whole drag, even while another button is still held.
        /// </summary>
        void SceneViewer3D_MouseUp(Object sender, MouseButtonEventArgs e)
        {
            this.CheckSceneNodeMouseButtonEvent(e, SceneNode.RaiseMouseUpEvent, SceneNode.RaisePreviewMouseUpEvent);

            if (!this.MouseCameraControl) return;

            this.ReleaseMouseButtons();
            return;
        }
        /// <summary>
        /// Node routing and hover run on every move. Camera work follows only while a drag flag is
        /// set, and a released emulator key is checked first so the drag ends even though the
        /// physical button is still down.
        /// </summary>
        void SceneViewer3D_MouseMove(Object sender, MouseEventArgs e)
        {
            this.CheckSceneNodeMouseMoveEvent(e);

            if (!this.MouseCameraControl) return;

            // && binds tighter than ||, so the drag ends when middle emulation is active with its
            // key up, or right emulation is active with its key up.
            if (this._midKeyDown && Keyboard.IsKeyUp(this.MiddleMouseEmulatorKey) || this._rightKeyDown && Keyboard.IsKeyUp(this.RightMouseEmulatorKey))
            {
                this.ReleaseMouseButtons();
            }
            else if (this._rightMouseDown || this._midMouseDown)
            {
                this.PanCamera(e);
            }
            else if (this._leftMouseDown)
            {
                this.RotateCamera(e);
            }
        }
        /// <summary>
        /// Routes the wheel to nodes, then zooms. A standard notch has Delta 120; at sensitivity 1
        /// one forward notch multiplies an orthographic width by 0.76, e.g. 20 becomes 15.2.
        /// </summary>
        void SceneViewer3D_MouseWheel(Object sender, MouseWheelEventArgs e)
        {
            this.CheckSceneNodeMouseWheelEvent(e);

            if (!this.MouseCameraControl || this.Scene == null) return;

            ProjectionCamera camera = this.Scene.Camera;

            if (camera is OrthographicCamera)
            {
                Double wheelChange = e.Delta * ((OrthographicCamera)camera).Width * 0.002 * this.MouseZoomSensitivity;
                ((OrthographicCamera)camera).Width = ((OrthographicCamera)camera).Width - wheelChange;
            }
            else
            {
                Vector3D cameraForward = camera.LookDirection;

                Double distance = cameraForward.Length;

                // Example: one forward notch at distance 10 gives 120 × 10 × 0.001 = 1.2, leaving
                // 8.8 to the target. Because the step scales with distance, each notch covers the
                // same fraction of the remaining distance.
                Double wheelChange = e.Delta * distance * this.MouseZoomSensitivity * 0.001;

                // Save the old camera target.
                Point3D cameraTarget = camera.Position + cameraForward;

                // Now, change the position of the camera.
                cameraForward.Normalize();
                camera.Position = camera.Position + cameraForward * wheelChange;

                // Ensure the camera still points towards the target.
                camera.LookDirection = cameraTarget - camera.Position;
            }
        }
    }
}
