/*
 * Drives an MMD-style model each frame by computing bone poses and vertex-morph weights on the CPU
 * and pushing them into every material as shader arrays. Update first packs the active vertex
 * morphs into m_vmorphBuf. It then runs UpdateBoneBuffer, which solves the IK chains by rotating
 * link transforms, copies inherited position and rotation from source to destination bones, and
 * writes each buffered bone's model-space position and rotation into m_bonePos and m_boneRot.
 * Morph weights and the IK on/off switch are both read from the local x of helper transforms, so
 * they can be animated like any transform.
 */
namespace QuavoTo
{
using System;
using System.Linq;

using UnityEngine;

/// <summary>
/// MMD model component.
/// </summary>
[ExecuteInEditMode]
public class MMDModel : MonoBehaviour
{
    /// <summary>
    /// Bone data.
    /// </summary>
    [Serializable]
    internal class BoneData
    {
        public string       name;
        public int          parent;
        /// <summary>
        /// Local offset that is rotated into model space and added to the bone position when the
        /// pose is written.
        /// </summary>
        public Vector3      offset;
        public Transform    transform;
        /// <summary>
        /// Slot in m_bonePos and m_boneRot; the default -1 keeps a bone out of the shader arrays.
        /// </summary>
        public int          bufferIdx = -1;
    }

    /// <summary>
    /// Morph data.
    /// </summary>
    [Serializable]
    public class Morph
    {
        public string name { get { return source.name; } }
        /// <summary>
        /// Writing a Vector2 resets local y and z to zero; the weight is only local x, so anything
        /// that moves this transform changes the weight.
        /// </summary>
        public float value { get { return source.localPosition.x; } set { source.localPosition = new Vector2(value, 0.0f); } }
        public Transform source;
    }

    /// <summary>
    /// offset is sent alongside the weight, in the y of each packed vertex-morph entry.
    /// </summary>
    [Serializable] internal class VertexMorph   : Morph { public float offset; };
    [Serializable] internal class GroupMorph    : Morph {}
    [Serializable] internal class UVMorph       : Morph {}
    [Serializable] internal class MatMorph      : Morph {}
    [Serializable] internal class BoneMorph     : Morph {}

    /// <summary>
    /// IK link data.
    /// </summary>
    [Serializable]
    internal class ikLink
    {
        public enum LimitMode
        {
            No  = 0,
            /// <summary>
            /// Only X has its own path in UpdateIK; No and XYZ both take the unrestricted
            /// axis-angle rotation.
            /// </summary>
            X   = 1,
            XYZ = 2
        }

        public Transform    target;
        public LimitMode    limitMode;
        /// <summary>
        /// Only limitFrom.x and limitTo.x are read, and they are used as bounds in radians for
        /// X-limited links.
        /// </summary>
        public Vector3      limitFrom;
        public Vector3      limitTo;
    }

    /// <summary>
    /// IK data.
    /// </summary>
    [Serializable]
    internal class IK
    {
        /// <summary>
        /// The chain is solved only while anim's local x is below 0.5, so moving it to 1 switches
        /// this IK off.
        /// </summary>
        public bool active { get { return anim.localPosition.x < 0.5f; } }

        public Transform    target;
        public Transform    eff;
        public int          iterations;
        /// <summary>
        /// Per-step cap factor: a link turns at most fact * (iteration + 1) * 4 radians in one
        /// step.
        /// </summary>
        public float        fact;
        public ikLink[]     links;
        public Transform    anim;
    }

    /// <summary>
    /// Transform with extension.
    /// </summary>
    [Serializable]
    internal class InheritTransform
    {
        public Transform    src;
        public Transform    dst;
        public bool         pos;
        public bool         rot;
        /// <summary>
        /// Blend factor: position is scaled by k, and rotation is slerped from identity by k
        /// without clamping, so values outside 0..1 extrapolate.
        /// </summary>
        public float        k;
    }

