/*
 * Holds one transform as plain values: position, rotation angles about each axis and per-axis
 * scale. Every value starts at 0, scale included, and Clone copies all nine fields.
 */
using System;

namespace Ascend
{
    public class ObjectPose : ICloneable
    {
        private double _x;
        public double X { get => _x; set => _x = value; }

        private double _y;
        public double Y { get => _y; set => _y = value; }

        private double _z;
        public double Z { get => _z; set => _z = value; }

        private double _angleX;
        public double AngleX { get => _angleX; set => _angleX = value; }

        private double _angleY;
        public double AngleY { get => _angleY; set => _angleY = value; }

        private double _angleZ;
        public double AngleZ { get => _angleZ; set => _angleZ = value; }

        private double _scaleX;
        public double ScaleX { get => _scaleX; set => _scaleX = value; }

        private double _scaleY;
        public double ScaleY { get => _scaleY; set => _scaleY = value; }

        private double _scaleZ;
        public double ScaleZ { get => _scaleZ; set => _scaleZ = value; }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
