// Stand-in for Unity's animation, audio, particles, rendering, textures, fonts and immediate-mode GUI
// (UnityEngine.Animator, Animation, AudioSource, ParticleSystem, Renderer, Material, Shader, Texture2D, GUI, ...):
// they keep what is set on them and draw or play nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}

namespace UnityEngine
{
    public enum WrapMode { Once = 1 }
    public enum AvatarIKGoal { LeftHand = 2 }
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1 }
    public enum TextureFormat { ARGB32 = 5 }
    public enum FontStyle { Normal = 0, Bold = 1 }

    public class AnimationCurve
    {
        internal float[] m_Keys; // time, value pairs
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve { m_Keys = new[] { timeStart, valueStart, timeEnd, valueEnd } };
        }
    }

    public class AnimationClip : Object
    {
        internal readonly List<KeyValuePair<string, AnimationCurve>> m_Curves = new List<KeyValuePair<string, AnimationCurve>>();
        public bool legacy { get; set; }
        public WrapMode wrapMode { get; set; }
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            m_Curves.Add(new KeyValuePair<string, AnimationCurve>(relativePath + "/" + type.Name + "/" + propertyName, curve));
        }
    }

    public class Animation : Behaviour
    {
        Dictionary<string, AnimationClip> m_Clips = new Dictionary<string, AnimationClip>();
        internal override void CopyFrom(Component source) { m_Clips = new Dictionary<string, AnimationClip>(((Animation)source).m_Clips); }
        public void AddClip(AnimationClip clip, string newName) { m_Clips[newName] = clip; }
    }

    public struct AnimatorStateInfo
    {
        public bool IsTag(string tag) { return false; }
    }

    // Keeps the state played and the parameters; with no controller asset here, no state carries a tag.
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> m_Params = new Dictionary<string, object>();
        readonly Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();
        string m_State = "";

        public bool isInitialized { get { return isActiveAndEnabled; } }
        public int layerCount { get; set; } = 1;

        public void Play(string stateName) { m_State = stateName; }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }

        public void SetBool(string name, bool value) { m_Params[name] = value; }
        public void SetFloat(string name, float value) { m_Params[name] = value; }
        public void SetInteger(string name, int value) { m_Params[name] = value; }
        public void SetTrigger(string name) { m_Params[name] = true; }
        public void SetLayerWeight(int layerIndex, float weight) { m_LayerWeights[layerIndex] = weight; }
        /// <summary>
        /// The look-at and IK setters keep nothing here, while Unity applies such values during the
        /// IK pass.
        /// </summary>
        public void SetLookAtWeight(float weight) { }
        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { }
    }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public class AudioListener : Behaviour { }

    // A clip plays for its length, a looping one until it is stopped; nothing is heard.
    public class AudioSource : Behaviour
    {
        bool m_Playing;
        float m_End;
        AudioClip m_OneShot;
        float m_OneShotEnd;
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float pitch { get; set; } = 1f;
        public float dopplerLevel { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float spatialBlend { get; set; }
        public float spread { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool isPlaying { get { return playingClip != null; } }
        // The one-shot while it lasts, else the clip while it plays.
        internal AudioClip playingClip
        {
            get
            {
                if (m_OneShot != null && Time.time < m_OneShotEnd) return m_OneShot;
                return m_Playing && clip != null && (loop || Time.time < m_End) ? clip : null;
            }
        }
        public void Play() { m_Playing = true; m_End = Time.time + (clip != null ? clip.length : 0f); }
        public void Stop() { m_Playing = false; m_OneShot = null; }
        public void PlayOneShot(AudioClip clip) { m_OneShot = clip; m_OneShotEnd = Time.time + clip.length; }
    }

    public class ParticleSystem : Component
    {
        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public float rotation { get; set; }
        }
        public bool playOnAwake { get; set; } = true;
        public void Play() { }
        public void Emit(int count) { }
        public void Emit(EmitParams emitParams, int count) { }
    }

    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        public bool enabled { get; set; } = true;
        /// <summary>
        /// Unity's getter gives each renderer its own copy of the first material on first use; this
        /// getter returns the stored material itself, so a change reaches every renderer that holds
        /// it.
        /// </summary>
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0) m_Materials = new[] { new Material() };
                return m_Materials[0];
            }
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }
        public Material[] materials { get { return m_Materials; } set { m_Materials = value ?? new Material[0]; } }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform rootBone { get; set; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        public Color GetColor(string propertyName) { Color c; return m_Colors.TryGetValue(propertyName, out c) ? c : default(Color); }
        public void SetColor(string propertyName, Color color) { m_Colors[propertyName] = color; }
    }

    public class Shader : Object
    {
        internal static readonly HashSet<string> s_Keywords = new HashSet<string>();
        public static void EnableKeyword(string keyword) { s_Keywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { s_Keywords.Remove(keyword); }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Color[] m_Pixels;
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            m_Pixels = new Color[Math.Max(0, width * height)];
        }
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) m_Pixels[y * width + x] = color; }
        public void Apply() { }
    }

    public class TextAsset : Object
    {
        /// <summary>
        /// Nothing sets this property, so text is always null here, whereas Unity returns the
        /// asset's contents.
        /// </summary>
        public string text { get; }
    }

    public class Font : Object { }

    public class GUIContent
    {
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyle
    {
        const int FontSize = 12;
        // Plain estimate of the rendered size: no font is drawn here.
        public Vector2 CalcSize(GUIContent content)
        {
            int n = content == null || content.text == null ? 0 : content.text.Length;
            return new Vector2(n * FontSize * 0.6f, FontSize * 1.25f);
        }
    }

    public class GUISkin : Object
    {
        public GUIStyle label { get; set; } = new GUIStyle();
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one);
        public static GUISkin skin { get; set; } = new GUISkin();
        public static void Label(Rect position, string text) { }
        public static void DrawTexture(Rect position, Texture image) { }
    }

    public static class GUIUtility
    {
        /// <summary>
        /// This does nothing here, while Unity rotates GUI.matrix around the pivot; GUI.matrix
        /// keeps whatever was last set.
        /// </summary>
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint) { }
    }
}