    [SerializeField] internal BoneData[]        m_bones;
    /// <summary>
    /// Indexed by BoneData.bufferIdx; the whole array is uploaded, not only the slots written this
    /// frame.
    /// </summary>
    [SerializeField] internal Vector4[]         m_bonePos;
    [SerializeField] internal Vector4[]         m_boneRot;
    [SerializeField] internal Material[]        m_materials;
    [SerializeField] internal Morph[]           m_morphs;
    [SerializeField] internal Vector4[]         m_vmorphBuf;
    /// <summary>
    /// Only x is used; it holds the number of current entries at the front of m_vmorphBuf.
    /// </summary>
    [SerializeField] internal Vector4           m_vmorphCount;
    [SerializeField] internal IK[]              m_iks;
    [SerializeField] internal InheritTransform[]m_inheritTransforms;

    public bool showBones = true;

    /// <summary>
    /// Morph list.
    /// </summary>
    public Morph[] Morphs
    {
        get
        {
            return m_morphs;
        }
    }

    /// <summary>
    /// Model 位置
    /// </summary>
    public Vector3 pos
    {
        get { return transform.localPosition; }
        set { transform.localPosition = value; }
    }

    /// <summary>
    /// Model 旋转
    /// </summary>
    public Quaternion rot
    {
        get { return transform.localRotation; }
        set { transform.localRotation = value; }
    }

    /// <summary>
    /// Blocks construction with new from outside the class.
    /// </summary>
    private MMDModel()
    {
    }

    /// <summary>
    /// Order matters: IK and inherited transforms change the bone transforms before their poses are
    /// sampled, so the uploaded arrays reflect both.
    /// </summary>
    private void UpdateBoneBuffer()
    {
        if (m_materials == null) return;

        // The inverse of the model's world rotation turns bone world rotations into model space.
        var invRot = Quaternion.Inverse(transform.rotation);

        // IK

        UpdateIK();

        // inherit transform

        foreach (var it in m_inheritTransforms)
        {
            if (it.pos) it.dst.localPosition = it.src.localPosition * it.k;
            // With k = 0.5 the destination gets half the source rotation; with k = -1 it gets the
            // inverse.
            if (it.rot) it.dst.localRotation = Quaternion.SlerpUnclamped(Quaternion.identity, it.src.localRotation, it.k);
        }

        // pose

        foreach (var t in m_bones)
        {
            if (t.bufferIdx >= 0)
            {
                var wpos = transform.InverseTransformPoint(t.transform.position);
                var wrot = invRot * t.transform.rotation;

                // Stores the bone's model-space position plus its offset rotated by the
                // model-space rotation; w is left at 0.
                m_bonePos[t.bufferIdx] = wpos + wrot * t.offset;
                m_boneRot[t.bufferIdx] = new Vector4(wrot.x, wrot.y, wrot.z, wrot.w);
            }
        }

        // update materials

        foreach (var m in m_materials)
        {
            // Both arrays go to every material each frame, so all materials share one pose.
            m.SetVectorArray("_BonePos", m_bonePos);
            m.SetVectorArray("_BoneRot", m_boneRot);
        }
    }

    /// <summary>
    /// Gathers the weights of vertex morphs at or above 0.001 into the front of m_vmorphBuf;
    /// entries past the count keep values from earlier frames, and only the first n are current.
    /// </summary>
    private void UpdateMorphs()
    {
        if (m_morphs == null) return;

        // update vertex morphs

        int n = 0;
        foreach (var m in m_morphs)
        {
            var vm = m as VertexMorph;
            if (vm != null)
            {
                // Once the buffer is full, further active morphs are dropped; the loop keeps
                // running but writes nothing.
                if (n >= m_vmorphBuf.Length || vm.value < 0.001f) continue;

                m_vmorphBuf[n].x = vm.value;
                m_vmorphBuf[n].y = vm.offset;
                n++;
            }
        }
        m_vmorphCount.x = n;

        // update materials

        foreach (var m in m_materials)
        {
            m.SetVectorArray("_VMorphs", m_vmorphBuf);
            m.SetVector("_VMorphsCount", m_vmorphCount);
        }
    }

