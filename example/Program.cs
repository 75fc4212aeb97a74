using System;
using System.IO;
using System.Linq;

using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

using Ascend;

namespace Example
{
    /// <summary>
    /// Shows a model loaded from an .asc file beside a cube in a SceneViewer3D, with its first animation looping
    /// and the camera driven by the mouse. Clicking the model puts the clicked node's name in the title.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var scene = new Scene3D();
            scene.RenderRoot.Children.Add(new LightSceneNode(new AmbientLight(Color.FromRgb(64, 64, 64))));
            scene.RenderRoot.Children.Add(new LightSceneNode(new DirectionalLight(Colors.White, new Vector3D(-1, -1, -2))));

            string fileName = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.asc");
            var model = Loader.Load(fileName);
            if (model == null)
            {
                MessageBox.Show($"'{fileName}' could not be loaded.", "Ascend example");
                return;
            }
            scene.RenderRoot.Children.Add(model);

            var animated = model as AnimatedSceneNode;
            if (animated != null && animated.ListAnimations().Count > 0)
                animated.Play(animated.ListAnimations().First(), loop: true, fps: 2);

            scene.RenderRoot.Children.Add(new ModelSceneNode(ModelMaker.MakeCube(Colors.SteelBlue)) { Name = "Cube", X = 3.5 });

            scene.Camera.Position = new Point3D(1.5, 1, 7);
            scene.LookAt(new Point3D(1.5, 0.5, 0));

            var window = new Window() { Title = "Ascend example", Width = 800, Height = 600 };
            window.Content = new SceneViewer3D() { Scene = scene, MouseCameraControl = true };
            model.MouseDown += (sender, e) => window.Title = "Ascend example: " + e.Source.Name;

            new Application().Run(window);
        }
    }
}
