/*
 * A scene node that holds one light in slot 1 of its Data children. An AmbientLight fills that
 * slot whenever no light is set, so the slot always exists.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Ascend
{
    public class LightSceneNode : SceneNode
    {
        public LightSceneNode()
        {
            this.Data.Children.Add(new AmbientLight());
        }
        public LightSceneNode(Light light) : this()
        {
            this.Light = light;
        }

        // ---- Properties ---- //
        private Light _light;
        public Light Light
        {
            get
            {
                return this._light;
            }
            set
            {
                if (this._light == value)
                    return;

                this._light = value;
                // Setting null puts a new default AmbientLight in the slot rather than removing
                // the child.
                this.Data.Children[1] = this._light != null ? this._light : new AmbientLight();
            }
        }

        private Color _lastColor = Colors.Transparent;


        // ---- Methods ----
        public override Object Clone()
        {
            var node = new LightSceneNode();
            // The light is cloned first, then the base properties and children are copied onto the
            // new node.
            node.Light = this.Light != null ? this.Light.Clone() : null;
            this.CloneProperties(node);
            this.CloneChildren(node);
            return node;
        }
    }
}
