/*
 * Builds solid-colour WPF meshes with a diffuse material: a triangle, a unit cube and a UV sphere.
 * The cube and the sphere are centred on the origin with a size of 1.
 */
using System;

using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Ascend
{
    public static class ModelMaker
    {
        public static GeometryModel3D MakeTriangle(Point3D p0, Point3D p1, Point3D p2, Color color, bool doubleSided = false)
        {
            // make geometry
            var mesh = new MeshGeometry3D();
            mesh.Positions.Add(p0);
            mesh.Positions.Add(p1);
            mesh.Positions.Add(p2);
            mesh.TriangleIndices.Add(0);
            mesh.TriangleIndices.Add(1);
            mesh.TriangleIndices.Add(2);

            // The copy lists the same points in reverse order, which flips the winding. The copy
            // therefore faces the other way, and the triangle shows from both sides.
            if (doubleSided)
            {
                // flip triangle and duplicate
                mesh.Positions.Add(p2);
                mesh.Positions.Add(p1);
                mesh.Positions.Add(p0);
                mesh.TriangleIndices.Add(3);
                mesh.TriangleIndices.Add(4);
                mesh.TriangleIndices.Add(5);
            }

            // make and apply material
            var material = new DiffuseMaterial(new System.Windows.Media.SolidColorBrush(color));

            // make model
            return new GeometryModel3D(mesh, material);
        }

        /// <summary>
        /// Each face gets its own four positions, 24 in all, and two triangles, so faces share no
        /// vertices.
        /// </summary>
        public static GeometryModel3D MakeCube(Color color)
        {
            // create vertices
            Point3D[] vert = 
            {
                new Point3D(-0.5,0.5,-0.5),
                new Point3D(0.5,0.5,-0.5),
                new Point3D(0.5,0.5,0.5),
                new Point3D(-0.5,0.5,0.5),
                
                new Point3D(-0.5,-0.5,-0.5),
                new Point3D(0.5,-0.5,-0.5),
                new Point3D(0.5,-0.5,0.5),
                new Point3D(-0.5,-0.5,0.5)
            };

            // degfine faces
            var mesh = new MeshGeometry3D();
            // Each group of four is one face's corner indices into vert, in winding order.
            int[] faceVert = { 
				                // Top
				                3, 2, 1, 0,

								// Bottom
								6, 7, 4, 5,
								
								// Right
								7, 6, 2, 3,
								
								// Left
								5, 4, 0, 1,
								
								// Back
								4, 7, 3, 0,
								
								// Front
								6, 5, 1, 2
							};

            // add faces to mesh
            for (int i = 0; i < 6; i++)
            {
                // get 4 vertices of face
                int[] iFace = { faceVert[i * 4], faceVert[i * 4 + 1], faceVert[i * 4 + 2], faceVert[i * 4 + 3] };

                // save start of vertex indices for this face
                int start = mesh.Positions.Count;

                // add vertices for new face
                foreach (int vertIndex in iFace)
                {
                    mesh.Positions.Add(vert[vertIndex]);
                }

                // define triangles in terms of indices in face
                mesh.TriangleIndices.Add(start);
                // The quad splits along its start+2 to start diagonal. For the first face (start
                // 0) this gives triangles 0,1,2 and 2,3,0.
                mesh.TriangleIndices.Add(start + 1);
                mesh.TriangleIndices.Add(start + 2);
                mesh.TriangleIndices.Add(start + 2);
                mesh.TriangleIndices.Add(start + 3);
                mesh.TriangleIndices.Add(start);
            }

            // make and apply material
            var material = new DiffuseMaterial(new System.Windows.Media.SolidColorBrush(color));

            // make model
            return new GeometryModel3D(mesh, material);
        }

        /// <summary>
        /// Index 0 is the top pole. Rings v = 1 to V-1 follow, each holding H vertices, and the
        /// bottom pole comes last at index H*(V-1)+1. With 16 by 8 that index is 16*7+1 = 113, for
        /// 114 positions in all.
        /// </summary>
        public static GeometryModel3D MakeSphere(int horizontalSegments, int verticalSegments, Color color)
        {
            var mesh = new MeshGeometry3D();

            // start and delta calculations
            double start = Math.PI / 2;
            double vertDelta = Math.PI / verticalSegments;
            double horzDelta = (2 * Math.PI) / horizontalSegments;

            // in the middle of the top and bottom caps is a single point,
            //    the middle horizontal ring loops around back to the start
            int numCapVertices = horizontalSegments * (verticalSegments - 1) + 1;

            // left cap
            mesh.Positions.Add(new Point3D(0, 0.5, 0));

            // middle vertical rings
            for (int v = 1; v < verticalSegments; v++)
            {
                // calculate ring "size" and height
                double vAngle = start - v * vertDelta;
                // vAngle runs from π/2 down toward -π/2. For example, with V = 8, ring 4 has
                // vAngle 0, so it lies at height 0 with radius 0.5.
                double vHeight = 0.5 * Math.Sin(vAngle);
                double vSize = 0.5 * Math.Cos(vAngle);

                // create horizontal ring
                for (int h = 0; h < horizontalSegments; h++)
                {
                    double hAngle = h * horzDelta;
                    mesh.Positions.Add(new Point3D(vSize * Math.Cos(hAngle), vHeight, vSize * Math.Sin(hAngle)));

                    // 0--1
                    // |\ |
                    // | \|
                    // 2--3
                    int i01 = 1 + (v - 1) * horizontalSegments + h;
                    // The last vertex of a ring links back to the ring's first vertex rather than
                    // to the next ring. i11 and i12 are the matching vertices one ring lower; they
                    // may be indexed before they are added.
                    int i02 = h == horizontalSegments - 1 ? i01 - (horizontalSegments - 1) : i01 + 1;
                    int i11 = i01 + horizontalSegments;
                    int i12 = i02 + horizontalSegments;

                    // body
                    if (v < verticalSegments - 1)
                    {
                        // Quads are built only when a lower ring exists; the last ring is joined
                        // to the bottom pole instead.
                        mesh.TriangleIndices.Add(i01);
                        mesh.TriangleIndices.Add(i02);
                        mesh.TriangleIndices.Add(i12);
                        mesh.TriangleIndices.Add(i12);
                        mesh.TriangleIndices.Add(i11);
                        mesh.TriangleIndices.Add(i01);
                    }

                    // left cap
                    if (v == 1)
                    {
                        // The first ring fans to the top pole at index 0.
                        mesh.TriangleIndices.Add(0);
                        mesh.TriangleIndices.Add(i02);
                        mesh.TriangleIndices.Add(i01);
                    }

                    // right cap
                    if (v == verticalSegments - 1)
                    {
                        mesh.TriangleIndices.Add(i01);
                        mesh.TriangleIndices.Add(i02);
                        mesh.TriangleIndices.Add(numCapVertices);
                    }
                }
            }

            // right cap
            mesh.Positions.Add(new Point3D(0, -0.5, 0));

            // make and apply material
            var material = new DiffuseMaterial(new System.Windows.Media.SolidColorBrush(color));

            // make model
            return new GeometryModel3D(mesh, material);
        }
        public static GeometryModel3D MakeSphere(Color color)
        {
            return ModelMaker.MakeSphere(16, 8, color);
        }


        private static double ToDegrees(double radians)
        {
            return radians * 180.0 / Math.PI;
        }
        private static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0; 
        }
    }
}
