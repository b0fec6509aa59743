// Stand-in for Unity's textures, renderer and UI: the screen is composed from the active RawImages when it is read.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 }

    public class Texture : Object
    {
        internal virtual Texture2D image => (Texture2D)this;
        public int width => image.w;
        public int height => image.h;
    }

    public class Texture2D : Texture
    {
        internal int w, h;
        internal Color32[] pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            w = width;
            h = height;
            pixels = new Color32[w * h];
        }

        /// <summary>
        /// Does nothing here, since pixels are read directly; Unity uploads them to the GPU.
        /// </summary>
        public void Apply() { }

        /// <summary>
        /// The source rect and destination are ignored here; the active RawImages are stretched
        /// over the texture, each later one overwriting the last, unlike Unity reading the render
        /// target.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            pixels = new Color32[w * h];
            foreach (var img in FindObjectsOfType<UI.RawImage>())
            {
                if (img.texture == null) continue;
                var src = img.texture.image;
                var c = img.color;
                for (int i = 0; i < pixels.Length; i++)
                {
                    var p = src.pixels[i / w * src.h / h * src.w + i % w * src.w / w];
                    pixels[i] = new Color32((byte)(p.r * c.r), (byte)(p.g * c.g), (byte)(p.b * c.b), 255);
                }
            }
        }

        int FileIndex(int i) => ((h - 1 - i / w) * w + i % w) * 3;

        public bool LoadImage(byte[] data)
        {
            var image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlue);
            w = image.Width;
            h = image.Height;
            pixels = new Color32[w * h];
            for (int i = 0; i < pixels.Length; i++)
            {
                int j = FileIndex(i);
                pixels[i] = new Color32(image.Data[j], image.Data[j + 1], image.Data[j + 2], 255);
            }
            return true;
        }

        byte[] Encode(Action<byte[], MemoryStream> write)
        {
            var data = new byte[w * h * 3];
            for (int i = 0; i < pixels.Length; i++)
            {
                int j = FileIndex(i);
                data[j] = pixels[i].r;
                data[j + 1] = pixels[i].g;
                data[j + 2] = pixels[i].b;
            }
            var stream = new MemoryStream();
            write(data, stream);
            return stream.ToArray();
        }

        public byte[] EncodeToPNG() => Encode((d, s) => new ImageWriter().WritePng(d, w, h, StbImageWriteSharp.ColorComponents.RedGreenBlue, s));

        public byte[] EncodeToJPG(int quality = 75) => Encode((d, s) => new ImageWriter().WriteJpg(d, w, h, StbImageWriteSharp.ColorComponents.RedGreenBlue, s, quality));
    }

    public class Sprite : Object { }

    public class Material
    {
        public Vector2 mainTextureOffset;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material = new Material();
    }

    public class Rigidbody : Component { }

    public class Collider : Component { }

    public class CanvasGroup : Component
    {
        public float alpha = 1;
        public bool interactable = true;
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class SerializeField : Attribute { }
}

namespace UnityEngine.UI
{
    public class RawImage : Component
    {
        public Texture texture;
        public Color color = Color.white;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Component
    {
        public Sprite sprite;
    }

    public class Text : Component
    {
        public string text;
    }

    public class AspectRatioFitter : Component
    {
        public enum AspectMode { None, FitInParent }
        public float aspectRatio;
        public AspectMode aspectMode;
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;
        public Vector2 velocity;
        public float decelerationRate = 0.135f;

        public void StopMovement() { velocity = new Vector2(); }

        void Update()
        {
            // Content moves unbounded here; Unity's ScrollRect also keeps content within its
            // viewport.
            content.position += velocity * Time.deltaTime;
            velocity = velocity * (float)Math.Pow(decelerationRate, Time.deltaTime);
            if (velocity.magnitude < 1) StopMovement();
        }
    }
}

namespace UnityEngine.Video
{
    public class VideoPlayer : Component { }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IBeginDragHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }
}
