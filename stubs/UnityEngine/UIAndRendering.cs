// Stand-in for the Unity engine: the UI, text, layout, animation, particle and rendering members that the game
// framework's UI and rendering code calls (layout group internals, text generation, navigation, old mesh callbacks,
// native texture handles, gizmos). Values are kept and layout arithmetic is done; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial struct Vector3
    {
        /// <summary>Turns a towards b by the fraction t of the angle between them, with the length going from |a| to |b|.</summary>
        public static Vector3 Slerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp01(t);
            return SlerpUnclamped(a, b, t);
        }

        public static Vector3 SlerpUnclamped(Vector3 a, Vector3 b, float t)
        {
            float ma = a.magnitude, mb = b.magnitude;
            if (ma < 1e-6f || mb < 1e-6f) return LerpUnclamped(a, b, t);
            Vector3 na = a / ma, nb = b / mb;
            float dot = Mathf.Clamp(Dot(na, nb), -1f, 1f);
            float length = ma + (mb - ma) * t;
            if (dot > 0.99999f) return LerpUnclamped(na, nb, t).normalized * length;
            Vector3 perpendicular;
            if (dot < -0.99999f)
            {
                perpendicular = Cross(na, Vector3.right);
                if (perpendicular.sqrMagnitude < 1e-6f) perpendicular = Cross(na, Vector3.up);
                perpendicular = perpendicular.normalized;
            }
            else
            {
                perpendicular = (nb - na * dot).normalized;
            }
            float theta = (float)Math.Acos(dot) * t;
            Vector3 direction = na * (float)Math.Cos(theta) + perpendicular * (float)Math.Sin(theta);
            return direction * length;
        }
    }

    public partial class Mesh
    {
        /// <summary>Reorders the mesh for the GPU in Unity; here the order is kept as it is.</summary>
        public void Optimize() { }
    }

    public partial struct AnimatorStateInfo
    {
        /// <summary>Hash of the state's full path ("Layer.State"), as Animator.StringToHash makes it.</summary>
        public int fullPathHash { get { return stateName == null ? 0 : Animator.StringToHash(stateName.Contains(".") ? stateName : "Base Layer." + stateName); } }
        public int shortNameHash { get { return stateName == null ? 0 : Animator.StringToHash(stateName.Contains(".") ? stateName.Substring(stateName.LastIndexOf('.') + 1) : stateName); } }
        /// <summary>States carry no tags here.</summary>
        public bool IsTag(string tag) { return false; }
    }

    public partial struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
        public float weight { get; internal set; }
    }

    public partial class AnimationClip : Object
    {
        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
    }

    public partial class Animator
    {
        /// <summary>One base layer once a controller is set.</summary>
        public int layerCount { get { return runtimeAnimatorController != null ? 1 : 0; } }

        /// <summary>No clip plays, so no clip is reported.</summary>
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) { return new AnimatorClipInfo[0]; }

        /// <summary>Unity's string hash: a 32-bit CRC of the UTF-8 text.</summary>
        public static int StringToHash(string name)
        {
            if (name == null) return 0;
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return unchecked((int)~crc);
        }
    }

    public static partial class Gizmos
    {
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
    }

    public partial class ParticleSystem
    {
        public float startSpeed { get; set; } = 5f;
        public float startSize { get; set; } = 1f;
    }

    public partial class ParticleSystemRenderer
    {
        public float maxParticleSize { get; set; } = 0.5f;
    }

    public partial class Texture
    {
        static int nextNativeHandle;
        IntPtr nativeHandle;

        /// <summary>A handle of its own for each texture (there is no graphics device behind it).</summary>
        public IntPtr GetNativeTexturePtr()
        {
            if (nativeHandle == IntPtr.Zero) nativeHandle = new IntPtr(System.Threading.Interlocked.Increment(ref nextNativeHandle));
            return nativeHandle;
        }
    }

    /// <summary>The low-level graphics calls: plug-in events are counted, nothing is drawn.</summary>
    public static partial class GL
    {
        public static int pluginEventsIssued { get; private set; }
        public static void IssuePluginEvent(IntPtr callback, int eventID) { pluginEventsIssued++; }
        public static void IssuePluginEvent(int eventID) { pluginEventsIssued++; }
    }

    public partial struct CharacterInfo
    {
        public int index;
        public int size;
        public FontStyle style;
        public int advance;
    }

    public partial class Font
    {
        CharacterInfo[] characters = new CharacterInfo[0];

        public CharacterInfo[] characterInfo { get { return characters; } set { characters = value ?? new CharacterInfo[0]; } }

        /// <summary>Adds the characters not yet held at this size and style to characterInfo.</summary>
        public void RequestCharactersInTexture(string characters, int size, FontStyle style)
        {
            if (string.IsNullOrEmpty(characters)) return;
            var list = new List<CharacterInfo>(this.characters);
            foreach (char c in characters.Distinct())
            {
                if (list.Any(i => i.index == c && i.size == size && i.style == style)) continue;
                list.Add(new CharacterInfo { index = c, size = size, style = style, advance = Mathf.RoundToInt(size * 0.5f) });
            }
            this.characters = list.ToArray();
        }
        public void RequestCharactersInTexture(string characters, int size) { RequestCharactersInTexture(characters, size, FontStyle.Normal); }
        public void RequestCharactersInTexture(string characters) { RequestCharactersInTexture(characters, 0, FontStyle.Normal); }
        public bool HasCharacter(char c) { return true; }
    }

    /// <summary>Marks a member used by reflection or the editor (the annotation the engine ships).</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed partial class UsedImplicitlyAttribute : Attribute { }
}

