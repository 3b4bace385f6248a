/*
 * Parses a PMX 2.0 model from the bytes that ResourcesProvider returns and builds a GameObject
 * with an MMDModel, a MeshRenderer and a MeshFilter. A single BinaryReader walks the sections in
 * file order: header, vertices, faces, textures, materials, bones, morphs, display frames, rigid
 * bodies and joints. Bone references are remapped to compact slots and stored in mesh colors, with
 * weights in tangents. Bones become a transform hierarchy with a pivot above each bone, and IK
 * chains and inherited transforms are resolved from indices to those transforms. Vertex morph
 * offsets are packed into a float texture that every material samples, and each vertex finds its
 * column through uv2.y.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace QuavoTo
{
    public class MMDLoader
    {
        /// <summary>
        /// Offsets for one vertex morph. ind and pos are parallel arrays of the same length, and
        /// idx is the morph's slot in m_morphs.
        /// </summary>
        private class VMorphData
        {
            public int idx;
            public int[] ind;
            public Vector3[] pos;
        }

        /// <summary>
        /// One IK chain link as read from the file, before it becomes an MMDModel.ikLink. limitFrom
        /// and limitTo stay zero when hasLimit is false.
        /// </summary>
        private class IKLink
        {
            public int idx;
            public bool hasLimit;
            public Vector3 limitFrom;
            public Vector3 limitTo;
        }

        /// <summary>
        /// An IK entry held by bone indices, because the effector and link bones can come later in
        /// the bone list than the bone carrying the IK flag. The indices are turned into transforms
        /// once every bone exists.
        /// </summary>
        private class IKData
        {
            public int targetIdx;
            public int effIdx;
            public int iterations;
            public float fact;
            public IKLink[] links;
        }

        /// <summary>
        /// Says that bone dstIdx takes a share k of bone srcIdx's rotation and/or translation. It
        /// is kept by index until all bone transforms exist.
        /// </summary>
        private class InheritTransform
        {
            public int srcIdx;
            public int dstIdx;
            public float k;
            public bool pos;
            public bool rot;
        }

        /// <summary>
        /// Rigid body fields in the order the reader fills them. In the file, size comes before pos
        /// and rot.
        /// </summary>
        private class RigidBody
        {
            public string name;
            public int bone;
            public byte collisionGroup;
            public ushort collisionMask;
            public RigidShapeType type;
            public Vector3 pos;
            public Vector3 rot;
            public Vector3 size;
            public float velAttenuation;
            public float rotAttenuation;
            public float mass;
            public float restriction;
            public float friction;
            public RigidKinematicState kinematicState;
        }

        private struct Joint
        {
            public string name;
            public int rigidSrc;
            public int rigidDst;
            public Vector3 pos;
            public Vector3 posMin;
            public Vector3 posMax;
            public Vector3 posSpring;
            public Vector3 rot;
            public Vector3 rotMin;
            public Vector3 rotMax;
            public Vector3 rotSpring;
        }

        /// <summary>
        /// The declaration order matches the byte value in the file: 0 is Group, 1 Vertex, 2 Bone,
        /// 3 to 7 UV0 to UV4 and 8 Material. Any other byte reaches the default case of the morph
        /// switch.
        /// </summary>
        private enum MorphType
        {
            Group,
            Vertex,
            Bone,
            UV0, UV1, UV2, UV3, UV4,
            Material
        }

        /// <summary>
        /// Cast straight from the shape byte, so 0 is a sphere, 1 a box and 2 a capsule.
        /// </summary>
        private enum RigidShapeType
        {
            Sphere,
            Box,
            Capsule,
        }

        private enum RigidKinematicState
        {
            Static,
            Dynamic,
            Aligned
        }

        /// <summary>
        /// Returns null when the data is missing or a header, skinning, index-size or morph-type
        /// check fails, and otherwise returns the built model. Each read depends on the reader
        /// position that the previous section leaves, so sections cannot be reordered or skipped
        /// without reading their bytes.
        /// </summary>
        public static MMDModel LoadPmx(string path)
        {
            var data = ResourcesProvider.LoadData(path);
            if (data == null)
                return null;

            using (var reader = new BinaryReader(new MemoryStream(data)))
            {
                // Only the first three signature bytes are compared. The fourth is read only so
                // the version float that follows lines up.
                var signature = reader.ReadBytes(4);
                if (signature[0] != 'P' || signature[1] != 'M' || signature[2] != 'X')
                    return null;
                var version = reader.ReadSingle();
                // The comparison is exact, so any version other than 2.0, such as 2.1, is
                // rejected.
                if (version != 2.0f)
                {
                    Debug.Log("Unsupported PMX version: " + version);
                    return null;
                }
                // The eight header bytes after this count are each read by name, so any other
                // count would misalign every read after it.
                var flagsLen = reader.ReadByte();
                if (flagsLen != 8)
                {
                    Debug.Log("Unsupported PMX: unsuppoerted header");
                    return null;
                }
                var textEncoding = reader.ReadByte();
                // Number of extra four-float UV sets per vertex. They are skipped in the vertex
                // loop.
                var addUVc = reader.ReadByte();
                var vertIdxSize = reader.ReadByte();
                var textureIdxSize = reader.ReadByte();
                var matIdxSize = reader.ReadByte();
                var boneIdxSize = reader.ReadByte();
                var morphIdxSize = reader.ReadByte();
                var rigidIdxSize = reader.ReadByte();
                // Only encoding 0 passes here, which matches ReadString decoding every string as
                // UTF-16.
                if (textEncoding > 0)
                {
                    Debug.Log("Unsupported PMX: unsupported text encoding");
                    return null;
                }
                var modelNameLocalized = ReadString(reader, textEncoding);
                var modelNameUniversal = ReadString(reader, textEncoding);
                var commentLocalized = ReadString(reader, textEncoding);
                var commentUniversal = ReadString(reader, textEncoding);
                var vertexCount = reader.ReadInt32();
                if (vertexCount == 0)
                {
                    Debug.Log("Unsupported PMX: no verts found");
                    return null;
                }
                var vertPos = new Vector3[vertexCount];
                var vertNorm = new Vector3[vertexCount];
                var vertUV = new Vector2[vertexCount];
                // Four bone slots per vertex, laid out flat. Slots a skin type does not fill stay
                // 0, so bone 0 is referenced whenever a vertex uses fewer than four bones.
                var vertBoneIdx = new int[vertexCount * 4];
                var vertBoneWeights = new Vector4[vertexCount];
                // x receives the float that follows each vertex's skinning block, and y later
                // receives the vertex-morph column.
                var vertMorphUV = new Vector2[vertexCount];
                for (int i = 0; i < vertexCount; ++i)
                {
                    vertPos[i] = ReadVec3(reader);
                    vertNorm[i] = ReadVec3(reader);
                    vertUV[i].x = reader.ReadSingle();
                    // V is flipped to 1 - v, so a file value of 0.25 becomes 0.75, to suit Unity's
                    // bottom-up texture V.
                    vertUV[i].y = 1.0f - reader.ReadSingle();
                   
                    // Skips 16 bytes per extra UV set. For example, addUVc 2 skips 32 bytes.
                    reader.BaseStream.Position += addUVc * 4 * 4;
                    var skinType = reader.ReadByte();
                    // 0 is one bone with weight 1, 1 and 3 blend two bones, and 2 reads four bones
                    // with four weights. Any other value aborts the load.
                    switch (skinType)
                    {
                        case 0:
                            vertBoneIdx[i * 4] = ReadIdx(reader, boneIdxSize);
                            vertBoneWeights[i].x = 1.0f;
                            break;
                        case 1:
                            vertBoneIdx[i*4] = ReadIdx(reader, boneIdxSize);
                            vertBoneIdx[i * 4+1] = ReadIdx(reader, boneIdxSize);
                            vertBoneWeights[i].x = reader.ReadSingle();
                            // Only the first weight is stored in the file. For example, 0.7 gives
                            // the second bone 0.3.
                            vertBoneWeights[i].y = 1.0f - vertBoneWeights[i].x;
                            break;
                        case 2:
                            for (int j = 0; j < 4; j++)
                                vertBoneIdx[i * 4+j] = ReadIdx(reader, boneIdxSize);
                            // The four weights are kept exactly as read, with no normalisation.
                            for (int j = 0; j < 4; j++)
                                vertBoneWeights[i][j]= reader.ReadSingle();
                            break;
                        case 3:
                            vertBoneIdx[i * 4] = ReadIdx(reader, boneIdxSize);
                            vertBoneIdx[i * 4 + 1] = ReadIdx(reader, boneIdxSize);
                            vertBoneWeights[i].x = reader.ReadSingle();
                            vertBoneWeights[i].y = 1.0f - vertBoneWeights[i].x;
                            // Type 3 is handled like type 1, and its three trailing vectors (36
                            // bytes) are skipped.
                            reader.BaseStream.Position += 3 * 3 * 4;
                            break;
                        default:
                            Debug.Log("pmx load error: invalid skining\n");
                            return null;
                    }
                    vertMorphUV[i].x = reader.ReadSingle();
                }


                // Gives each referenced bone a compact slot in first-seen order. For flat indices
                // [5,0,0,0, 3,5,0,0], bone 5 gets slot 0, bone 0 gets slot 1 and bone 3 gets slot
                // 2. The value is a float because it is written into a Color channel.
                var boneToBufferDict = new Dictionary<int, float>();
                foreach (var idx in vertBoneIdx)
                {
                    if (!boneToBufferDict.ContainsKey(idx))
                        boneToBufferDict.Add(idx, boneToBufferDict.Count);
                }
                // Each vertex's four slot numbers go into its color's r, g, b and a. The second
                // vertex above becomes (2,0,1,1).
                Color[] vertBoneIdxBuf = new Color[vertexCount];
                for (int i = 0; i < vertexCount; ++i)
                {
                    for(int j=0;j< 4 ;j++)        
                        vertBoneIdxBuf[i][j] = boneToBufferDict[vertBoneIdx[i*4+j]];
                }

                // The count is of vertex indices, three per triangle, not of triangles. The
                // per-material face counts below slice this same array.
                var faceIdxCount = reader.ReadInt32();
                var faces = new int[faceIdxCount];
                // Vertex indices are read unsigned, so a 1-byte index of 200 stays 200. Other
                // sizes abort the load.
                switch (vertIdxSize)
                {
                    case 1:
                        for (int i = 0; i < faceIdxCount; ++i)
                            faces[i] = reader.ReadByte();
                        break;
                    case 2:
                        for (int i = 0; i < faceIdxCount; ++i)
                            faces[i] = reader.ReadUInt16();
                        break;
                    case 4:
                        for (int i = 0; i < faceIdxCount; ++i)
                            faces[i] = reader.ReadInt32();
                        break;
                    default:
                        Debug.Log("pmx load error: invalid index size");
                        return null;
                }

                var mmdGO = new GameObject("mmd " + modelNameLocalized);
                var mmd = mmdGO.AddComponent<MMDModel>();
                var mr = mmdGO.gameObject.AddComponent<MeshRenderer>();
                // Reading MeshFilter.mesh gives this object its own mesh instance, which is then
                // filled below.
                var mesh = mmdGO.gameObject.AddComponent<MeshFilter>().mesh;

                mesh.Clear();
                // 32-bit indices are needed once vertex indices can pass 65535, which the 4-byte
                // index size allows.
                if (vertIdxSize == 4)
                    mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
                mesh.vertices = vertPos;
                mesh.normals = vertNorm;
                mesh.uv = vertUV;
                // Colors carry bone slots and tangents carry bone weights, not colour or tangent
                // data, for the shader to read.
                mesh.colors = vertBoneIdxBuf;
                mesh.tangents = vertBoneWeights;

                // One entry for each compact bone slot, so the array matches the numbers stored in
                // mesh colors.
                mmd.m_bonePos = new Vector4[boneToBufferDict.Count];
                mmd.m_boneRot = new Vector4[boneToBufferDict.Count];

                var sharedTextures = new SharedTextures();
                var textureCount = reader.ReadInt32();
                var textures = new Texture2D[textureCount];
                var baseDir = Path.GetDirectoryName(path);
                for (int i = 0; i < textureCount; ++i)
                {
                    // Backslashes are turned into forward slashes, and the path is resolved
                    // against the model's folder. An empty path leaves that texture entry null.
                    var textPath = ReadString(reader,textEncoding).Replace('\\', '/');
                    if (textPath.Length > 0)
                        textures[i] = sharedTextures.Load(Path.Combine(baseDir, textPath));
                }
                
                var materialCount = reader.ReadInt32();
                var materials = new Material[materialCount];
                
                // One submesh per material. faceOffset walks through consecutive ranges of faces,
                // so face counts of 300 and 120 take indices [0,300) and [300,420).
                mesh.subMeshCount = materialCount;
                int faceOffset = 0;
                for (int i = 0; i < materialCount; ++i)
                {
                    var matName = ReadString(reader, textEncoding);
                    var eng = ReadString(reader, textEncoding);
                    var diffuseColor = ReadVec3(reader);
                    var alpha = reader.ReadSingle();
                    var specularColor = ReadVec3(reader);
                    var specularCoeff = reader.ReadSingle();
                    if (specularCoeff <= 0.0f)
                    {
                        // 反射係数が 0 以下の場合スペキュラなしで扱う。
                        specularColor.Set(0.0f, 0.0f, 0.0f);
                        // With the colour zeroed, the coefficient written to _SpecularColor.w
                        // becomes 1 instead of the value read.
                        specularCoeff = 1.0f;
                    }

                    var ambientColor = ReadVec3(reader);
                    var drawFlags = reader.ReadByte();
                    var edgeColor = ReadVec3(reader);
                    var edgeAlpha = reader.ReadSingle();
                    var edgeScale = reader.ReadSingle();
             
                    var texIndex = ReadIdx(reader, textureIdxSize);
                    var envIndex = ReadIdx(reader, textureIdxSize);
                    var envFlag = reader.ReadByte();
                    var toonFlag = reader.ReadByte();
                    // When toonFlag is 0, the next value is a texture index sized by
                    // textureIdxSize. Otherwise it is a single signed byte that numbers a shared
                    // toon texture.
                    var toonIndex = (toonFlag == 0) ? ReadIdx(reader, textureIdxSize) : reader.ReadSByte();
                    var meta = ReadString(reader, textEncoding);
                    var faceCount = reader.ReadInt32();
                    mesh.SetTriangles(Slice(faces, faceOffset, faceCount), i);
                    faceOffset += faceCount;
                    var material = materials[i] = new Material(Shader.Find("PMX Shader"));
                    material.name = matName;
                    material.SetVector("_DiffuseColor", new Vector4(diffuseColor.x, diffuseColor.y, diffuseColor.z, alpha));
                    material.SetVector("_AmbientColor", new Vector4(ambientColor.x, ambientColor.y, ambientColor.z, 1f));
                    material.SetVector("_SpecularColor", new Vector4(specularColor.x, specularColor.y, specularColor.z, specularCoeff));
                    // A negative index, such as a 1-byte 0xFF read as -1, or a texture that failed
                    // to load leaves _MainTex unset.
                    if (texIndex >= 0 && textures[texIndex]!=null)
                    {                       
                        // The main texture repeats, while the toon texture below is clamped so its
                        // lookup does not wrap.
                        textures[texIndex].wrapModeU = textures[texIndex].wrapModeV = TextureWrapMode.Repeat;
                        material.SetTexture("_MainTex", textures[texIndex]);
                    }
                    Texture2D toonTex = null;
                    if (toonFlag > 0)
                    {
                        // Shared toon n is named with n+1 in two digits, so 0 gives toon01.bmp. It
                        // is looked for next to the model first and then under mmd/toon/.
                        var toonPath = "toon" + (toonIndex + 1).ToString("D2")+".bmp";
                        toonTex = sharedTextures.Load(Path.Combine(baseDir, toonPath));
                        if (toonTex == null)
                        {
                            toonTex = sharedTextures.Load("mmd/toon/" + toonPath);
                        }
                    }
                    else if (toonIndex >= 0 && textures[toonIndex]!=null) {
                        toonTex = textures[toonIndex];
                    }
                    if (toonTex != null)
                    {
                        toonTex.wrapModeU = toonTex.wrapModeV = TextureWrapMode.Clamp;
                        material.SetTexture("_ToonTex", toonTex);
                    }
                    if (envFlag > 0 && envIndex >= 0 && textures[envIndex] != null)
                    {
                        material.SetTexture("_EnvTex", textures[envIndex]);
                        // Mode 1 sets x=1 and mode 2 sets y=1. Mode 0, a negative index or a
                        // missing texture leaves both _EnvTex and _EnvMode unset.
                        material.SetVector("_EnvMode",new Vector4(envFlag==1 ? 1.0f: 0.0f,envFlag==2 ? 1.0f : 0.0f));
                    }    
                    // Bit 0 of the draw flags turns off culling so both faces of the material are
                    // drawn.
                    if ((drawFlags & 1) != 0)
                        material.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Off);
                }

                var boneCount = reader.ReadInt32();
                mmd.m_bones = new MMDModel.BoneData[boneCount];
                var iks = new List<IKData>();
                var inheritTransforms = new List<InheritTransform>();
                for (int i = 0; i < boneCount; ++i)
                {
                    var bone = mmd.m_bones[i] = new MMDModel.BoneData();
                    bone.name = ReadString(reader, textEncoding);
                    var eng = ReadString(reader, textEncoding);
                    var pos = ReadVec3(reader);
                    bone.parent = ReadIdx(reader, boneIdxSize);
                    var layer = reader.ReadInt32();
                    // Transforms are created unparented at their world position. Parenting waits
                    // until the loop below, because a parent index can point further down the
                    // list.
                    bone.transform = new GameObject(bone.name).transform;
                    bone.transform.position = pos;
                    if (boneToBufferDict.ContainsKey(i))
                        bone.bufferIdx = (int)boneToBufferDict[i];

                    // These flag bits decide which optional blocks follow. Blocks the loader does
                    // not keep are still read, so the next field starts at the right byte: an
                    // index or a vector at 0x0001, one vector at 0x0400, two at 0x0800 and an int
                    // at 0x2000.
                    var flags = reader.ReadUInt16();
                    if ((flags & 0x0001) != 0)
                        ReadIdx(reader, boneIdxSize);
                    else
                        ReadVec3(reader);
                    bool inheritRotation = (flags & 0x0100) != 0;
                    bool inheritTranslation = (flags & 0x0200) != 0;
                    if (inheritRotation || inheritTranslation)
                    {
                        var info = new InheritTransform();
                        info.srcIdx = ReadIdx(reader, boneIdxSize);
                        info.dstIdx = i;
                        info.k = reader.ReadSingle();
                        info.pos = inheritTranslation;
                        info.rot = inheritRotation;
                        // An inheritance with a negative source index is read but not recorded.
                        if (info.srcIdx >= 0)
                            inheritTransforms.Add(info);
                    }
                    if ((flags & 0x0400) != 0)
                        ReadVec3(reader);
                    if ((flags & 0x0800) != 0)
                    {
                        ReadVec3(reader);
                        ReadVec3(reader);
                    }
                    if ((flags & 0x2000) != 0)
                        reader.ReadInt32();

                    // Bit 0x0020 marks this bone as the IK bone. It is followed by the effector
                    // index, the iteration count, a float factor and the links.
                    if ((flags & 0x0020) != 0)
                    {
                        // IK
                        var ik = new IKData();
                        ik.targetIdx = i;
                        ik.effIdx = ReadIdx(reader, boneIdxSize);
                        ik.iterations = reader.ReadInt32();
                        ik.fact = reader.ReadSingle() ;
                        var numLink = reader.ReadInt32();
                        ik.links = new IKLink[numLink];                    
                        for (int ilink = 0; ilink < numLink; ++ilink)
                        {
                            var link = ik.links[ilink] = new IKLink();
                            link.idx = ReadIdx(reader, boneIdxSize);
                            // Limit vectors are present only when this byte is nonzero.
                            link.hasLimit = reader.ReadByte() != 0;
                            if (link.hasLimit)
                            {
                                link.limitFrom = ReadVec3(reader);
                                link.limitTo = ReadVec3(reader);
                            }
                        }
                        iks.Add(ik);
                    }
                }

                foreach (var bone in mmd.m_bones)
                {
                    var pos = bone.transform.position;
                    // Bones with a negative parent index are attached to the model's own
                    // transform.
                    var parent = (bone.parent >= 0) ? mmd.m_bones[bone.parent].transform : mmd.transform;
                    bone.transform.SetParent(parent);
                    // The file position is reassigned after parenting, so each bone keeps its
                    // world position from the file.
                    bone.transform.position = pos;
                }
                // Parent for one empty transform per IK, named after the IK bone, stored as the
                // IK's anim.
                var ikState = new GameObject("ikstate").transform;
                ikState.SetParent(mmd.transform);
                mmd.m_iks = new MMDModel.IK[iks.Count];
                for (int iik=0;iik<iks.Count;++iik)
                {
                    var ik = iks[iik];
                    var ikinfo = mmd.m_iks[iik] = new MMDModel.IK
                    {
                        target = mmd.m_bones[ik.targetIdx].transform,
                        eff = mmd.m_bones[ik.effIdx].transform,
                        iterations = ik.iterations,
                        fact = ik.fact,
                        links = new MMDModel.ikLink[ik.links.Length]
                    };
                    var anim = ikinfo.anim = new GameObject(ikinfo.target.name).transform;
                    anim.SetParent(ikState);
                    for (int i = 0; i < ik.links.Length; ++i)
                    {
                        var link = ik.links[i];
                        var limitMode = link.hasLimit ? MMDModel.ikLink.LimitMode.XYZ : MMDModel.ikLink.LimitMode.No;
                        // A limit whose y and z bounds are all within 0.001 of zero is treated as
                        // a single-axis X limit. For example, from (-1,0,0) to (-0.01,0,0) gives
                        // LimitMode.X, while any nonzero y or z bound keeps XYZ.
                        if (link.hasLimit && Mathf.Abs(link.limitFrom.y) < 0.001f && Mathf.Abs(link.limitTo.y) < 0.001f
                            && Mathf.Abs(link.limitFrom.z) < 0.001f && Mathf.Abs(link.limitTo.z) < 0.001f)
                            limitMode = MMDModel.ikLink.LimitMode.X;
                        ikinfo.links[i] = new MMDModel.ikLink
                        {
                            target = mmd.m_bones[link.idx].transform,
                            limitMode = limitMode,
                            limitFrom = link.limitFrom,
                            limitTo = link.limitTo
                        };
                    }
                }
                // for pivot alignment
                foreach (var bone in mmd.m_bones)
                {
                    // Inserts a pivot between each bone and its parent. The pivot takes the bone's
                    // local position and the bone is reset to local zero, so the world pose does
                    // not change. For a bone at world (0,1,0) under a parent at (0,0.5,0), the
                    // pivot sits at local (0,0.5,0) and offset becomes (0,-1,0).
                    bone.offset = -bone.transform.position;
                    var pos = bone.transform.localPosition;
                    var pivot = new GameObject(bone.name + "__pivot").transform;
                    // bone.transform.parent is still the parent bone here, not its pivot. The
                    // parent keeps its world position, so the child's local position read above
                    // stays valid whatever the processing order.
                    pivot.SetParent(bone.transform.parent);
                    bone.transform.SetParent(pivot);
                    bone.transform.localPosition = new Vector3(0,0,0);
                    pivot.localPosition = pos;
                }               
                // Source and destination indices are resolved to transforms now that every bone
                // exists.
                mmd.m_inheritTransforms = new MMDModel.InheritTransform[inheritTransforms.Count];
                for (int i=0;i<inheritTransforms.Count;++i)
                {
                    var info = inheritTransforms[i];
                    var src = mmd.m_bones[info.srcIdx].transform;
                    var dst = mmd.m_bones[info.dstIdx].transform;
                    mmd.m_inheritTransforms[i] = new MMDModel.InheritTransform
                    {
                        src = src,
                        dst = dst,
                        pos = info.pos,
                        rot = info.rot,
                        k = info.k
                    };
                }
                // Every morph gets an empty child of this object as its source.
                var morphState = new GameObject("morphs").transform;
                morphState.SetParent(mmd.transform);

                var vmorphs = new List<VMorphData>();
                var morphCount = reader.ReadInt32();
                mmd.m_morphs = new MMDModel.Morph[morphCount];
                for (int i = 0; i < morphCount; ++i)
                {
                    var name = ReadString(reader, textEncoding);
                    var eng = ReadString(reader, textEncoding);
                    var panel = reader.ReadByte();
                    // The type byte is cast without a range check. An out-of-range value reaches
                    // the default case and ends the load with null.
                    var type = (MorphType)reader.ReadByte();
                    var dataCount = reader.ReadInt32();
                    
                    switch (type)
                    {
                        case MorphType.Group:
                            {
                                mmd.m_morphs[i] = new MMDModel.GroupMorph();
                                for (int j = 0; j < dataCount; ++j)
                                {
                                    var idx = ReadIdx(reader, morphIdxSize);
                                    var param = reader.ReadSingle();
                                }
                                break;
                            }
                        case MorphType.Vertex:
                            {
                                // offset starts as this morph's ordinal among vertex morphs. It
                                // becomes a texel offset once the row length is known.
                                mmd.m_morphs[i] = new MMDModel.VertexMorph { offset = vmorphs.Count };
                                var vmorph = new VMorphData();
                                vmorph.idx = i;
                                vmorph.ind = new int[dataCount];
                                vmorph.pos = new Vector3[dataCount];
                                for (int j = 0; j < dataCount; ++j)
                                {
                                    // Vertex indices here are unsigned, like the face indices.
                                    var idx = ReadUIdx(reader, vertIdxSize);
                                    var param = ReadVec3(reader);
                                    vmorph.ind[j] = idx;
                                    vmorph.pos[j] = param;
                                }
                                vmorphs.Add(vmorph);
                                break;
                            }
                        case MorphType.UV0:
                        case MorphType.UV1:
                        case MorphType.UV2:
                        case MorphType.UV3:
                        case MorphType.UV4:
                            {
                                mmd.m_morphs[i] = new MMDModel.UVMorph();
                                for (int j = 0; j < dataCount; ++j)
                                {
                                    var idx = ReadUIdx(reader, vertIdxSize);
                                    var param0 = reader.ReadSingle();
                                    var param1 = reader.ReadSingle();
                                    // Each UV morph entry stores four floats. Two are read and the
                                    // other 8 bytes are skipped.
                                    reader.BaseStream.Position += 8;
                                }
                                break;
                            }
                        case MorphType.Material:
                            {
                                mmd.m_morphs[i] = new MMDModel.MatMorph();
                                for (int j = 0; j < dataCount; ++j)
                                {
                                    var idx = ReadIdx(reader, matIdxSize);
                                    var oper = reader.ReadByte();
                                    var diffuse = ReadVec3(reader);
                                    var alpha = reader.ReadSingle();
                                    var specular = ReadVec3(reader);
                                    var specularity = reader.ReadSingle();
                                    var amb = ReadVec3(reader);
                                    var edgeColor = ReadVec3(reader);
                                    var edgeAlpha = reader.ReadSingle();
                                    var edgeSize = reader.ReadSingle();
                                    // The three 16-byte skips step over the last 48 bytes of each
                                    // material morph entry.
                                    reader.BaseStream.Position += 16;
                                    reader.BaseStream.Position += 16;
                                    reader.BaseStream.Position += 16;
                                }
                                break;
                            }
                        case MorphType.Bone:
                            {
                                mmd.m_morphs[i] = new MMDModel.BoneMorph();
                                for (int j = 0; j < dataCount; ++j)
                                {
                                    var idx = ReadIdx(reader, boneIdxSize);
                                    var pos = ReadVec3(reader);
                                    // A bone morph entry is a bone index, a translation vector and
                                    // a rotation quaternion read as x, y, z, w.
                                    var q = new Quaternion(
                                        reader.ReadSingle(),
                                        reader.ReadSingle(),
                                        reader.ReadSingle(),
                                        reader.ReadSingle()
                                    );
                                }
                                break;
                            }
                        default:
                            Debug.Log("Unsupported morph type: " + type.ToString());
                            return null;
                    }
                    var morphGO = new GameObject(name).transform;
                    mmd.m_morphs[i].source = morphGO;
                    morphGO.SetParent(morphState);
                }
                // Gives each vertex touched by any vertex morph a column starting at 1. Column 0
                // is never written, so it stays zero, and vertices with no morph keep uv2.y at 0
                // and read a zero offset.
                var vmorphToBufDic = new Dictionary<int, int>();
                foreach (var vm in vmorphs)
                {
                    foreach (int index in vm.ind)
                    {
                        if (!vmorphToBufDic.ContainsKey(index))
                            vmorphToBufDic.Add(index, vmorphToBufDic.Count + 1);
                    }
                }
                // One row per vertex morph: the reserved column 0 plus one column for each
                // distinct morphed vertex.
                var rowLength = vmorphToBufDic.Count+1;
                var texXCount = 512;
                var numData = vmorphs.Count * rowLength;
                while (numData > texXCount * texXCount) texXCount *= 2;
                var texYCount = Math.Max(1, (numData + texXCount - 1) / texXCount);
                // Four floats per texel, one for each of r, g, b and a.
                var buffer = new float[texXCount * texYCount * 4];
                mmd.m_vmorphBuf = new Vector4[16];
                mmd.m_vmorphCount.y = texXCount;
                mmd.m_vmorphCount.z = texYCount;
                foreach (var morph in mmd.m_morphs)
                {
                    if (morph is MMDModel.VertexMorph)
                        (morph as MMDModel.VertexMorph).offset *= rowLength;
                }
                int morphI = 0;
                foreach (var vmorph in vmorphs)
                {
                    for (int i = 0; i < vmorph.ind.Length; ++i)
                    {
                        var p = vmorph.pos[i];
                        // Texel index is the morph's row start plus the vertex's column, times 4
                        // for the float layout. Only x, y and z are written, so the alpha float
                        // stays 0.
                        var index = (morphI * rowLength + vmorphToBufDic[vmorph.ind[i]]) * 4;
                        buffer[index+0] = p.x;
                        buffer[index+1] = p.y;
                        buffer[index+2] = p.z;
                    }
                    ++morphI;
                }
                for (int iVert=0;iVert< vertexCount;++iVert)
                {
                    int j;
                    // uv2.y holds the vertex's column, while uv2.x keeps the float read after
                    // skinning.
                    if (vmorphToBufDic.TryGetValue(iVert, out j))
                        vertMorphUV[iVert].y = j;
                }


                var vmorphTex = new Texture2D(texXCount, texYCount, TextureFormat.RGBAFloat, false);
                // Point filtering and clamping make each sample return one texel's exact offset
                // with no blending between vertices.
                vmorphTex.filterMode = FilterMode.Point;
                vmorphTex.wrapMode = TextureWrapMode.Clamp;
            
                // The float buffer is copied byte for byte into the RGBAFloat layout, 16 bytes per
                // texel. Apply(false, true) uploads it without mipmaps and drops the CPU copy.
                byte[] pixels = new byte[buffer.Length * 4];
                Buffer.BlockCopy(buffer, 0, pixels, 0, pixels.Length);
                vmorphTex.LoadRawTextureData(pixels);
                vmorphTex.Apply(false, true);
                foreach (var material in materials)
                {
                    material.SetTexture("_VMorphTex", vmorphTex);
                }


                // uv2 must be assigned before UploadMeshData(true), because that call makes the
                // mesh no longer readable.
                mesh.uv2 = vertMorphUV;
                mesh.UploadMeshData(true);
                mr.materials = materials;
                mmd.m_materials = materials;

                // Display frames are read through to reach the rigid bodies. Each element's index
                // width depends on whether it names a morph or a bone.
                var frameCount = reader.ReadInt32();
                for (int i = 0; i < frameCount; ++i)
                {
                    var frameName = ReadString(reader, textEncoding);
                    var eng = ReadString(reader, textEncoding);
                    var special = reader.ReadByte();
                    var elementCount = reader.ReadInt32();
                    for (int j = 0; j < elementCount; ++j)
                    {
                        var isMorph = reader.ReadByte();
                        ReadIdx(reader, isMorph > 0 ? morphIdxSize : boneIdxSize);
                    }
                }

                // Rigid bodies are read in file order. The shape size is read before position and
                // rotation.
                var rigidCount = reader.ReadInt32();
                var rigids = new RigidBody[rigidCount];
                    
                for (int i = 0; i < rigidCount; ++i)
                {
                    rigids[i] = new RigidBody()
                    {
                        name = ReadString(reader,textEncoding),
                    };
                    var eng = ReadString(reader, textEncoding);
                    rigids[i].bone = ReadIdx(reader, boneIdxSize);
                    rigids[i].collisionGroup = reader.ReadByte();
                    rigids[i].collisionMask = reader.ReadUInt16();
                    rigids[i].type = (RigidShapeType)reader.ReadByte();
                    rigids[i].size = ReadVec3(reader);
                    rigids[i].pos = ReadVec3(reader);
                    rigids[i].rot = ReadVec3(reader);
                    rigids[i].mass = reader.ReadSingle();
                    rigids[i].velAttenuation = reader.ReadSingle();
                    rigids[i].rotAttenuation = reader.ReadSingle();
                    rigids[i].restriction = reader.ReadSingle();
                    rigids[i].friction = reader.ReadSingle();
                    rigids[i].kinematicState = (RigidKinematicState)reader.ReadByte();
                }
               
                var jointCount = reader.ReadInt32();
                var joints = new Joint[jointCount];
                
                for (int i = 0; i < jointCount; ++i)
                {
                    // Joint is a struct, so a ref to the array element is needed for these
                    // assignments to land in the array rather than in a copy.
                    ref Joint joint = ref joints[i]; 
                    joint.name = ReadString(reader, textEncoding);
                    var eng = ReadString(reader, textEncoding);
                    var type = reader.ReadByte();
                    // A joint type other than 0 ends parsing early. The model built so far is
                    // returned, and the remaining joints stay at their defaults.
                    if (type != 0)
                    {
                        // now, unknown joint type
                        return mmd;
                    }
                    joint.rigidSrc = ReadIdx(reader, rigidIdxSize);
                    joint.rigidDst = ReadIdx(reader, rigidIdxSize);
                    joint.pos = ReadVec3(reader);
                    joint.rot = ReadVec3(reader);
                    joint.posMin = ReadVec3(reader);
                    joint.posMax = ReadVec3(reader);
                    joint.rotMin = ReadVec3(reader);
                    joint.rotMax = ReadVec3(reader);
                    joint.posSpring = ReadVec3(reader);
                    joint.rotSpring = ReadVec3(reader);
                }
                                           
             
                return mmd;
            }
        }

        /// <summary>
        /// Reads three floats as x, y and z.
        /// </summary>
        private static Vector3 ReadVec3(BinaryReader r)
        {
            return new Vector3(
                r.ReadSingle(),
                r.ReadSingle(),
                r.ReadSingle()
                );
        }

        /// <summary>
        /// Signed reads, so a 1-byte 0xFF or 2-byte 0xFFFF returns -1. The callers treat a negative
        /// value as no parent, texture or source. An unknown size returns 0 and reads nothing.
        /// </summary>
        private static int ReadIdx(BinaryReader r, int size)
        {
            switch (size)
            {
                case 1: return r.ReadSByte();
                case 2: return r.ReadInt16();
                case 4: return r.ReadInt32();
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Unsigned for 1- and 2-byte sizes, so vertex indices above 127 or 32767 keep their value.
        /// A 4-byte index is read as a signed int.
        /// </summary>
        private static int ReadUIdx(BinaryReader r, int size)
        {
            switch (size)
            {
                case 1: return r.ReadByte();
                case 2: return r.ReadUInt16();
                case 4: return r.ReadInt32();
                default:
                    return 0;
            }
        }

        /// <summary>
        /// A length-prefixed byte run decoded as UTF-16 little-endian whatever the encoding
        /// argument. A length of zero or less returns an empty string without reading further.
        /// </summary>
        private static string ReadString(BinaryReader r, int encoding)
        {
            var length = r.ReadInt32();
            if (length <= 0)
                return "";
            return Encoding.Unicode.GetString(r.ReadBytes(length));
        }

        /// <summary>
        /// Copies length elements starting at offset into a new array. Array.Copy throws if the
        /// range runs past the end of source.
        /// </summary>
        private static T[] Slice<T>(T[] source, int offset, int length)
        {
            var result = new T[length];
            Array.Copy(source, offset, result, 0, length);
            return result;
        }
    }
}
