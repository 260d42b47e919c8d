// Stand-in for Managed DirectX 1.1, Direct3D part (namespace Microsoft.DirectX.Direct3D: device,
// states, vertex buffers, materials, textures, D3DX font and sprite), written for this project
// from what the game and its sample framework call. It renders nothing: the device keeps every
// state it is given, draw calls, Present and the font and sprite do nothing, and textures only
// read the image file to learn its size. Meshes and frame hierarchies are in Mesh.cs.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
    public enum DeviceType { Hardware = 1, Reference = 2, Software = 3 }

    [Flags]
    public enum CreateFlags
    {
        PureDevice = 0x10,
        SoftwareVertexProcessing = 0x20,
        HardwareVertexProcessing = 0x40,
        MixedVertexProcessing = 0x80
    }

    public enum Format { Unknown, R5G6B5, X8R8G8B8, A8R8G8B8 }

    public enum DepthFormat { D16, D24S8 }

    public enum SwapEffect { Discard }

    public enum PresentInterval { Default, One, Immediate }

    [Flags]
    public enum Usage { None = 0, WriteOnly = 0x8, Points = 0x40, QueryPostPixelShaderBlending = 0x80000 }

    public enum ResourceType { Textures }

    public enum Pool { Default, Managed }

    [Flags]
    public enum LockFlags { None = 0 }

    [Flags]
    public enum ClearFlags { Target = 1, ZBuffer = 2 }

    public enum PrimitiveType { PointList = 1, LineList = 2, TriangleFan = 6 }

    public enum Cull { None = 1, Clockwise = 2, CounterClockwise = 3 }

    public enum TextureFilter { None, Point, Linear }

    public enum TextureOperation { Modulate }

    public enum TextureArgument { Diffuse, TextureColor }

    public enum Blend { Zero = 1, One, SourceAlpha, InvSourceAlpha, DestinationColor }

    public enum ColorSource { Material }

    public enum ShadeMode { Gouraud }

    public enum FogMode { Linear }

    public enum LightType { Directional }

    /// <summary>WeightsN means N explicit blend weights per vertex, so (VertexBlend)n works.</summary>
    public enum VertexBlend { Disable = 0, Weights1 = 1, Weights2 = 2, Weights3 = 3, ZeroWeights = 256 }

    [Flags]
    public enum VertexFormats
    {
        None = 0,
        Position = 0x2,
        Transformed = 0x4,
        Normal = 0x10,
        PositionNormal = Position | Normal,
        Diffuse = 0x40,
        Texture1 = 0x100
    }

    [Flags]
    public enum SpriteFlags { None = 0, AlphaBlend = 0x10, SortTexture = 0x40 }

    public class DeviceCaps
    {
        public bool SupportsHardwareTransformAndLight { get; set; } = true;
        public bool SupportsPureDevice { get; set; } = true;
    }

    /// <summary>Fixed capabilities of the pretend adapter.</summary>
    public class Caps
    {
        public int AdapterOrdinal { get; set; }
        public DeviceType DeviceType { get; set; } = DeviceType.Hardware;
        public DeviceCaps DeviceCaps { get; set; } = new DeviceCaps();
        public Version VertexShaderVersion { get; set; } = new Version(1, 1);
        public int MaxVertexBlendMatrixIndex { get; set; } = 255;
    }

    /// <summary>
    /// Static adapter queries. Partial: the DirectInput stand-in adds GetDevices to this class,
    /// because the game calls both unqualified with both namespaces imported.
    /// </summary>
    public static partial class Manager
    {
        public static bool CheckDeviceFormat(int adapter, DeviceType deviceType, Format adapterFormat,
            Usage usage, ResourceType resourceType, Format checkFormat)
        {
            return true;
        }

        public static Caps GetDeviceCaps(int adapter, DeviceType deviceType)
        {
            return new Caps { AdapterOrdinal = adapter, DeviceType = deviceType };
        }
    }

    public class PresentParameters
    {
        public bool Windowed { get; set; }
        public SwapEffect SwapEffect { get; set; }
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public Format BackBufferFormat { get; set; }
        public int BackBufferCount { get; set; }
        public PresentInterval PresentationInterval { get; set; }
        public bool EnableAutoDepthStencil { get; set; }
        public DepthFormat AutoDepthStencilFormat { get; set; }
    }

    public struct SurfaceDescription
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public Format Format { get; set; }
    }

    /// <summary>Colour conversions shared by Material and Light.</summary>
    internal static class ColorConvert
    {
        public static Color ToColor(ColorValue c)
        {
            return Color.FromArgb(ToByte(c.Alpha), ToByte(c.Red), ToByte(c.Green), ToByte(c.Blue));
        }

        public static ColorValue ToColorValue(Color c)
        {
            return new ColorValue(c.R / 255f, c.G / 255f, c.B / 255f, c.A / 255f);
        }

        private static int ToByte(float f)
        {
            return (int)Math.Round(Math.Max(0f, Math.Min(1f, f)) * 255f);
        }
    }

    /// <summary>
    /// Lighting material. Each colour is stored once as a ColorValue; the Color properties read
    /// and write the same value.
    /// </summary>
    public struct Material
    {
        private ColorValue diffuse, ambient, specular, emissive;

        public ColorValue DiffuseColor { get { return diffuse; } set { diffuse = value; } }
        public ColorValue AmbientColor { get { return ambient; } set { ambient = value; } }
        public ColorValue SpecularColor { get { return specular; } set { specular = value; } }
        public ColorValue EmissiveColor { get { return emissive; } set { emissive = value; } }

        public Color Diffuse { get { return ColorConvert.ToColor(diffuse); } set { diffuse = ColorConvert.ToColorValue(value); } }
        public Color Ambient { get { return ColorConvert.ToColor(ambient); } set { ambient = ColorConvert.ToColorValue(value); } }
        public Color Specular { get { return ColorConvert.ToColor(specular); } set { specular = ColorConvert.ToColorValue(value); } }
        public Color Emissive { get { return ColorConvert.ToColor(emissive); } set { emissive = ColorConvert.ToColorValue(value); } }

        public float Power { get; set; }
    }

    /// <summary>Material as read from a mesh file, with the texture file name it names (or null).</summary>
    public struct ExtendedMaterial
    {
        public Material Material3D { get; set; }
        public string TextureFilename { get; set; }
    }

    public class Light
    {
        private ColorValue diffuse;

        public LightType Type { get; set; }
        public ColorValue DiffuseColor { get { return diffuse; } set { diffuse = value; } }
        public Color Diffuse { get { return ColorConvert.ToColor(diffuse); } set { diffuse = ColorConvert.ToColorValue(value); } }
        public Vector3 Direction { get; set; }
        public bool Enabled { get; set; }

        /// <summary>Would send the light to the device; the values are already kept here.</summary>
        public void Update() { }
    }

    public class SamplerStage
    {
        public TextureFilter MinFilter { get; set; }
        public TextureFilter MagFilter { get; set; }
        public TextureFilter MipFilter { get; set; }
    }

    public class TextureStage
    {
        public TextureOperation ColorOperation { get; set; }
        public TextureArgument ColorArgument1 { get; set; }
        public TextureArgument ColorArgument2 { get; set; }
        public TextureOperation AlphaOperation { get; set; }
        public TextureArgument AlphaArgument1 { get; set; }
        public TextureArgument AlphaArgument2 { get; set; }
    }

    /// <summary>Indexed set of lights or stages; an entry is created the first time it is used.</summary>
    public class StateCollection<T> where T : new()
    {
        private readonly List<T> items = new List<T>();

        public T this[int index]
        {
            get
            {
                if (index < 0)
                    throw new ArgumentOutOfRangeException("index");
                while (items.Count <= index)
                    items.Add(new T());
                return items[index];
            }
        }
    }

    public class RenderStates
    {
        public bool ZBufferEnable { get; set; }
        public Cull CullMode { get; set; } = Cull.CounterClockwise;
        public bool Clipping { get; set; } = true;
        public bool Lighting { get; set; } = true;
        public bool AlphaBlendEnable { get; set; }
        public Blend SourceBlend { get; set; } = Blend.One;
        public Blend DestinationBlend { get; set; } = Blend.Zero;
        public bool FogEnable { get; set; }
        public float FogStart { get; set; }
        public float FogEnd { get; set; } = 1f;
        public int FogColorValue { get; set; }
        public FogMode FogVertexMode { get; set; }
        public float FogDensity { get; set; } = 1f;
        public float PointSize { get; set; } = 1f;
        public ShadeMode ShadeMode { get; set; } = ShadeMode.Gouraud;
        public Color Ambient { get; set; }
        public Color BlendFactor { get; set; }
        public ColorSource DiffuseMaterialSource { get; set; }
        public VertexBlend VertexBlend { get; set; }
        public bool IndexedVertexBlendEnable { get; set; }
    }

    public class Transforms
    {
        private readonly Dictionary<int, Matrix> worldByIndex = new Dictionary<int, Matrix>();

        public Matrix World { get; set; } = Matrix.Identity;
        public Matrix View { get; set; } = Matrix.Identity;
        public Matrix Projection { get; set; } = Matrix.Identity;

        /// <summary>Sets one matrix of the vertex-blending palette.</summary>
        public void SetWorldMatrixByIndex(int index, Matrix matrix)
        {
            worldByIndex[index] = matrix;
        }
    }

    /// <summary>
    /// The rendering device. It keeps the render, light, sampler, texture-stage and transform
    /// state it is given; draw calls, texture and stream binding and Present do nothing.
    /// </summary>
    public class Device : IDisposable
    {
        public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags,
            params PresentParameters[] presentationParameters)
        {
            DeviceCaps = Manager.GetDeviceCaps(adapter, deviceType);
        }

        public Caps DeviceCaps { get; private set; }
        public RenderStates RenderState { get; } = new RenderStates();
        public Transforms Transform { get; } = new Transforms();
        public StateCollection<Light> Lights { get; } = new StateCollection<Light>();
        public StateCollection<SamplerStage> SamplerState { get; } = new StateCollection<SamplerStage>();
        public StateCollection<TextureStage> TextureState { get; } = new StateCollection<TextureStage>();
        public Material Material { get; set; }
        public VertexFormats VertexFormat { get; set; }

        public void Clear(ClearFlags flags, int color, float zdepth, int stencil) { }
        public void BeginScene() { }
        public void EndScene() { }
        public void Present() { }
        public void Reset(params PresentParameters[] presentationParameters) { }
        public void SetTexture(int stage, Texture texture) { }
        public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes) { }
        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount) { }
        public void Dispose() { }
    }

    /// <summary>
    /// Vertices of one CustomVertex type, kept in a managed array. Lock hands out that same
    /// array, so what the caller writes stays in the buffer.
    /// </summary>
    public class VertexBuffer : IDisposable
    {
        private readonly Array vertices;

        public VertexBuffer(Type vertexType, int numVerts, Device device, Usage usage, VertexFormats vertexFormat, Pool pool)
        {
            vertices = Array.CreateInstance(vertexType, numVerts);
        }

        /// <summary>The whole vertex array; offset and size are not used (0, 0 means all).</summary>
        public object Lock(int offsetToLock, int sizeToLock)
        {
            return vertices;
        }

        public object Lock(int offsetToLock, LockFlags flags)
        {
            return Lock(offsetToLock, 0);
        }

        /// <summary>Ends the lock; the data is already in place.</summary>
        public void Unlock() { }

        public void Dispose() { }
    }

    /// <summary>The fixed vertex layouts the game uses.</summary>
    public class CustomVertex
    {
        /// <summary>Screen-space vertex (already transformed) with one texture coordinate.</summary>
        public struct TransformedTextured
        {
            public const VertexFormats Format = VertexFormats.Transformed | VertexFormats.Texture1;
            public float X, Y, Z, Rhw;
            public float Tu, Tv;

            public Vector4 Position
            {
                get { return new Vector4(X, Y, Z, Rhw); }
                set { X = value.X; Y = value.Y; Z = value.Z; Rhw = value.W; }
            }
        }

        public struct TransformedColoredTextured
        {
            public const VertexFormats Format = VertexFormats.Transformed | VertexFormats.Diffuse | VertexFormats.Texture1;
            public float X, Y, Z, Rhw;
            public int Color;
            public float Tu, Tv;

            public Vector4 Position
            {
                get { return new Vector4(X, Y, Z, Rhw); }
                set { X = value.X; Y = value.Y; Z = value.Z; Rhw = value.W; }
            }
        }

        public struct PositionOnly
        {
            public const VertexFormats Format = VertexFormats.Position;
            public float X, Y, Z;

            public Vector3 Position
            {
                get { return new Vector3(X, Y, Z); }
                set { X = value.X; Y = value.Y; Z = value.Z; }
            }
        }

        public struct PositionColoredTextured
        {
            public const VertexFormats Format = VertexFormats.Position | VertexFormats.Diffuse | VertexFormats.Texture1;
            public float X, Y, Z;
            public int Color;
            public float Tu, Tv;

            public Vector3 Position
            {
                get { return new Vector3(X, Y, Z); }
                set { X = value.X; Y = value.Y; Z = value.Z; }
            }
        }

        public struct PositionTextured
        {
            public const VertexFormats Format = VertexFormats.Position | VertexFormats.Texture1;
            public float X, Y, Z;
            public float Tu, Tv;

            public Vector3 Position
            {
                get { return new Vector3(X, Y, Z); }
                set { X = value.X; Y = value.Y; Z = value.Z; }
            }
        }
    }

    /// <summary>A loaded image; only its size is kept.</summary>
    public class Texture : IDisposable
    {
        internal Texture(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        public void Dispose() { }
    }

    public static class TextureLoader
    {
        /// <summary>
        /// Reads the image through a FileStream (so MONO_IOMAP can map Windows-style paths).
        /// A missing or unreadable file throws.
        /// </summary>
        public static Texture FromFile(Device device, string srcFile)
        {
            using (FileStream stream = new FileStream(srcFile, FileMode.Open, FileAccess.Read))
            using (Bitmap bitmap = new Bitmap(stream))
            {
                return new Texture(bitmap.Width, bitmap.Height);
            }
        }
    }

    /// <summary>D3DX sprite batch; Begin and End only bracket text drawing.</summary>
    public class Sprite : IDisposable
    {
        public Sprite(Device device) { }

        public void Begin(SpriteFlags flags) { }
        public void End() { }
        public void Dispose() { }
    }

    /// <summary>D3DX font. DrawText draws nothing and returns the height the text would take.</summary>
    public class Font : IDisposable
    {
        private readonly System.Drawing.Font font;

        public Font(Device device, System.Drawing.Font font)
        {
            this.font = font;
        }

        public int DrawText(Sprite sprite, string text, int x, int y, Color color)
        {
            return font.Height * text.Split('\n').Length;
        }

        public void Dispose() { }
    }
}
