using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Media.Imaging;

namespace Ascend
{
	/// <summary>
	/// The <see cref="Loader"/> class is responsible for loading Ascend models from their serialized format.
	/// </summary>
	/// <seealso cref="Ascend.SceneNode" />
	/// <seealso cref="Ascend.Armature" />
	/// <seealso cref="Ascend.Bone" />
	public static class Loader
	{
		/// <summary>
		/// The conversion rate for radians to degrees.
		/// </summary>
		private const double RAD_TO_DEG = 180.0 / Math.PI;

		/// <summary>
		/// The working directory for the model being loaded.
		/// </summary>
		private static string WorkingDirectory;

		/// <summary>
		/// The 'aliases' of model vertices.
		/// </summary>
		/// <remarks>
		/// This is necessary for model rigging, since vertex indexes to be referenced before all vertices have been defined
		/// within the data.
		/// </remarks>
		private static List<List<int>> VertexAliases;

		/// <summary>
		/// Loads a model from the specified file.
		/// </summary>
		/// <param name="filename">The filename.</param>
		/// <returns>The loaded model, or null if an error occurred.</returns>
		public static ModelSceneNode Load(string filename)
		{
			if (!File.Exists(filename))
				return null;

			if (Path.GetExtension(filename).ToLower() != ".asc")
				return null;

			// Kept in a static field for texture lookups during this load, so concurrent loads
			// would interfere.
			WorkingDirectory = Path.GetDirectoryName(filename);

			ModelSceneNode node = null;

			try {
				XDocument doc = XDocument.Load(filename);
				// The model root is the first child node of the Ascend element; a missing element
				// or a non-element first node throws and is caught below.
				node = ReadSceneNode((XElement)doc.Element("Ascend").FirstNode);
			}
			catch (Exception) {
				// Any parse or format error, including a missing required attribute or element,
				// makes Load return null instead of throwing.
				return null; // if something goes wrong, then the file is considered invalid
			}

			return node;
		}

		/// <summary>
		/// Reads a <see cref="ModelSceneNode"/>.
		/// </summary>
		/// <param name="xml">The XML containing the scene node data.</param>
		/// <returns>A scene node.</returns>
		/// <exception cref="System.IO.InvalidDataException">Model file does not contain a valid SceneNode.</exception>
		private static ModelSceneNode ReadSceneNode(XElement xml)
		{
			ModelSceneNode node = null;

			switch (xml.Name.LocalName) {
				case "ModelSceneNode":
					node = new ModelSceneNode();
					break;
				case "AnimatedSceneNode":
					node = new AnimatedSceneNode();
					break;
				default:
					throw new InvalidDataException("Model file does not contain a valid SceneNode.");
			}

			node.Name = xml.Attribute("Name").Value;

			ReadTransform(node, xml);
			// Geometry must be read before the armature, because bone influences look up the
			// vertex aliases built while the faces are read.
			ReadGeometry(node, xml);
			// The material is set on the model created by ReadGeometry, so this has to come after
			// it.
			ReadMaterial(node, xml);

			// if this is an animated scene node, read animation
			if (node is AnimatedSceneNode) {
				ReadSceneNodeAnimationFrames((AnimatedSceneNode)node, xml);
				ReadArmature((AnimatedSceneNode)node, xml);
				ReadAnimationDefinitions((AnimatedSceneNode)node, xml);
			}

			// read child nodes
			foreach (XElement childElement in xml.Element("Children").Elements())
				node.Children.Add(ReadSceneNode(childElement));

			return node;
		}

		/// <summary>
		/// Reads a node's transformation data.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <param name="xml">The XML.</param>
		private static void ReadTransform(ITransformable node, XElement xml)
		{
			ObjectPose pose = ReadObjectPose(xml);

			node.X = pose.X;
			node.Y = pose.Y;
			node.Z = pose.Z;

			node.AngleX = pose.AngleX;
			node.AngleY = pose.AngleY;
			node.AngleZ = pose.AngleZ;

			node.ScaleX = pose.ScaleX;
			node.ScaleY = pose.ScaleY;
			node.ScaleZ = pose.ScaleZ;
		}

