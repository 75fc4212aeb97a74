using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
namespace Ascend
{
	/// <summary>
	/// Represents the data to send for a scene node's animation event.
	/// </summary>
	/// <seealso cref="System.EventArgs" />
	public class AnimationEventArgs : EventArgs
	{
		/// <summary>
		/// Whether the event has been handled. If so, the default engine behavior will be ignored.
		/// </summary>
		private bool handled;

		public bool Handled { get => handled; set => handled = value; }
	}

	/// <summary>
	/// Represents the event data to send for scene node animation events.
	/// </summary>
	public class SceneNodeAnimationEventArgs : AnimationEventArgs
	{
		/// <summary>
		/// The animation's name.
		/// </summary>
		private string animationName;

		/// <summary>
		/// Gets the name of the animation.
		/// </summary>
		/// <value>
		/// The name of the animation.
		/// </value>
		public string AnimationName { get => animationName; internal set => animationName = value; }
	}

	/// <summary>
	/// Represents event data fro scene node mouse events.
	/// </summary>
	public class SceneNodeMouseEventArgs : EventArgs
	{
		/// <summary>
		/// The wrapped WPF event; the derived button and wheel classes cast it back to their own
		/// type.
		/// </summary>
		protected MouseEventArgs _sourceArgs;
		internal SceneNodeMouseEventArgs(MouseEventArgs e, SceneViewer3D viewer, ModelSceneNode source, RayHitTestResult result)
		{
			_sourceArgs = e;

			SceneViewer = viewer;
			Source = source;
			HitTestResult = result;
			// Every event starts unhandled; a handler sets this to stop the default behaviour.
			Handled = false;
		}
		/// <summary>
		/// Public constructors leave the viewer, source node and hit result null, so GetPosition()
		/// then measures relative to no element.
		/// </summary>
		public SceneNodeMouseEventArgs(MouseDevice mouse, int timestamp) : this(new MouseEventArgs(mouse, timestamp), null, null, null) { }
		public SceneNodeMouseEventArgs(MouseDevice mouse, int timestamp, StylusDevice stylusDevice) : this(new MouseEventArgs(mouse, timestamp, stylusDevice), null, null, null) { }

		/// <summary>
		/// The scene viewer that fired this event.
		/// </summary>
		private SceneViewer3D sceneViewer;

		/// <summary>
		/// The scene node that sourced this event.
		/// </summary>
		private ModelSceneNode source;

		/// <summary>
		/// The result of the ray-casting hit test.
		/// </summary>
		private RayHitTestResult hitTestResult;

		/// <summary>
		/// Whether this event has been handled.
		/// </summary>
		private bool handled;

		/// <summary>
		/// Gets the scene viewer.
		/// </summary>
		/// <value>
		/// The scene viewer.
		/// </value>
		public SceneViewer3D SceneViewer { get => sceneViewer; private set => sceneViewer = value; }

		/// <summary>
		/// Gets the mouse device used to cause the event. For a logical event to a UIElement, this might be a pseudo device.
		/// </summary>
		/// <value>
		/// The input device used to cause the event.
		/// </value>
		public InputDevice Device { get { return _sourceArgs.Device; } }

		/// <summary>
		/// Gets the logical mouse device that is associated with support for querying of the cursor location.
		/// </summary>
		/// <value>
		/// The mouse device.
		/// </value>
		public MouseDevice MouseDevice { get { return _sourceArgs.MouseDevice; } }

		/// <summary>
		/// Gets the logical stylus device that is associated with the stylus event.
		/// </summary>
		/// <value>
		/// The stylus device.
		/// </value>
		public StylusDevice StylusDevice { get { return _sourceArgs.StylusDevice; } }

		/// <summary>
		/// Gets the state of the left mouse button while the event is received.
		/// </summary>
		/// <value>
		/// The left button.
		/// </value>
		public MouseButtonState LeftButton { get { return _sourceArgs.LeftButton; } }

		/// <summary>
		/// Gets the state of the middle mouse button while the event is received.
		/// </summary>
		/// <value>
		/// The middle button.
		/// </value>
		public MouseButtonState MiddleButton { get { return _sourceArgs.MiddleButton; } }

		/// <summary>
		/// Gets the state of the right mouse button while the event is received.
		/// </summary>
		/// <value>
		/// The right button.
		/// </value>
		public MouseButtonState RightButton { get { return _sourceArgs.RightButton; } }

		/// <summary>
		/// Gets the state of the XBUTTON1 mouse button while the event is received.
		/// </summary>
		/// <value>
		/// The state of the XBUTTON1 mouse button while the event is received.
		/// </value>
		public MouseButtonState XButton1 { get { return _sourceArgs.XButton1; } }

		/// <summary>
		/// Gets the state of the XBUTTON2 mouse button while the event is received.
		/// </summary>
		/// <value>
		/// The state of the XBUTTON2 mouse button while the event is received.
		/// </value>
		public MouseButtonState XButton2 { get { return _sourceArgs.XButton2; } }

		/// <summary>
		/// Gets the millisecond timestamp for this event.
		/// </summary>
		/// <value>
		/// The timestamp.
		/// </value>
		public int Timestamp { get { return _sourceArgs.Timestamp; } }

		/// <summary>
		/// Gets the source.
		/// </summary>
		/// <value>
		/// The source.
		/// </value>
		public ModelSceneNode Source
		{
			get => source;
			internal set => source = value;
		}
		/// <summary>
		/// Gets the hit test result.
		/// </summary>
		/// <value>
		/// The hit test result.
		/// </value>
		public RayHitTestResult HitTestResult
		{
			get => hitTestResult;
			internal set => hitTestResult = value;
		}
		/// <summary>
		/// Gets or sets whether the event has been handled.
		/// </summary>
		/// <value>
		///   <c>true</c> if handled; otherwise, <c>false</c>.
		/// </value>
		public bool Handled
		{
			get => handled;
			set => handled = value;
		}