namespace UnityEngine.UI
{
    public partial struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
        public static Navigation defaultNavigation { get { return new Navigation { mode = Mode.Automatic }; } }
    }

    public partial class Selectable
    {
        public Navigation navigation { get; set; } = Navigation.defaultNavigation;
    }

    public partial class Text
    {
        /// <summary>The stored text, without going through the text property.</summary>
        protected string m_Text { get { return this.value; } set { this.value = value ?? ""; } }

        /// <summary>Called when the font's texture was rebuilt: the text is marked for a redraw.</summary>
        public void FontTextureChanged() { SetAllDirty(); }
    }

    public partial class InputField
    {
        bool canceled;

        /// <summary>Set when the on-screen keyboard was closed with cancel; a desktop has none.</summary>
        public bool wasCanceled { get { return canceled; } }

        /// <summary>The stored text, without going through the text property.</summary>
        protected string m_Text { get { return this.value; } set { this.value = value ?? ""; } }
    }

    public abstract partial class Graphic
    {
        /// <summary>The old mesh callback: fills the mesh from the vertex helper callback.</summary>
        [Obsolete("Use OnPopulateMesh(VertexHelper vh) instead.")]
        protected virtual void OnPopulateMesh(Mesh m)
        {
            using (var vh = new VertexHelper())
            {
                OnPopulateMesh(vh);
                vh.FillMesh(m);
            }
        }
    }

    public partial class VertexHelper
    {
        public VertexHelper() { }

        /// <summary>Starts from the mesh's vertices (position, colour, uv, normal) and triangles.</summary>
        public VertexHelper(Mesh m)
        {
            if (m == null) return;
            Vector3[] positions = m.vertices;
            for (int i = 0; i < positions.Length; i++)
            {
                var v = UIVertex.simpleVert;
                v.position = positions[i];
                if (i < m.colors32.Length) v.color = m.colors32[i];
                else if (i < m.colors.Length) v.color = m.colors[i];
                if (i < m.uv.Length) v.uv0 = m.uv[i];
                if (i < m.uv2.Length) v.uv1 = m.uv2[i];
                if (i < m.normals.Length) v.normal = m.normals[i];
                verts.Add(v);
            }
            indices.AddRange(m.triangles);
        }
    }

    public static partial class LayoutUtility
    {
        public static float GetMinSize(RectTransform rect, int axis) { return axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect); }
        public static float GetFlexibleSize(RectTransform rect, int axis) { return axis == 0 ? GetFlexibleWidth(rect) : GetFlexibleHeight(rect); }
    }

    public abstract partial class LayoutGroup
    {
        Vector2 totalMinSize = Vector2.zero;
        Vector2 totalPreferredSize = Vector2.zero;
        Vector2 totalFlexibleSize = Vector2.zero;

        protected float GetTotalMinSize(int axis) { return totalMinSize[axis]; }
        protected float GetTotalPreferredSize(int axis) { return totalPreferredSize[axis]; }
        protected float GetTotalFlexibleSize(int axis) { return totalFlexibleSize[axis]; }

        /// <summary>Stores the group's own min, preferred and flexible size on the axis (0 horizontal, 1 vertical).</summary>
        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            totalMinSize[axis] = totalMin;
            totalPreferredSize[axis] = totalPreferred;
            totalFlexibleSize[axis] = totalFlexible;
            if (axis == 0) { minWidth = totalMin; preferredWidth = totalPreferred; flexibleWidth = totalFlexible; }
            else { minHeight = totalMin; preferredHeight = totalPreferred; flexibleHeight = totalFlexible; }
        }

        /// <summary>0, 0.5 or 1: where the child alignment puts the content on the axis.</summary>
        protected float GetAlignmentOnAxis(int axis)
        {
            return axis == 0 ? ((int)childAlignment % 3) * 0.5f : ((int)childAlignment / 3) * 0.5f;
        }

        /// <summary>Where content of the given size starts on the axis: the padding plus the aligned share of the spare room.</summary>
        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            float requiredSpace = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
            float availableSpace = rectTransform != null ? rectTransform.rect.size[axis] : 0f;
            float surplusSpace = availableSpace - requiredSpace;
            return (axis == 0 ? padding.left : padding.top) + surplusSpace * GetAlignmentOnAxis(axis);
        }

        /// <summary>Places the child at pos from the left (axis 0) or top (axis 1) edge with the given size.</summary>
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect == null) return;
            rect.SetInsetAndSizeFromParentEdge(axis == 0 ? RectTransform.Edge.Left : RectTransform.Edge.Top, pos, size);
        }

        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos)
        {
            if (rect == null) return;
            float size = axis == 0 ? rect.rect.width : rect.rect.height;
            rect.SetInsetAndSizeFromParentEdge(axis == 0 ? RectTransform.Edge.Left : RectTransform.Edge.Top, pos, size);
        }
    }
}

namespace TMPro
{
    using UnityEngine;

    public abstract partial class TMP_Text
    {
        /// <summary>The text's alpha (the colour's alpha).</summary>
        public float alpha
        {
            get { return color.a; }
            set { Color c = color; c.a = value; color = c; }
        }

        /// <summary>The font colour, which is the graphic's colour.</summary>
        protected Color m_fontColor
        {
            get { return color; }
            set { color = value; }
        }
    }
}