		/// <summary>
		/// Reads a <see cref="Bone"/>'s rest pose.
		/// </summary>
		/// <param name="bone">The bone.</param>
		/// <param name="xml">The XML.</param>
		private static void ReadRestTransform(Bone bone, XElement xml)
		{
			ObjectPose pose = ReadObjectPose(xml);

			bone.RestX = pose.X;
			bone.RestY = pose.Y;
			bone.RestZ = pose.Z;

			bone.RestAngleX = pose.AngleX;
			bone.RestAngleY = pose.AngleY;
			bone.RestAngleZ = pose.AngleZ;

			bone.RestScaleX = pose.ScaleX;
			bone.RestScaleY = pose.ScaleY;
			bone.RestScaleZ = pose.ScaleZ;
		}

		/// <summary>
		/// Reads pose data.
		/// </summary>
		/// <param name="xml">The XML.</param>
		/// <returns>The pose data.</returns>
		private static ObjectPose ReadObjectPose(XElement xml)
		{
			// Values are separated by whitespace and parsed with the invariant culture; each
			// attribute needs at least three numbers, or the indexing below throws.
			double[] pos = xml.Attribute("Position").Value.Split().Select(val => double.Parse(val, CultureInfo.InvariantCulture)).ToArray();
			double[] rot = xml.Attribute("Rotation").Value.Split().Select(val => double.Parse(val, CultureInfo.InvariantCulture)).ToArray();
			double[] scale = xml.Attribute("Scale").Value.Split().Select(val => double.Parse(val, CultureInfo.InvariantCulture)).ToArray();

			return new ObjectPose() {
				X = pos[0],
				Y = pos[1],
				Z = pos[2],

				AngleX = rot[0] * RAD_TO_DEG,
				AngleY = rot[1] * RAD_TO_DEG,
				AngleZ = rot[2] * RAD_TO_DEG,

				ScaleX = scale[0],
				ScaleY = scale[1],
				ScaleZ = scale[2]
			};
		}

		/// <summary>
		/// Reads a <see cref="ModelSceneNode"/>'s material.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <param name="xml">The XML.</param>
		private static void ReadMaterial(ModelSceneNode node, XElement xml)
		{
			if (xml.Attribute("Texture") != null) {
				// Texture paths are relative to the folder of the .asc file; the Uri needs the full path.
				string textureFileName = Path.Combine(WorkingDirectory, xml.Attribute("Texture").Value);
				if (File.Exists(textureFileName)) {
					node.Model.Material = new DiffuseMaterial(new ImageBrush(new BitmapImage(new Uri(Path.GetFullPath(textureFileName)))) {
						TileMode = TileMode.Tile,
						ViewportUnits = BrushMappingMode.Absolute
					});
					return;
				}
			}

			// Reached when there is no texture or its file is missing; needs four scRGB
			// components, read as red, green, blue, alpha.
			float[] color = xml.Attribute("Color").Value.Split().Select(val => float.Parse(val, CultureInfo.InvariantCulture)).ToArray();

			node.Model.Material = new DiffuseMaterial(new SolidColorBrush(new Color() {
				ScR = color[0],
				ScG = color[1],
				ScB = color[2],
				ScA = color[3]
			}));
		}

