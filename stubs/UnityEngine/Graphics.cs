// Stand-in for the Unity engine's textures, renderers, physics ray casts, animation and audio (not
// Unity's code). Nothing is drawn or played: the start program's `show` prints the state, sounds print.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24,
        RGBA32
    }

    public enum FilterMode
    {
        Point
    }

    public class Texture : Object
    {
        public FilterMode filterMode;
    }

    public class Texture2D : Texture
    {
        Color32[] pixels;
        TextureFormat format;

        public int width { get; private set; }

        public int height { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.format = format;
            Resize(width, height);
        }

        void Resize(int w, int h)
        {
            width = w;
            height = h;
            pixels = Enumerable.Repeat(new Color32(205, 205, 205, 255), w * h).ToArray();
        }

        int Index(int x, int y)
        {
            return ((y % height + height) % height) * width + (x % width + width) % width;
        }

        public Color GetPixel(int x, int y)
        {
            return pixels[Index(x, y)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            pixels[Index(x, y)] = color;
        }

        public Color32[] GetPixels32()
        {
            return (Color32[])pixels.Clone();
        }

        public void SetPixels32(Color32[] colors)
        {
            Array.Copy(colors, pixels, pixels.Length);
        }

        public void Apply()
        {
        }

        /// <summary>PNG of the texture; its rows are kept bottom-up, so the last row is the image's top.</summary>
        public byte[] EncodeToPNG()
        {
            int n = format == TextureFormat.RGB24 ? 3 : 4;
            byte[] data = new byte[width * height * n];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[(height - 1 - y) * width + x];
                    int i = (y * width + x) * n;
                    data[i] = c.r;
                    data[i + 1] = c.g;
                    data[i + 2] = c.b;
                    if (n == 4)
                        data[i + 3] = c.a;
                }
            }
            MemoryStream stream = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(data, width, height,
                n == 3 ? StbImageWriteSharp.ColorComponents.RedGreenBlue : StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }

        public bool LoadImage(byte[] data)
        {
            StbImageSharp.ImageResult image;
            try
            {
                image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            Resize(image.Width, image.Height);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int i = (y * width + x) * 4;
                    pixels[(height - 1 - y) * width + x] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]);
                }
            }
            return true;
        }
    }

    public class Material : Object
    {
        public Texture mainTexture;
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        Material rendererMaterial;

        public Material material
        {
            get { return rendererMaterial ?? (rendererMaterial = new Material()); }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    /// <summary>A unit quad in its object's local XY plane (the canvas planes of the game).</summary>
    public class MeshCollider : Collider
    {
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public float distance;
        public Vector2 textureCoord;
    }

    public class Camera : Behaviour
    {
        /// <summary>The scripts ask only for the viewport centre: straight ahead of the camera.</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            // The position argument is ignored here, unlike Unity, which casts the ray through the
            // given viewport point.
            return new Ray(transform.position, transform.forward);
        }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -5)
        {
            hitInfo = new RaycastHit { distance = Mathf.Infinity };
            // Only MeshColliders are tested, each as a flat quad; Unity tests every enabled
            // collider against its real shape.
            foreach (MeshCollider c in Object.FindObjectsOfType<MeshCollider>())
            {
                if (!c.enabled || ((1 << c.gameObject.layer) & layerMask) == 0)
                    continue;
                Vector3 normal = c.transform.rotation * Vector3.forward;
                float facing = Vector3.Dot(ray.direction, normal);
                // A quad is hit from either side here; Unity by default reports no hit on the back
                // faces of a mesh collider.
                if (Math.Abs(facing) < 1e-6f)
                    continue;
                float distance = Vector3.Dot(c.transform.position - ray.origin, normal) / facing;
                if (distance < 0 || distance > maxDistance || distance >= hitInfo.distance)
                    continue;
                Vector3 point = ray.origin + ray.direction * distance;
                Vector3 local = Quaternion.Inverse(c.transform.rotation) * (point - c.transform.position);
                if (Math.Abs(local.x) > 0.5f || Math.Abs(local.y) > 0.5f)
                    continue;
                hitInfo = new RaycastHit { collider = c, point = point, distance = distance, textureCoord = new Vector2(local.x + 0.5f, local.y + 0.5f) };
            }
            return hitInfo.collider != null;
        }
    }

    public class Animator : Behaviour
    {
        /// <summary>
        /// Stores nothing, unlike Unity, where the value is kept as the named animator parameter.
        /// </summary>
        public void SetBool(string name, bool value)
        {
        }
    }

    public class AudioClip : Object
    {
    }

    /// <summary>Plays nothing: prints "(sound) NAME" for a one-shot and "(music) NAME" for Play, with the volume.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public bool loop;

        public void Play()
        {
            if (clip != null)
                Console.WriteLine("(music) " + clip.name + " " + volume.ToString("0.##"));
        }

        public void PlayOneShot(AudioClip sound, float volumeScale)
        {
            if (sound != null)
                Console.WriteLine("(sound) " + sound.name + " " + volumeScale.ToString("0.##"));
        }
    }
}
