// Stand-in for Managed DirectX 1.1, D3DX mesh part (namespace Microsoft.DirectX.Direct3D: Mesh,
// frame hierarchy loading, skinning types), written for this project from what the game calls.
// It reads DirectX text .x files ("xof 0303txt") for their frames, transform matrices, vertex
// and face counts and materials. It keeps no geometry and draws nothing, reads no binary or
// compressed .x files, no skin weights and no animation sets: SkinInformation is never made and
// the animation controller, made only for a file with an AnimationSet block, does nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Microsoft.DirectX.Direct3D
{
    [Flags]
    public enum MeshFlags { OptimizeVertexCache = 0x4, SystemMemory = 0x100, Managed = 0x200 }

    public struct MeshOptions
    {
        public MeshFlags Value { get; set; }
    }

    public class IndexBuffer : IDisposable
    {
        public void Dispose() { }
    }

    /// <summary>A mesh reduced to its counts, vertex format and creation options.</summary>
    public class Mesh : IDisposable
    {
        private Mesh(int numberVertices, int numberFaces, MeshFlags options, VertexFormats vertexFormat, Device device)
        {
            NumberVertices = numberVertices;
            NumberFaces = numberFaces;
            Options = new MeshOptions { Value = options };
            VertexFormat = vertexFormat;
            Device = device;
        }

        public int NumberVertices { get; private set; }
        public int NumberFaces { get; private set; }
        public MeshOptions Options { get; private set; }
        public VertexFormats VertexFormat { get; private set; }
        public Device Device { get; private set; }

        public IndexBuffer IndexBuffer { get { return new IndexBuffer(); } }

        public Mesh Clone(MeshFlags options, VertexFormats vertexFormat, Device device)
        {
            return new Mesh(NumberVertices, NumberFaces, options, vertexFormat, device);
        }

        /// <summary>Would recompute vertex normals; there are no vertices to change.</summary>
        public void ComputeNormals() { }

        public void DrawSubset(int attributeId) { }

        public void Dispose() { }

        /// <summary>
        /// Loads every Mesh block of a text .x file as one mesh. Returns one material per Material
        /// block in the file, in file order. A missing file or another header throws.
        /// </summary>
        public static Mesh FromFile(string filename, MeshFlags options, Device device, out ExtendedMaterial[] materials)
        {
            List<XNode> top = XFile.Read(filename);
            List<XNode> meshes = new List<XNode>();
            List<XNode> materialNodes = new List<XNode>();
            foreach (XNode node in top)
            {
                node.Collect("Mesh", meshes);
                node.Collect("Material", materialNodes);
            }
            if (meshes.Count == 0)
                throw new InvalidDataException("No Mesh block in " + filename);

            materials = ReadMaterials(materialNodes);
            return FromNodes(meshes, options, device);
        }

        /// <summary>
        /// Builds the frame tree of a text .x file through the allocator: one CreateFrame per Frame
        /// block (nested frames become children, later ones at the same level siblings) and one
        /// CreateMeshContainer per Mesh block inside a frame, chained through NextContainer.
        /// </summary>
        public static AnimationRootFrame LoadHierarchyFromFile(string filename, MeshFlags options, Device device,
            AllocateHierarchy allocator, LoadUserData userDataLoader)
        {
            Frame first = null, last = null;
            List<XNode> top = XFile.Read(filename);
            foreach (XNode node in top)
            {
                if (node.Type != "Frame")
                    continue;
                Frame frame = LoadFrame(node, options, device, allocator);
                if (first == null)
                    first = frame;
                else
                    last.FrameSibling = frame;
                last = frame;
            }
            if (first == null)
                throw new InvalidDataException("No Frame block in " + filename);

            // As in D3DX, a file without animation data gives no controller.
            return new AnimationRootFrame(first, top.Exists(n => n.Type == "AnimationSet") ? new AnimationController() : null);
        }

        private static Frame LoadFrame(XNode node, MeshFlags options, Device device, AllocateHierarchy allocator)
        {
            Frame frame = allocator.CreateFrame(node.Name ?? "");
            Frame lastChild = null;
            MeshContainer lastContainer = null;

            foreach (XNode child in node.Children)
            {
                if (child.Type == "FrameTransformMatrix")
                {
                    frame.TransformationMatrix = ReadMatrix(child);
                }
                else if (child.Type == "Frame")
                {
                    Frame childFrame = LoadFrame(child, options, device, allocator);
                    if (lastChild == null)
                        frame.FrameFirstChild = childFrame;
                    else
                        lastChild.FrameSibling = childFrame;
                    lastChild = childFrame;
                }
                else if (child.Type == "Mesh")
                {
                    List<XNode> materialNodes = new List<XNode>();
                    child.Collect("Material", materialNodes);

                    MeshData data = new MeshData();
                    data.Mesh = FromNodes(new List<XNode> { child }, options, device);

                    // Adjacency: three neighbour faces per face, -1 meaning none (none computed).
                    int[] adjacency = new int[3 * data.Mesh.NumberFaces];
                    for (int i = 0; i < adjacency.Length; i++)
                        adjacency[i] = -1;

                    MeshContainer container = allocator.CreateMeshContainer(child.Name ?? "", data,
                        ReadMaterials(materialNodes), new EffectInstance[0], new GraphicsStream(adjacency), null);
                    if (lastContainer == null)
                        frame.MeshContainer = container;
                    else
                        lastContainer.NextContainer = container;
                    lastContainer = container;
                }
            }
            return frame;
        }

        /// <summary>
        /// Counts vertices and faces of the given Mesh blocks. The format is Position, plus Normal
        /// or Texture1 when a MeshNormals or MeshTextureCoords block is present.
        /// </summary>
        private static Mesh FromNodes(List<XNode> meshes, MeshFlags options, Device device)
        {
            int vertices = 0, faces = 0;
            VertexFormats format = VertexFormats.Position;
            foreach (XNode mesh in meshes)
            {
                int count = (int)mesh.Number(0);
                vertices += count;
                faces += (int)mesh.Number(1 + 3 * count);
                foreach (XNode child in mesh.Children)
                {
                    if (child.Type == "MeshNormals")
                        format |= VertexFormats.Normal;
                    else if (child.Type == "MeshTextureCoords")
                        format |= VertexFormats.Texture1;
                }
            }
            return new Mesh(vertices, faces, options, format, device);
        }

        /// <summary>
        /// Material block: faceColor (r;g;b;a), power, specular (r;g;b), emissive (r;g;b), then an
        /// optional TextureFilename block.
        /// </summary>
        private static ExtendedMaterial[] ReadMaterials(List<XNode> nodes)
        {
            ExtendedMaterial[] result = new ExtendedMaterial[nodes.Count];
            for (int i = 0; i < nodes.Count; i++)
            {
                XNode node = nodes[i];
                Material material = new Material();
                material.DiffuseColor = new ColorValue(node.Number(0), node.Number(1), node.Number(2), node.Number(3));
                material.Power = node.Number(4);
                material.SpecularColor = new ColorValue(node.Number(5), node.Number(6), node.Number(7));
                material.EmissiveColor = new ColorValue(node.Number(8), node.Number(9), node.Number(10));
                result[i].Material3D = material;

                foreach (XNode child in node.Children)
                {
                    if (child.Type == "TextureFilename")
                    {
                        result[i].TextureFilename = child.FirstString();
                        break;
                    }
                }
            }
            return result;
        }

        private static Matrix ReadMatrix(XNode node)
        {
            Matrix m;
            m.M11 = node.Number(0); m.M12 = node.Number(1); m.M13 = node.Number(2); m.M14 = node.Number(3);
            m.M21 = node.Number(4); m.M22 = node.Number(5); m.M23 = node.Number(6); m.M24 = node.Number(7);
            m.M31 = node.Number(8); m.M32 = node.Number(9); m.M33 = node.Number(10); m.M34 = node.Number(11);
            m.M41 = node.Number(12); m.M42 = node.Number(13); m.M43 = node.Number(14); m.M44 = node.Number(15);
            return m;
        }
    }

    /// <summary>One block of a text .x file: "Type [Name] { values and nested blocks }".</summary>
    internal sealed class XNode
    {
        public string Type;
        public string Name;
        public readonly List<XToken> Values = new List<XToken>();
        public readonly List<XNode> Children = new List<XNode>();

        public float Number(int index)
        {
            float value;
            if (index >= Values.Count || Values[index].IsString
                || !float.TryParse(Values[index].Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                throw new InvalidDataException("Expected a number at position " + index + " of block " + Type + " " + Name);
            }
            return value;
        }

        public string FirstString()
        {
            foreach (XToken token in Values)
            {
                if (token.IsString)
                    return token.Text;
            }
            return null;
        }

        /// <summary>Adds this block and all nested blocks of the given type, in file order.</summary>
        public void Collect(string type, List<XNode> into)
        {
            if (Type == type)
                into.Add(this);
            foreach (XNode child in Children)
                child.Collect(type, into);
        }
    }

    internal struct XToken
    {
        public string Text;
        public bool IsString;
        /// <summary>A ',' or ';' stood between the previous token and this one.</summary>
        public bool AfterSeparator;
    }

    /// <summary>
    /// Reader for text .x files. Tokens are words (names, numbers), quoted strings, '{' and '}';
    /// ',' and ';' only separate, and "//" and "#" start comments.
    /// </summary>
    internal sealed class XFile
    {
        private readonly string text;
        private int pos;

        private XFile(string text)
        {
            this.text = text;
        }

        /// <summary>Returns the top-level blocks; template declarations are left out.</summary>
        public static List<XNode> Read(string path)
        {
            string body;
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            using (StreamReader reader = new StreamReader(stream))
            {
                string header = reader.ReadLine();
                if (header == null || !header.StartsWith("xof 0303txt", StringComparison.Ordinal))
                    throw new InvalidDataException(path + " is not a text .x file (xof 0303txt)");
                body = reader.ReadToEnd();
            }

            XNode root = new XNode();
            new XFile(body).ReadContent(root, true);
            root.Children.RemoveAll(n => n.Type == "template");
            return root.Children;
        }

        /// <summary>Reads values and nested blocks into node up to its closing '}' (or the end).</summary>
        private void ReadContent(XNode node, bool topLevel)
        {
            XToken token;
            char kind;
            bool separated;
            while ((kind = Next(out token, out separated)) != '\0')
            {
                if (kind == '}')
                {
                    if (topLevel)
                        throw new InvalidDataException("Unexpected '}' in .x file");
                    return;
                }
                if (kind == '{')
                {
                    XNode child = new XNode();
                    TakeHeader(node, child, separated);
                    ReadContent(child, false);
                    node.Children.Add(child);
                }
                else
                {
                    node.Values.Add(token);
                }
            }
            if (!topLevel)
                throw new InvalidDataException("Missing '}' in .x file");
        }

        /// <summary>
        /// Moves the "Type" or "Type Name" words written just before a '{' from the parent's
        /// values to the child. A block without them (a reference like "{ Mat0 }") has no type.
        /// </summary>
        private static void TakeHeader(XNode parent, XNode child, bool separatedFromBrace)
        {
            List<XToken> v = parent.Values;
            int n = v.Count;
            if (separatedFromBrace || n == 0 || v[n - 1].IsString)
                return;
            if (n >= 2 && IsIdentifier(v[n - 2]) && !v[n - 1].AfterSeparator)
            {
                child.Type = v[n - 2].Text;
                child.Name = v[n - 1].Text;
                v.RemoveRange(n - 2, 2);
            }
            else if (IsIdentifier(v[n - 1]))
            {
                child.Type = v[n - 1].Text;
                v.RemoveAt(n - 1);
            }
        }

        private static bool IsIdentifier(XToken token)
        {
            return !token.IsString && token.Text.Length > 0 && (char.IsLetter(token.Text[0]) || token.Text[0] == '_');
        }

        /// <summary>Returns '{', '}', 'w' (word), '"' (string) or '\0' at the end.</summary>
        private char Next(out XToken token, out bool separated)
        {
            token = new XToken();
            separated = false;
            while (pos < text.Length)
            {
                char c = text[pos];
                if (c == ',' || c == ';')
                {
                    separated = true;
                    pos++;
                }
                else if (c == '#' || (c == '/' && pos + 1 < text.Length && text[pos + 1] == '/'))
                {
                    while (pos < text.Length && text[pos] != '\n')
                        pos++;
                }
                else if (char.IsWhiteSpace(c))
                {
                    pos++;
                }
                else
                {
                    break;
                }
            }
            if (pos >= text.Length)
                return '\0';

            token.AfterSeparator = separated;
            char first = text[pos];
            if (first == '{' || first == '}')
            {
                pos++;
                return first;
            }
            if (first == '"')
            {
                int end = text.IndexOf('"', pos + 1);
                if (end < 0)
                    throw new InvalidDataException("Unterminated string in .x file");
                token.Text = text.Substring(pos + 1, end - pos - 1);
                token.IsString = true;
                pos = end + 1;
                return '"';
            }
            int start = pos;
            while (pos < text.Length && !char.IsWhiteSpace(text[pos]) && "{},;\"".IndexOf(text[pos]) < 0)
                pos++;
            token.Text = text.Substring(start, pos - start);
            return 'w';
        }
    }

    /// <summary>A node of the frame tree with its local transform and attached meshes.</summary>
    public class Frame
    {
        public string Name { get; set; }
        public Matrix TransformationMatrix { get; set; } = Matrix.Identity;
        public Frame FrameFirstChild { get; set; }
        public Frame FrameSibling { get; set; }
        public MeshContainer MeshContainer { get; set; }

        /// <summary>Searches root, its siblings and all their descendants for a frame by name.</summary>
        public static Frame Find(Frame root, string name)
        {
            for (Frame frame = root; frame != null; frame = frame.FrameSibling)
            {
                if (frame.Name == name)
                    return frame;
                Frame found = Find(frame.FrameFirstChild, name);
                if (found != null)
                    return found;
            }
            return null;
        }
    }

    public struct MeshData
    {
        public Mesh Mesh { get; set; }
    }

    public struct EffectInstance
    {
    }

    public class MeshContainer
    {
        private ExtendedMaterial[] materials = new ExtendedMaterial[0];
        private GraphicsStream adjacency;

        public string Name { get; set; }
        public MeshData MeshData { get; set; }
        public MeshContainer NextContainer { get; set; }
        public SkinInformation SkinInformation { get; set; }

        public ExtendedMaterial[] GetMaterials() { return materials; }
        public void SetMaterials(ExtendedMaterial[] value) { materials = value; }
        public GraphicsStream GetAdjacencyStream() { return adjacency; }
        public void SetAdjacency(GraphicsStream value) { adjacency = value; }
    }

    /// <summary>Callbacks through which LoadHierarchyFromFile makes the caller's frame and container types.</summary>
    public abstract class AllocateHierarchy
    {
        public abstract Frame CreateFrame(string name);

        public abstract MeshContainer CreateMeshContainer(string name, MeshData meshData, ExtendedMaterial[] materials,
            EffectInstance[] effectInstances, GraphicsStream adjacency, SkinInformation skinInfo);
    }

    /// <summary>Would load custom data blocks during hierarchy loading; callers pass null.</summary>
    public abstract class LoadUserData
    {
    }

    /// <summary>One subset of a blended mesh and the bones (palette entries) it uses; -1 is unused.</summary>
    public class BoneCombination
    {
        public int AttributeId { get; set; }
        public int[] BoneId { get; set; }
    }

    /// <summary>
    /// Bone data of a skinned mesh. The stand-in loader reads no skin data and never makes one,
    /// so this has no bones.
    /// </summary>
    public class SkinInformation
    {
        internal SkinInformation() { }

        public int NumberBones { get { return 0; } }

        public string GetBoneName(int bone) { throw new ArgumentOutOfRangeException("bone"); }

        public Matrix GetBoneOffsetMatrix(int bone) { throw new ArgumentOutOfRangeException("bone"); }

        public int GetMaxFaceInfluences(IndexBuffer indexBuffer, int numberFaces) { return 0; }

        public Mesh ConvertToIndexedBlendedMesh(Mesh mesh, MeshFlags options, GraphicsStream adjacency, int paletteSize,
            out int maxVertexInfluences, out BoneCombination[] boneCombinationTable)
        {
            maxVertexInfluences = 0;
            boneCombinationTable = new BoneCombination[0];
            return mesh.Clone(options, mesh.VertexFormat, mesh.Device);
        }
    }

    /// <summary>Would play animation sets; the stand-in reads none, so advancing changes nothing.</summary>
    public class AnimationController : IDisposable
    {
        public void AdvanceTime(double elapsedTime) { }
        public void Dispose() { }
    }

    public class AnimationRootFrame
    {
        internal AnimationRootFrame(Frame frameHierarchy, AnimationController animationController)
        {
            FrameHierarchy = frameHierarchy;
            AnimationController = animationController;
        }

        public Frame FrameHierarchy { get; private set; }
        public AnimationController AnimationController { get; private set; }
    }
}
