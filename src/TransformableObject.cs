using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Ascend
{
    /// <summary>
    /// Provides the framework for an object that can be transformed, which includes translation, rotation, and scale.
    /// Inheritors must override the abstract TransformParent, TransformChildren, and LocalTransform properties.
    /// </summary>
    public abstract class TransformableObject : DependencyObject, ITransformable, ICloneable
    {
        #region Fields

        private TranslateTransform3D _translateTransform;
        private RotateTransform3D _rotateTransformX;
        private RotateTransform3D _rotateTransformY;
        private RotateTransform3D _rotateTransformZ;
        private ScaleTransform3D _scaleTransform;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new, empty TransformableObject.
        /// </summary>
        public TransformableObject()
            : base()
        {
            // Data must exist before SetupTransforms attaches its Transform to it.
            Data = new Model3DGroup();
            SetupTransforms();
        }

        #endregion

        #region ITransformable Members

        /// <summary>
        /// Should be overridden to return a TransformableObject that's higher on the hierarchy that lists this one as
        /// one of its TransformChildren.
        /// </summary>
        public abstract ITransformable TransformParent { get; }

        /// <summary>
        /// Should be overridden to return a collection of TransformableObjects that are lower on the hierarchy than this
        /// one, each of which lists this object as its TransformParent.
        /// </summary>
        public abstract IList<ITransformable> TransformChildren { get; }

        /// <summary>
        /// Should be overridden to return an additional Transform3D that is not reflected in the X, Y, Z or related properties.
        /// </summary>
        public abstract Transform3D LocalTransform { get; }

        /// <summary>Returns this TransformableObject's local and parents Transform3Ds as a single Transform3D.</summary>
        public virtual Transform3D GlobalTransform
        {
            get
            {
                // The local transform is applied first and the parent's global transform after it,
                // so the chain composes from child to root. The group is built anew on every get,
                // so callers get a snapshot that later pose changes do not update.
                Transform3DGroup transform = new Transform3DGroup();

                transform.Children.Add(this.LocalTransform);

                if (TransformParent == null)
                    return transform;

                // Recursion goes all the way to the root; a cycle in TransformParent would never
                // end.
                transform.Children.Add(TransformParent.GlobalTransform);
                return transform;
            }
        }

        /// <summary>Returns all objects in the path to the root of the hierarchy this object is in,
        /// starting with the parent and ending with the root.</summary>
        public IList<ITransformable> GetAncestors()
        {
            List<ITransformable> ret = new List<ITransformable>();

            if (TransformParent != null)
            {
                ret.Add(TransformParent);
                // Parent first, then its ancestors in order, so the root is always last.
                ret.AddRange(TransformParent.GetAncestors());
            }

            return ret.AsReadOnly();        // do a bit of defensive programming
        }

        /// <summary>Returns all objects below this object in the hierarchy this object is in.
        /// Every descendant occurs once, each followed by its own descendants.</summary>
        public IList<ITransformable> GetDescendants()
        {
            List<ITransformable> ret = new List<ITransformable>();

            foreach (ITransformable child in TransformChildren)
            {
                ret.Add(child);
                // Depth-first pre-order: each child is followed by its whole subtree before its
                // next sibling.
                ret.AddRange(child.GetDescendants());
            }

            return ret.AsReadOnly();
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Creates a clone of this object.
        /// </summary>
        /// <returns>A clone of this object.</returns>
        public abstract object Clone();

        /// <summary>
        /// Copies the positional properties of this TransformableObject to a clone object.
        /// </summary>
        /// <param name="clone">The clone to receive the positional properties.</param>
        protected virtual void ClonePose(TransformableObject clone)
        {
            // Copies only the nine pose values. Data, the transform objects and the hierarchy are
            // not copied.
            clone.X = this.X;
            clone.Y = this.Y;
            clone.Z = this.Z;
            clone.AngleX = this.AngleX;
            clone.AngleY = this.AngleY;
            clone.AngleZ = this.AngleZ;
            clone.ScaleX = this.ScaleX;
            clone.ScaleY = this.ScaleY;
            clone.ScaleZ = this.ScaleZ;
        }

        #endregion

        #region Data

        /// <summary>
        /// The WPF content for this object. SetupTransforms attaches the pose transforms to it, and
        /// every X, Angle and Scale setter writes through to those transforms.
        /// </summary>
        internal static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(Model3DGroup), typeof(TransformableObject));
        internal Model3DGroup Data
        {
            get { return (Model3DGroup)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        #endregion

        #region X, Y, Z Properties

        /// <summary>Gets or sets the X coordinate.</summary>
        public double X
        {
            get { return (double)GetValue(XProperty); }
            set { SetValue(XProperty, value); }
        }

        public static readonly DependencyProperty XProperty =
            DependencyProperty.Register("X", typeof(double), typeof(TransformableObject),
                new PropertyMetadata(0d, OnXChanged));
        private static void OnXChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TransformableObject t = sender as TransformableObject;
            if (t == null) return;

            // The changed callbacks write straight into the transform objects that are already
            // attached, so the model updates without the transform group being rebuilt. The null
            // check guards against a sender that is not a TransformableObject.
            t._translateTransform.OffsetX = (double)e.NewValue;
        }

        /// <summary>Gets or sets the Y coordinate.</summary>
        public double Y
        {
            get { return (double)GetValue(YProperty); }
            set { SetValue(YProperty, value); }
        }

        public static readonly DependencyProperty YProperty =
            DependencyProperty.Register("Y", typeof(double), typeof(TransformableObject),
                new PropertyMetadata(0d, OnYChanged));
        private static void OnYChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TransformableObject t = sender as TransformableObject;
            if (t == null) return;

            t._translateTransform.OffsetY = (double)e.NewValue;
        }

        /// <summary>Gets or sets the Z coordinate.</summary>
        public double Z
        {
            get { return (double)GetValue(ZProperty); }
            set { SetValue(ZProperty, value); }
        }

        public static readonly DependencyProperty ZProperty =
            DependencyProperty.Register("Z", typeof(double), typeof(TransformableObject),
                new PropertyMetadata(0d, OnZChanged));
        private static void OnZChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TransformableObject t = sender as TransformableObject;
            if (t == null) return;

            t._translateTransform.OffsetZ = (double)e.NewValue;
        }

        #endregion

        #region Angle_ Properties

        /// <summary>Gets or sets the rotation, in degrees from 0 to 360, clockwise about the positive X axis.</summary>
        public double AngleX
        {
            get { return (double)GetValue(AngleXProperty); }
            set { SetValue(AngleXProperty, value); }
        }

        public static readonly DependencyProperty AngleXProperty =
            DependencyProperty.Register("AngleX", typeof(double), typeof(TransformableObject),
                new PropertyMetadata(0d, OnAngleXChanged));
        private static void OnAngleXChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TransformableObject t = sender as TransformableObject;
            if (t == null) return;

            ((AxisAngleRotation3D)t._rotateTransformX.Rotation).Angle = (double)e.NewValue;
        }

        /// <summary>Gets or sets the rotation, in degrees from 0 to 360, clockwise about the positive Y axis.</summary>
        public double AngleY
        {
            get { return (double)GetValue(AngleYProperty); }
            set { SetValue(AngleYProperty, value); }
        }

        public static readonly DependencyProperty AngleYProperty =
            DependencyProperty.Register("AngleY", typeof(double), typeof(TransformableObject),
                new PropertyMetadata(0d, OnAngleYChanged));
        private static void OnAngleYChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TransformableObject t = sender as TransformableObject;
            if (t == null) return;

            ((AxisAngleRotation3D)t._rotateTransformY.Rotation).Angle = (double)e.NewValue;
        }

        /// <summary>Gets or sets the rotation, in degrees from 0 to 360, clockwise about the positive Z axis.</summary>
        public double AngleZ
        {
            get { return (double)GetValue(AngleZProperty); }
            set { SetValue(AngleZProperty, value); }
        }

        public static readonly DependencyProperty AngleZProperty =
            DependencyProperty.Register("AngleZ", typeof(double), typeof(TransformableObject),
                new PropertyMetadata(0d, OnAngleZChanged));
        private static void OnAngleZChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TransformableObject t = sender as TransformableObject;
            if (t == null) return;

            ((AxisAngleRotation3D)t._rotateTransformZ.Rotation).Angle = (double)e.NewValue;
        }

        #endregion

        #region Scale Properties

        /// <summary>Gets or sets the factor by which the object will be multiplied in the positive and negative X directions about the origin.</summary>
        public double ScaleX
        {
            get { return (double)GetValue(ScaleXProperty); }
            set { SetValue(ScaleXProperty, value); }
        }

        public static readonly DependencyProperty ScaleXProperty =
            DependencyProperty.Register("ScaleX", typeof(double), typeof(TransformableObject),
                new PropertyMetadata(1d, OnScaleXChanged));
        private static void OnScaleXChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TransformableObject t = sender as TransformableObject;
            if (t == null) return;

            t._scaleTransform.ScaleX = (double)e.NewValue;
        }

        /// <summary>Gets or sets the factor by which the object will be multiplied in the positive and negative Y directions about the origin.</summary>
        public double ScaleY
        {
            get { return (double)GetValue(ScaleYProperty); }
            set { SetValue(ScaleYProperty, value); }
        }

        public static readonly DependencyProperty ScaleYProperty =
            DependencyProperty.Register("ScaleY", typeof(double), typeof(TransformableObject),
                new PropertyMetadata(1d, OnScaleYChanged));
        private static void OnScaleYChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TransformableObject t = sender as TransformableObject;
            if (t == null) return;

            t._scaleTransform.ScaleY = (double)e.NewValue;
        }

        /// <summary>Gets or sets the factor by which the object will be multiplied in the positive and negative Z directions about the origin.</summary>
        public double ScaleZ
        {
            get { return (double)GetValue(ScaleZProperty); }
            set { SetValue(ScaleZProperty, value); }
        }

        public static readonly DependencyProperty ScaleZProperty =
            DependencyProperty.Register("ScaleZ", typeof(double), typeof(TransformableObject),
                new PropertyMetadata(1d, OnScaleZChanged));
        private static void OnScaleZChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TransformableObject t = sender as TransformableObject;
            if (t == null) return;

            t._scaleTransform.ScaleZ = (double)e.NewValue;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Transform3DGroup applies its children in order: scale about the origin, then rotate,
        /// then translate. This keeps scaling and rotation centred on the object's own origin
        /// before it is moved.
        /// </summary>
        private void SetupTransforms()
        {
            _translateTransform = new TranslateTransform3D();
            _scaleTransform = new ScaleTransform3D();

            Transform3DGroup rotateTransform = new Transform3DGroup();
            _rotateTransformX = new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(1, 0, 0), 0));
            _rotateTransformY = new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 1, 0), 0));
            _rotateTransformZ = new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 0, 1), 0));

            // The rotation order is Y, then Z, then X. The order matters because 3D rotations do
            // not commute, and changing it changes the resulting pose for the same three angles.
            rotateTransform.Children.Add(_rotateTransformY);
            rotateTransform.Children.Add(_rotateTransformZ);
            rotateTransform.Children.Add(_rotateTransformX);

            // Data.Transform is replaced here; anything assigned to it earlier is dropped, and the
            // pose properties drive only these instances.
            Data.Transform = new Transform3DGroup();
            ((Transform3DGroup)Data.Transform).Children.Add(_scaleTransform);
            ((Transform3DGroup)Data.Transform).Children.Add(rotateTransform);
            ((Transform3DGroup)Data.Transform).Children.Add(_translateTransform);
        }

        #endregion
    }
}
