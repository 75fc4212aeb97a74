/*
 * Holds the root node and the camera of a 3D scene as WPF dependency properties. It also aims the
 * camera at a point or at a node's world position.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Ascend
{
    public class Scene3D : DependencyObject
    {
        public Scene3D()
        {
            // default components
            this.RenderRoot = new ModelSceneNode();
            this.RenderRoot.Name = "__root__";
            // The default camera sits at z = 1, looks down -Z with +Y up, and has a 70 degree
            // field of view.
            this.Camera = new PerspectiveCamera(new Point3D(0, 0, 1), new Vector3D(0, 0, -1), new Vector3D(0, 1, 0), 70);
        }


        public static readonly DependencyProperty RenderRootProperty = DependencyProperty.Register("RenderRoot", typeof(ModelSceneNode), typeof(Scene3D));
        public ModelSceneNode RenderRoot
        {
            get
            {
                return (ModelSceneNode)GetValue(RenderRootProperty);
            }
            private set
            {
                SetValue(RenderRootProperty, value);
            }
        }

        public static readonly DependencyProperty CameraProperty = DependencyProperty.Register("Camera", typeof(ProjectionCamera), typeof(Scene3D));
        public ProjectionCamera Camera
        {
            get
            {
                return (ProjectionCamera)GetValue(CameraProperty);
            }
            set
            {
                SetValue(CameraProperty, value);
            }
        }

        public void LookAt(Point3D point)
        {
            if (this.Camera != null)
            {
                // The new direction runs from the camera to the point.
                this.Camera.LookDirection = point - this.Camera.Position;
                // The up vector keeps only its Y part, dropping any X and Z tilt.
                this.Camera.UpDirection = new Vector3D(0, this.Camera.UpDirection.Y, 0);
            }
        }
        public void LookAt(ITransformable target)
        {
            // Mapping the local origin through GlobalTransform gives the target's position in
            // world space.
            this.LookAt(target.GlobalTransform.Transform(new Point3D(0, 0, 0)));
        }
    }
}