		/// <summary>
		/// Reads a <see cref="ModelSceneNode"/>'s geometry.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <param name="xml">The XML.</param>
		private static void ReadGeometry(ModelSceneNode node, XElement xml)
		{
			var vertices = ReadVertices(xml);
			var geometry = new MeshGeometry3D();

			var faces = xml.Element("Faces");
			foreach (var face in faces.Elements("Face")) {
				// each face maintains its own triangle indices
				int offset = geometry.Positions.Count();

				foreach (var faceVertex in face.Elements("FaceVertex")) {
					// read the vertex index and add it to the list of previous vertex indices
					int vertexIndex = int.Parse(faceVertex.Attribute("Index").Value);
					// Records which mesh positions were made from this source vertex; a vertex
					// shared by several faces is duplicated per face, so one source index can map
					// to many positions, and bone influences use this list to reach every copy.
					VertexAliases[vertexIndex].Add(geometry.Positions.Count());

					// add the actual vertex
					geometry.Positions.Add(vertices[vertexIndex]);

					// add normal and texcoord data if they exist
					if (faceVertex.Attribute("Normal") != null) {
						double[] normal = faceVertex.Attribute("Normal").Value.Split().Select(val => double.Parse(val, CultureInfo.InvariantCulture)).ToArray();
						geometry.Normals.Add(new Vector3D(normal[0], normal[1], normal[2]));
					}

					if (faceVertex.Attribute("UV") != null) {
						double[] texcoords = faceVertex.Attribute("UV").Value.Split().Select(val => double.Parse(val, CultureInfo.InvariantCulture)).ToArray();
						geometry.TextureCoordinates.Add(new Point(texcoords[0], texcoords[1]));
					}
				}

				// A three-element face is one triangle; any other count is taken as a quad split
				// into triangles 0-1-2 and 2-3-0. This counts every child element, so a
				// non-FaceVertex child changes the choice, and faces with more than four vertices
				// only get their first four used.
				int[] faceIndices = face.Elements().Count() == 3 ?
					new[] { 0, 1, 2 } : new[] { 0, 1, 2, 2, 3, 0 };

				foreach (int vertexIndex in faceIndices)
					geometry.TriangleIndices.Add(offset + vertexIndex);
			}

			node.Model = new GeometryModel3D() {
				Geometry = geometry
			};
		}

		/// <summary>
		/// Reads a mesh's vertices.
		/// </summary>
		/// <param name="xml">The XML.</param>
		/// <returns></returns>
		private static List<Point3D> ReadVertices(XElement xml)
		{
			var vertices = new List<Point3D>();
			var vertexElements = xml.Element("Vertices");

			foreach (var vertex in vertexElements.Elements("Vertex")) {
				vertices.Add(new Point3D(
					double.Parse(vertex.Attribute("X").Value, CultureInfo.InvariantCulture),
					double.Parse(vertex.Attribute("Y").Value, CultureInfo.InvariantCulture),
					double.Parse(vertex.Attribute("Z").Value, CultureInfo.InvariantCulture)
				));
			}

			// initialize vertex aliases
			VertexAliases = new List<List<int>>();
			for (int i = 0; i < vertices.Count; i++)
				VertexAliases.Add(new List<int>());

			return vertices;
		}

		/// <summary>
		/// Reads animation frames for a <see cref="ModelSceneNode"/>.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <param name="xml">The XML.</param>
		private static void ReadSceneNodeAnimationFrames(AnimatedSceneNode node, XElement xml)
		{
			if (xml.Element("Frames") == null)
				return;

			foreach (var frame in xml.Element("Frames").Elements("Frame")) {
				node.AnimationFrames.Add(new AnimationFrame() {
					ModelPose = ReadObjectPose(frame)
				});
			}
		}

		/// <summary>
		/// Reads animation frames for an <see cref="Armature"/>.
		/// </summary>
		/// <param name="arm">The armature.</param>
		/// <param name="xml">The XML.</param>
		private static void ReadArmatureAnimationFrames(Armature arm, XElement xml)
		{
			if (xml.Element("Frames") == null)
				return;

			int frameNumber = 0;

			foreach (var frame in xml.Element("Frames").Elements("Frame")) {
				// store the armature pose
				if (!SkinHasFrame(arm.Skin, frameNumber)) {
					arm.Skin.AnimationFrames.Add(new AnimationFrame());
				}

				// Frames are matched by position: the nth Frame element fills the nth skin frame,
				// and a frame is created only when the armature or a bone has more frames than
				// exist so far.
				arm.Skin.AnimationFrames[frameNumber].ArmaturePose = ReadObjectPose(frame);

				frameNumber++;
			}
		}