		/// <summary>
		/// Gets the position of the mouse pointer relative to a specified element.
		/// </summary>
		/// <param name="relativeTo">The UI element used as the relative point for mouse position determination.</param>
		/// <returns>
		/// The position, relative to the relativeTo parameter. Or an empty point if this input device is not associated with a pointer.
		/// </returns>
		public Point GetPosition(IInputElement relativeTo)
		{
			return _sourceArgs.GetPosition(relativeTo);
		}

		/// <summary>
		/// Gets the position of the mouse pointer relative to the scene viewer.
		/// </summary>
		public Point GetPosition()
		{
			// Measures relative to the viewer that raised the event; with a null viewer, WPF's own
			// rules for a null element apply.
			return _sourceArgs.GetPosition(SceneViewer);
		}
	}

	/// <summary>
	/// Represents the event data for scene node mouse button events.
	/// </summary>
	/// <seealso cref="Ascend.SceneNodeMouseEventArgs" />
	public class SceneNodeMouseButtonEventArgs : SceneNodeMouseEventArgs
	{
		internal SceneNodeMouseButtonEventArgs(MouseButtonEventArgs e, SceneViewer3D viewer, ModelSceneNode source, RayHitTestResult result)
			: base(e, viewer, source, result)
		{
		}
		public SceneNodeMouseButtonEventArgs(MouseDevice mouse, int timestamp, MouseButton button) : this(new MouseButtonEventArgs(mouse, timestamp, button), null, null, null) { }
		public SceneNodeMouseButtonEventArgs(MouseDevice mouse, int timestamp, MouseButton button, StylusDevice stylusDevice) : this(new MouseButtonEventArgs(mouse, timestamp, button, stylusDevice), null, null, null) { }

		/// <summary>
		/// Gets whether the specified mouse button is pressed or released.
		/// </summary>
		/// <returns>
		/// Pressed if button is pressed, regardless of event, or if button is released due to a mouse up event.
		/// Released if button is released for a reason other than a mouse up event.
		/// </returns>
		public MouseButtonState ButtonState
		{
			// The cast works because button events are only built from MouseButtonEventArgs,
			// through either constructor.
			get { return ((MouseButtonEventArgs)_sourceArgs).ButtonState; }
		}

		/// <summary>
		/// Gets the specific button that changed state.
		/// </summary>
		/// <value>
		/// The specific button that changed state.
		/// </value>
		public MouseButton ChangedButton
		{
			get { return ((MouseButtonEventArgs)_sourceArgs).ChangedButton; }
		}
		/// <summary>
		/// Gets the number of times that the mouse button was pressed.
		/// </summary>
		/// <value>
		/// The number of times that the mouse button was pressed.
		/// </value>
		public int ClickCount
		{
			get { return ((MouseButtonEventArgs)_sourceArgs).ClickCount; }
		}
	}

	/// <summary>
	/// Represents the event data for scene node mouse wheel events.
	/// </summary>
	/// <seealso cref="Ascend.SceneNodeMouseEventArgs" />
	public class SceneNodeMouseWheelEventArgs : SceneNodeMouseEventArgs
	{
		internal SceneNodeMouseWheelEventArgs(MouseWheelEventArgs e, SceneViewer3D viewer, ModelSceneNode source, RayHitTestResult result)
			: base(e, viewer, source, result)
		{
		}
		public SceneNodeMouseWheelEventArgs(MouseDevice mouse, int timestamp, int delta) : this(new MouseWheelEventArgs(mouse, timestamp, delta), null, null, null) { }

		/// <summary>
		/// Gets the state of the wheel pointer device while the event is received.
		/// </summary>
		/// <value>
		/// The delta.
		/// </value>
		public int Delta
		{
			// The cast works because wheel events are only built from MouseWheelEventArgs.
			get { return ((MouseWheelEventArgs)_sourceArgs).Delta; }
		}
	}

	/// <summary>
	/// Represents a scene node collection.
	/// </summary>
	/// <remarks>
	/// This class subtly overrides <see cref="ObservableCollection{SceneNode}"/>
	/// to provide some minor changes in behavior, including surpressing the <c>CollectionChanged</c>
	/// event from firing when <c>Clear</c> is called.  Instead, a Remove action listing the cleared items is raised.
	/// </remarks>
	/// <seealso cref="System.Collections.ObjectModel.ObservableCollection{Ascend.SceneNode}" />
	public class SceneNodeCollection : ObservableCollection<ISceneNode>
	{
		/// <summary>
		/// Clears the items.
		/// </summary>
		protected override void ClearItems()
		{
			// Copies the items first, since after base.ClearItems they are gone and could not be
			// reported.
			List<ISceneNode> removedItems = new List<ISceneNode>(this);
			base.ClearItems();

			// Change the action performed to a Remove action, since SceneNodes don't support
			// the full lifetime of children that ObservableCollection does right now.
			base.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
				System.Collections.Specialized.NotifyCollectionChangedAction.Remove, removedItems
			));
		}

		/// <summary>
		/// Raises the <see cref="E:CollectionChanged" /> event with the provided arguments.
		/// </summary>
		/// <param name="e">Arguments of the event being raised.</param>
		protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// Reset is dropped so that listeners always receive a list of removed items; clearing
			// is instead reported by ClearItems as a Remove.
			if (e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
				base.OnCollectionChanged(e);
		}
	}
}
