// Stand-in for the Godot 4 engine, which no registry here serves: resources loaded from res://
// (shaders, WAV files, .tres text resources, host-made scenes), meshes, materials, noise and the
// rendering server's table of instances.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Godot
{
	public partial class Resource : GodotObject
	{
		private readonly Rid rid = RidSource.New();
		public Rid GetRid() => rid;
		public void TakeOverPath(string path) => ResourceLoader.Cache[path] = this;
	}

	public static class ResourceLoader
	{
		public enum CacheMode { Ignore, Reuse }

		internal static readonly Dictionary<string, Resource> Cache = new();

		/// <summary>The folder that holds project.godot, which res:// names.</summary>
		private static readonly string ProjectPath = FindProject();

		private static string FindProject()
		{
			foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
				for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
					if (File.Exists(Path.Combine(dir.FullName, "project.godot"))) return dir.FullName;
			return Directory.GetCurrentDirectory();
		}

		/// <summary>
		/// Only .gdshader, .wav and .tres files are read here, and any other extension gives null,
		/// where Godot loads its other resource types such as scenes and images; .tres values
		/// become only sub-resource references, booleans, numbers or plain strings.
		/// </summary>
		public static T Load<T>(string path, string typeHint = null, CacheMode cacheMode = CacheMode.Reuse) where T : class
		{
			if (cacheMode == CacheMode.Reuse && Cache.TryGetValue(path, out var cached)) return cached as T;
			var file = Path.Combine(ProjectPath, path.Replace("res://", ""));
			if (!File.Exists(file))
			{
				Console.Error.WriteLine($"ERROR: cannot open file '{path}'");
				return null;
			}
			Resource resource = Path.GetExtension(file) switch
			{
				".gdshader" => new Shader { Code = File.ReadAllText(file) },
				".wav" => AudioStreamWav.Read(File.ReadAllBytes(file)),
				".tres" => ReadText(File.ReadAllLines(file)),
				_ => null,
			};
			resource?.TakeOverPath(path);
			return resource as T;
		}

		/// <summary>Reads a text resource: its sub-resources and main resource with the values the file sets.</summary>
		private static Resource ReadText(string[] lines)
		{
			var subResources = new Dictionary<string, Resource>();
			string mainType = null;
			Resource current = null, main = null;
			foreach (var line in lines.Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith(';')))
			{
				var type = Regex.Match(line, "type=\"(\\w+)\"").Groups[1].Value;
				if (line.StartsWith("[gd_resource")) mainType = type;
				else if (line.StartsWith("[sub_resource"))
					subResources[Regex.Match(line, "id=\"([^\"]+)\"").Groups[1].Value] = current = Create(type);
				else if (line == "[resource]") current = main = Create(mainType);
				else if (!line.StartsWith('[') && current != null)
				{
					var pair = line.Split('=', 2);
					var value = pair[1].Trim();
					var sub = Regex.Match(value, "^SubResource\\(\"([^\"]+)\"\\)$");
					current.Set(ByName.Pascal(pair[0].Trim()), sub.Success ? subResources[sub.Groups[1].Value]
						: bool.TryParse(value, out var flag) ? flag
						: double.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, out var number) ? number
						: value.Trim('"'));
				}
			}
			return main;
		}

		private static Resource Create(string type) => (Resource)Activator.CreateInstance(typeof(Resource).Assembly.GetType("Godot." + type));
	}

	/// <summary>A scene made by the host: Instantiate builds the node tree with the function it was given.</summary>
	public partial class PackedScene : Resource
	{
		private readonly Func<Node> build;
		public PackedScene(Func<Node> build) => this.build = build;
		public Node Instantiate() => build();
		public T Instantiate<T>() where T : class => (T)(object)build();
	}

	public partial class Shader : Resource
	{
		public string Code { get; set; }
	}

	public partial class Material : Resource { }

	public partial class ShaderMaterial : Material
	{
		private readonly Dictionary<string, object> parameters = new();
		public Shader Shader { get; set; }
		public void SetShaderParameter(string param, object value) => parameters[param] = value;
	}

	public partial class StandardMaterial3D : Material
	{
		public Color AlbedoColor { get; set; }
		public Color Emission { get; set; }
	}

	public partial class Mesh : Resource { }

	public partial class PrimitiveMesh : Mesh
	{
		public Material Material { get; set; }
	}

	public partial class PlaneMesh : PrimitiveMesh
	{
		public int SubdivideWidth { get; set; }
		public int SubdivideDepth { get; set; }
	}

	public partial class SphereMesh : PrimitiveMesh
	{
		public float Radius { get; set; }
		public float Height { get; set; }
		public int RadialSegments { get; set; }
		public int Rings { get; set; }
	}

	public partial class CylinderMesh : PrimitiveMesh
	{
		public float TopRadius { get; set; }
		public float BottomRadius { get; set; }
		public float Height { get; set; }
		public int RadialSegments { get; set; }
		public int Rings { get; set; }
	}

	public partial class TextMesh : PrimitiveMesh
	{
		public string Text { get; set; } = "";
	}

	public partial class MultiMesh : Resource
	{
		private Transform3D[] transforms = System.Array.Empty<Transform3D>();

		public int InstanceCount
		{
			get => transforms.Length;
			set => transforms = new Transform3D[value];
		}

		public void SetInstanceTransform(int instance, Transform3D transform) => transforms[instance] = transform;
		public Transform3D GetInstanceTransform(int instance) => transforms[instance];
	}

	public static class RenderingServer
	{
		public enum ShadowCastingSetting { Off, On, DoubleSided, ShadowsOnly }

		public class Instance
		{
			public Rid Base, Scenario;
			public bool Visible = true;
			public Transform3D Transform = Transform3D.Identity;
			public ShadowCastingSetting CastShadows = ShadowCastingSetting.On;
		}

		/// <summary>Every instance created, for the host to read what would be drawn.</summary>
		public static readonly Dictionary<Rid, Instance> Instances = new();

		public static Rid InstanceCreate()
		{
			var rid = RidSource.New();
			Instances[rid] = new Instance();
			return rid;
		}

		public static void InstanceSetBase(Rid instance, Rid @base) => Instances[instance].Base = @base;
		public static void InstanceSetScenario(Rid instance, Rid scenario) => Instances[instance].Scenario = scenario;
		public static void InstanceSetVisible(Rid instance, bool visible) => Instances[instance].Visible = visible;
		public static void InstanceSetTransform(Rid instance, Transform3D transform) => Instances[instance].Transform = transform;
		/// <summary>
		/// Only rendering instances are removed here, while Godot's FreeRid frees any server RID.
		/// </summary>
		public static void FreeRid(Rid rid) => Instances.Remove(rid);
		public static void InstanceGeometrySetCastShadowsSetting(Rid instance, ShadowCastingSetting setting) => Instances[instance].CastShadows = setting;
	}

	/// <summary>Pixels computed when first read and kept, so a large image sampled sparsely stays fast.</summary>
	public partial class Image : Resource
	{
		private readonly int width, height;
		private readonly Func<int, int, float> source;
		private readonly float[] values;

		internal Image(int width, int height, Func<int, int, float> source)
		{
			this.width = width;
			this.height = height;
			this.source = source;
			values = new float[width * height];
			System.Array.Fill(values, float.NaN);
		}

		public int GetWidth() => width;
		public int GetHeight() => height;

		public Color GetPixel(int x, int y)
		{
			// A pixel outside the image throws here, or, with x past an edge, is read from a
			// neighbouring row, where Godot's GetPixel prints an error and returns a blank colour.
			ref float value = ref values[y * width + x];
			if (float.IsNaN(value)) value = source(x, y);
			return new Color(value, value, value);
		}
	}

	public partial class NoiseTexture2D : Resource
	{
		private Image image;
		public int Width { get; set; } = 512;
		public int Height { get; set; } = 512;
		public FastNoiseLite Noise { get; set; }

		/// <summary>The noise as grey, -1..1 mapped to 0..1.</summary>
		public Image GetImage() => image ??= new Image(Width, Height, (x, y) => Mathf.Clamp((Noise.Sample(x, y) + 1f) / 2f, 0f, 1f));
	}

	/// <summary>Seeded gradient noise with fractal octaves; domain warp is kept as data only.</summary>
	public partial class FastNoiseLite : Resource
	{
		public enum NoiseTypeEnum { Simplex, SimplexSmooth, Cellular, Perlin, ValueCubic, Value }
		public enum FractalTypeEnum { None, Fbm, Ridged, PingPong }
		public enum DomainWarpTypeEnum { Simplex, SimplexReduced, BasicGrid }
		public enum DomainWarpFractalTypeEnum { None, Progressive, Independent }

		public NoiseTypeEnum NoiseType { get; set; }
		public int Seed { get; set; }
		public float Frequency { get; set; } = 0.01f;
		public FractalTypeEnum FractalType { get; set; } = FractalTypeEnum.Fbm;
		public int FractalOctaves { get; set; } = 5;
		public float FractalLacunarity { get; set; } = 2f;
		public float FractalGain { get; set; } = 0.5f;
		public float FractalWeightedStrength { get; set; }
		public bool DomainWarpEnabled { get; set; }
		public DomainWarpTypeEnum DomainWarpType { get; set; }
		public float DomainWarpAmplitude { get; set; }
		public float DomainWarpFrequency { get; set; }
		public DomainWarpFractalTypeEnum DomainWarpFractalType { get; set; }
		public int DomainWarpFractalOctaves { get; set; }
		public float DomainWarpFractalLacunarity { get; set; }
		public float DomainWarpFractalGain { get; set; }

		/// <summary>
		/// Every noise type gives the same hashed gradient noise here, Ridged and PingPong add
		/// octaves as Fbm does, and weighted strength and domain warp are ignored, where Godot's
		/// FastNoiseLite applies each of these settings.
		/// </summary>
		internal float Sample(float x, float y)
		{
			int octaves = FractalType == FractalTypeEnum.None ? 1 : Math.Max(1, FractalOctaves);
			float sum = 0f, amplitude = 1f, total = 0f, frequency = Frequency;
			for (int octave = 0; octave < octaves; octave++)
			{
				sum += Gradient(x * frequency, y * frequency, Seed + octave) * amplitude;
				total += amplitude;
				amplitude *= FractalGain;
				frequency *= FractalLacunarity;
			}
			return sum / total;
		}

		private static float Gradient(float x, float y, int seed)
		{
			int x0 = (int)MathF.Floor(x), y0 = (int)MathF.Floor(y);
			float fx = x - x0, fy = y - y0;
			float u = fx * fx * (3 - 2 * fx), v = fy * fy * (3 - 2 * fy);
			float Corner(int cx, int cy)
			{
				uint hash = (uint)(cx * 374761393 + cy * 668265263 + seed * 1442695041);
				hash = (hash ^ (hash >> 13)) * 1274126177;
				float angle = (hash ^ (hash >> 16)) / (float)uint.MaxValue * MathF.Tau;
				return MathF.Cos(angle) * (x - cx) + MathF.Sin(angle) * (y - cy);
			}
			float top = Mathf.Lerp(Corner(x0, y0), Corner(x0 + 1, y0), u);
			float bottom = Mathf.Lerp(Corner(x0, y0 + 1), Corner(x0 + 1, y0 + 1), u);
			return Mathf.Lerp(top, bottom, v) * 1.41f;
		}
	}

	public partial class AudioStream : Resource
	{
		public virtual double GetLength() => 0;
	}

	public partial class AudioStreamWav : AudioStream
	{
		public byte[] Data { get; set; } = System.Array.Empty<byte>();
		public int MixRate { get; set; }
		public bool Stereo { get; set; }
		public int BitsPerSample { get; set; }
		public override double GetLength() => Data.Length / (double)(MixRate * (Stereo ? 2 : 1) * BitsPerSample / 8);

		/// <summary>Reads a RIFF WAV file: its fmt chunk and its sample data.</summary>
		internal static AudioStreamWav Read(byte[] file)
		{
			var wav = new AudioStreamWav();
			for (int at = 12; at + 8 <= file.Length;)
			{
				string id = System.Text.Encoding.ASCII.GetString(file, at, 4);
				int size = BitConverter.ToInt32(file, at + 4);
				if (id == "fmt ")
				{
					wav.Stereo = BitConverter.ToInt16(file, at + 10) == 2;
					wav.MixRate = BitConverter.ToInt32(file, at + 12);
					wav.BitsPerSample = BitConverter.ToInt16(file, at + 22);
				}
				else if (id == "data") wav.Data = file[(at + 8)..Math.Min(file.Length, at + 8 + size)];
				at += 8 + size + (size & 1);
			}
			return wav;
		}
	}
}