		/// <summary>
		/// Reads animation frames for a <see cref="Bone"/>.
		/// </summary>
		/// <param name="bone">The bone.</param>
		/// <param name="arm">The parent armature.</param>
		/// <param name="xml">The XML.</param>
		private static void ReadBoneAnimationFrames(Bone bone, Armature arm, XElement xml)
		{
			if (xml.Element("Frames") == null)
				return;

			int frameNumber = 0;

			foreach (var frame in xml.Element("Frames").Elements("Frame")) {
				// store the bone pose
				if (!SkinHasFrame(arm.Skin, frameNumber)) {
					arm.Skin.AnimationFrames.Add(new AnimationFrame());
				}

				// Bone poses are appended in the order bones are read, depth first from the root,
				// so a pose's index within a frame follows that traversal.
				arm.Skin.AnimationFrames[frameNumber].BonePoses.Add(ReadObjectPose(frame));

				frameNumber++;
			}
		}

		/// <summary>
		/// Determines whether the model already has storage for a particular frame.
		/// </summary>
		/// <param name="skin">The parent skin.</param>
		/// <param name="frameNumber">The frame number.</param>
		/// <returns>True if the specified frame exists; otherwise, false.</returns>
		private static bool SkinHasFrame(AnimatedSceneNode skin, int frameNumber)
		{
			return frameNumber < skin.AnimationFrames.Count();
		}

		/// <summary>
		/// Reads animation definitions.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <param name="xml">The XML.</param>
		private static void ReadAnimationDefinitions(AnimatedSceneNode node, XElement xml)
		{
			if (xml.Element("Animations") == null)
				return;

			foreach (var anim in xml.Element("Animations").Elements("Animation")) {
				node.DefineAnimation(
					anim.Attribute("Name").Value,
					new FrameInterval(
						int.Parse(anim.Attribute("FrameStart").Value),
						int.Parse(anim.Attribute("FrameEnd").Value)
					)
				);
			}
		}

		/// <summary>
		/// Reads the the armature data.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <param name="xml">The XML.</param>
		private static void ReadArmature(AnimatedSceneNode node, XElement xml)
		{
			if (xml.Element("Armature") == null)
				return;

			var armatureElement = xml.Element("Armature");
			node.Armature = new Armature();

			node.Armature.Name = armatureElement.Attribute("Name").Value;
			ReadTransform(node.Armature, armatureElement);
			ReadArmatureAnimationFrames(node.Armature, armatureElement);

			if (armatureElement.Element("Bone") != null)
				node.Armature.RootBone = ReadBone(node.Armature, armatureElement.Element("Bone"));
		}

		/// <summary>
		/// Reads a a bone.
		/// </summary>
		/// <param name="arm">The armature.</param>
		/// <param name="xml">The XML.</param>
		/// <returns>The bone.</returns>
		private static Bone ReadBone(Armature arm, XElement xml)
		{
			var bone = new Bone();
			bone.Name = xml.Attribute("Name").Value;

			ReadRestTransform(bone, xml);
			// The rest pose is applied straight away, so the bone begins at rest before any frames
			// are used.
			bone.Rest();

			ReadBoneInfluences(bone, xml);
			ReadBoneAnimationFrames(bone, arm, xml);

			// read child bones and attachments
			foreach (var child in xml.Element("Children").Elements()) {
				if (child.Name == "Bone")
					bone.Children.Add(ReadBone(arm, child));
				else {
					// an attachment reads its own vertices; later bones still name the skin's
					var skinAliases = VertexAliases;
					bone.RigidAttachments.Add(ReadSceneNode(child));
					VertexAliases = skinAliases;
				}
			}

			return bone;
		}

		/// <summary>
		/// Reads a <see cref="Bone"/>'s influences.
		/// </summary>
		/// <param name="bone">The bone.</param>
		/// <param name="xml">The XML.</param>
		private static void ReadBoneInfluences(Bone bone, XElement xml)
		{
			var influences = xml.Element("Influences");
			// An Influences element is required on every bone; Vertex is an index into the source
			// vertex list.
			foreach (var infl in influences.Elements("Influence")) {
				var inf = new VertexInfluence() {
					Weight = double.Parse(infl.Attribute("Weight").Value, CultureInfo.InvariantCulture),
					Vertices = VertexAliases[int.Parse(infl.Attribute("Vertex").Value)]
				};

				bone.VertexInfluences.Add(inf);
			}
		}

	}
}