    /// <summary>
    /// For each active chain, repeatedly rotates each link so the link-to-effector direction turns
    /// toward the link-to-target direction.
    /// </summary>
    private void UpdateIK()
    {
        if (m_iks == null) return;

        foreach (var ik in m_iks)
        {
            if (!ik.active) continue;

            // The target position is sampled once, before iterating, and reused for every step.
            var baseTarget = ik.target.position;

            // head toward

            for (int j = 0; j < ik.iterations; j++)
            {
                foreach (var l in ik.links)
                {
                    var p = l.target.position;
                    var t = Normalize(baseTarget - p);
                    var e = Normalize(ik.eff.position - p);

                    // same rotation

                    if ((e - t).sqrMagnitude < 1e-7f)
                    {
                        // The effector already points at the target from this link; setting j ends
                        // the outer loop too, so the whole chain stops.
                        j = ik.iterations;
                        break;
                    }

                    // calc rot

                    var f = Mathf.Min(Mathf.Acos(Mathf.Clamp(Vector3.Dot(e, t), -1.0f, 1.0f)), ik.fact * (j + 1) * 4);
                    // The rotation axis is expressed in the link's local space so it can be
                    // post-multiplied onto localRotation.
                    var c = Normalize(l.target.InverseTransformDirection(Vector3.Cross(e, t)));
                    Quaternion r;
                    if (l.limitMode == ikLink.LimitMode.X)
                    {
                        // calc rotation angle

                        if (c.x < 0.0f)
                        {
                            // X-limited links turn about local X only, in the direction the axis's
                            // x points.
                            f = -f;
                        }
                        r = l.target.localRotation * QuaternionX(f);

                        // restrict angle

                        float angle = Mathf.Atan2(r.w * r.x + r.y * r.z, 0.5f - r.x * r.x - r.z * r.z);
                        // The X angle is taken back out of the combined rotation, limited, and
                        // rebuilt as a pure X rotation, which drops any Y or Z part.
                        angle = RestrictAngle(angle, l.limitFrom.x, l.limitTo.x);
                        r = QuaternionX(angle);
                    }
                    else
                    {
                        r = l.target.localRotation * Quaternion.AngleAxis(f * Mathf.Rad2Deg, c);
                    }

                    // update transform

                    l.target.localRotation = r;
                }
            }
        }
    }

    /// <summary>
    /// Falls back to +X for lengths under 1e-6 instead of dividing by a near-zero length.
    /// </summary>
    private static Vector3 Normalize(Vector3 v)
    {
        var len = v.magnitude;
        return (len >= 1e-6f) ? (v * (1.0f / len)) : new Vector3(1.0f, 0.0f, 0.0f);
    }

    /// <summary>
    /// Rotation about X by angle radians, built from the half angle.
    /// </summary>
    private Quaternion QuaternionX(float angle)
    {
        angle *= 0.5f;
        return new Quaternion(Mathf.Sin(angle), 0.0f, 0.0f, Mathf.Cos(angle));
    }

    /// <summary>
    /// An out-of-range angle is reflected back across the bound it passed, or clamped to that bound
    /// if the reflection overshoots the other one. With from -1 and to 1, -1.5 becomes -0.5, while
    /// -4 becomes -1.
    /// </summary>
    private float RestrictAngle(float a, float from, float to)
    {
        if (a < from)
        {
            float ta = 2.0f * from - a;
            a = (ta <= to) ? ta : from;
        }
        if (a > to)
        {
            float ta = 2.0f * to - a;
            a = (ta >= from) ? ta : to;
        }
        return a;
    }

    /// <summary>
    /// Set morph value.
    /// </summary>
    public bool SetMorph(string name, float value)
    {
        // Sets the first morph whose source transform has this name.
        if (m_morphs == null || string.IsNullOrEmpty(name)) return false;

        foreach (var m in m_morphs)
        {
            if (m.name == name)
            {
                m.value = value;
                return true;
            }
        }
        return false;
    }


    /// <summary>
    /// Use this for early initialization.
    /// </summary>
    void Start()
    {
    }

    /// <summary>
    /// Use this to update data every frame.
    /// </summary>
    void Update()
    {
        // Morphs go first, then the pose; with [ExecuteInEditMode] this also runs in the editor.
        UpdateMorphs();
        UpdateBoneBuffer();
    }
}
}
