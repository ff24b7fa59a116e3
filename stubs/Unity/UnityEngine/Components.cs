// Stand-in for the Unity engine's rendering, audio and animation components (fields only), its
// attributes, and WWW (real HTTP through HttpClient, which honours the http_proxy setting).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float depth;
        public int cullingMask = -1;
        public float fieldOfView = 60f;
        public Color backgroundColor;

        public static Camera main
        {
            get
            {
                foreach (var go in Engine.Objects)
                    if (go.tag == "MainCamera" && go.activeInHierarchy)
                    {
                        var camera = go.GetComponent<Camera>();
                        if (camera != null && camera.enabled) return camera;
                    }
                return null;
            }
        }
    }

    public class Material : Object
    {
        public void SetColor(string property, Color color) { }
        public void SetVector(string property, Vector4 vector) { }
    }

    public class Renderer : Behaviour
    {
        public Material sharedMaterial = new Material { name = "Default-Material" };
        public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }
    }

    public class MeshRenderer : Renderer { }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; private set; }
    }

    /// <summary>Plays for its length on game time.</summary>
    public class Animation : Behaviour
    {
        public float length = 1f;
        [NonSerialized] private float end = -1f;
        public void Play() { end = Time.time + length; }
        public bool isPlaying { get { return Time.time < end; } }
    }

    public class Animator : Behaviour { }

    public class AudioSource : Behaviour
    {
        public string clip;
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public class GUIText : Behaviour
    {
        public string text = string.Empty;
    }

    public class GUITexture : Behaviour { }

    public static class RenderSettings
    {
        public static Color fogColor;
        public static float fogDensity;
        public static Material skybox;
    }

    public sealed class SerializeField : Attribute { }
    public sealed class HideInInspector : Attribute { }
    public sealed class ExecuteInEditMode : Attribute { }
    public sealed class RequireComponent : Attribute { public RequireComponent(Type type) { } }
    public sealed class ContextMenu : Attribute { public ContextMenu(string name) { } }
    public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

    public class WWWForm
    {
        internal readonly Dictionary<string, string> fields = new Dictionary<string, string>();
        public void AddField(string name, string value) { fields[name] = value; }
    }

    /// <summary>An HTTP request; a coroutine that yields it resumes once the answer is in.</summary>
    public class WWW : YieldInstruction
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private readonly Task task;

        public WWW(string url) : this(url, (WWWForm)null) { }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            task = Fetch(form);
        }

        public string url { get; private set; }
        public string text { get; private set; } = string.Empty;
        public string error { get; private set; }
        public bool isDone { get { return task.IsCompleted; } }
        public Texture2D texture { get { return new Texture2D(8, 8); } }

        private async Task Fetch(WWWForm form)
        {
            try
            {
                var response = form == null
                    ? await client.GetAsync(url)
                    : await client.PostAsync(url, new FormUrlEncodedContent(form.fields));
                text = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }

        internal void WaitDone() { task.Wait(); }
    }
}
