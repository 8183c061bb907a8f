// Stand-in for the Unity engine's built-in components: no renderer, no audio output and no physics
// simulation. What the scripts compute with is real: audio positions advance while a source plays,
// mesh bounds come from the vertices, CombineMeshes joins the transformed vertices, and a particle
// system's emission module writes through to its system.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float orthographicSize = 5;
	}

	public class Light : Behaviour
	{
		public float intensity = 1;
		public Color color = Color.white;
	}

	public class AudioListener : Behaviour { }

	public class AudioHighPassFilter : Behaviour
	{
		public float cutoffFrequency = 5000;
	}

	public class AudioClip : Object
	{
		public int samples { get; private set; }
		public int frequency { get; private set; }
		public float length => (float)samples / frequency;

		/// <summary>A blank clip of that many samples.</summary>
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
			new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
	}

	public class AudioSource : Behaviour
	{
		double position;
		public AudioClip clip;
		public float pitch = 1, volume = 1;
		public bool mute, loop, playOnAwake;
		public bool isPlaying { get; private set; }

		// As in the engine, a source set to play on awake starts when its object is enabled.
		void OnEnable()
		{
			if (playOnAwake)
			{
				Play();
			}
		}

		public float time { get => (float)position; set => position = value; }

		public int timeSamples
		{
			get => clip ? (int)(position * clip.frequency) : 0;
			set => position = clip ? (double)value / clip.frequency : 0;
		}

		public void Play()
		{
			isPlaying = clip;
			position = 0;
		}

		public void Stop() => isPlaying = false;

		/// <summary>Moves the play position on by the frame's time at the source's pitch.</summary>
		internal void Advance(float seconds)
		{
			if (!isPlaying || !clip || !isActiveAndEnabled)
			{
				return;
			}
			position += seconds * pitch;
			if (position < 0 || position >= clip.length)
			{
				isPlaying = loop;
				position = loop ? Mathf.Repeat((float)position, clip.length) : 0;
			}
		}
	}

	public class Rigidbody : Component
	{
		public bool isKinematic;
		public Vector3 position { get => transform.position; set => transform.position = value; }
		public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

		/// <summary>Taken and not simulated: this stand-in has no forces.</summary>
		public void AddForceAtPosition(Vector3 force, Vector3 position) { }
	}

	public class Collider : Component
	{
		public bool enabled = true, isTrigger;
	}

	/// <summary>Always upright: its axis is the world's Y axis through its centre.</summary>
	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f, height = 2;
	}

	public class Collision
	{
		public Collision(Collider other) => collider = other;
		public Collider collider { get; }
		public GameObject gameObject => collider.gameObject;
		public Transform transform => collider.transform;
	}

	public class Material : Object { }

	public class MeshRenderer : Component
	{
		Material[] list = new Material[0];
		public Material[] materials { get => (Material[])list.Clone(); set => list = (Material[])value.Clone(); }
		public Material[] sharedMaterials { get => materials; set => materials = value; }
	}

	public class MeshFilter : Component
	{
		public Mesh mesh;
	}

	public struct CombineInstance
	{
		public Mesh mesh;
		public Matrix4x4 transform;
	}

	public class Mesh : Object
	{
		Vector3[] points = new Vector3[0];

		public Vector3[] vertices { get => (Vector3[])points.Clone(); set => points = (Vector3[])value.Clone(); }

		public Bounds bounds
		{
			get
			{
				if (points.Length == 0)
				{
					return new Bounds();
				}
				Vector3 min = points[0], max = points[0];
				foreach (Vector3 p in points)
				{
					min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
					max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
				}
				return new Bounds((min + max) / 2, max - min);
			}
		}

		/// <summary>Joins the vertices of every given mesh, each moved by its matrix; a null mesh adds none.</summary>
		public void CombineMeshes(CombineInstance[] combine)
		{
			List<Vector3> joined = new List<Vector3>();
			foreach (CombineInstance c in combine)
			{
				if (c.mesh)
				{
					foreach (Vector3 p in c.mesh.points)
					{
						joined.Add(c.transform.MultiplyPoint3x4(p));
					}
				}
			}
			points = joined.ToArray();
		}
	}

	public class TextMesh : Component
	{
		public string text = "";
	}

	public class AnimationCurve { }

	public class ParticleSystem : Component
	{
		bool emissionEnabled = true;
		MinMaxCurve emissionRate = new MinMaxCurve(10);

		public EmissionModule emission => new EmissionModule(this);

		public struct EmissionModule
		{
			readonly ParticleSystem system;
			internal EmissionModule(ParticleSystem system) => this.system = system;
			public bool enabled { get => system.emissionEnabled; set => system.emissionEnabled = value; }
			public MinMaxCurve rate { get => system.emissionRate; set => system.emissionRate = value; }
		}

		public struct MinMaxCurve
		{
			public float constantMin, constantMax;
			public MinMaxCurve(float constant) { constantMin = constantMax = constant; }
		}
	}
}
