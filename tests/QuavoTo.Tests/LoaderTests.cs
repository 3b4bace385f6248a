using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using QuavoTo;
using UnityEngine;
using Xunit;

/// <summary>
/// The loaders the game's tools and resources call (models, motions, 2D animations, packs, textures, sounds), each on
/// small real files built here.
/// </summary>
public class LoaderTests : IDisposable
{
    readonly ResourcesProvider m_saved = ResourcesProvider.provider;

    public void Dispose()
    {
        ResourcesProvider.provider = m_saved;
    }

    // Resources by name, as a provider hands them to the loaders.
    class Files : ResourcesProvider
    {
        public readonly Dictionary<string, byte[]> Data = new Dictionary<string, byte[]>();

        protected override byte[] LoadDataImplementation(string name)
        {
            byte[] d;
            return Data.TryGetValue(name, out d) ? d : null;
        }
    }

    static Files Provide(params object[] nameAndBytes)
    {
        var files = new Files();
        for (int i = 0; i < nameAndBytes.Length; i += 2)
        {
            files.Data[(string)nameAndBytes[i]] = (byte[])nameAndBytes[i + 1];
        }
        ResourcesProvider.provider = files;
        return files;
    }

    static byte[] Bytes(Action<BinaryWriter> write)
    {
        var m = new MemoryStream();
        using (var w = new BinaryWriter(m))
        {
            write(w);
        }
        return m.ToArray();
    }

    static object Field(object o, string name)
    {
        return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(o);
    }

    static Transform Find(Transform t, string name)
    {
        return t.name == name ? t : t.Cast<Transform>().Select(c => Find(c, name)).FirstOrDefault(c => c != null);
    }

    static void Near(float expected, float actual)
    {
        Assert.True(Math.Abs(expected - actual) < 1e-3f, "expected " + expected + ", got " + actual);
    }

    static Encoding ShiftJis { get { return CodePagesEncodingProvider.Instance.GetEncoding(932); } }

    // A PMX 2.0 model: 4 vertices (one BDEF2), 2 materials sharing a texture (material 0 as its toon, material 1 as
    // its main texture), bones root-knee-foot with an IK bone on the foot, a vertex morph "smile".
    static byte[] Pmx(float version = 2f, byte textEncoding = 0)
    {
        return Bytes(w =>
        {
            Action<string> s = t => { var b = Encoding.Unicode.GetBytes(t); w.Write(b.Length); w.Write(b); };
            Action<float[]> f = v => { foreach (var x in v) w.Write(x); };
            w.Write(Encoding.ASCII.GetBytes("PMX "));
            w.Write(version);
            w.Write(new byte[] { 8, textEncoding, 0, 1, 1, 1, 1, 1, 1 });
            s("cube"); s(""); s(""); s("");
            w.Write(4);
            for (int i = 0; i < 4; i++)
            {
                f(new[] { i == 3 ? 1f : 0f, i == 3 ? 0f : i, 0f, 0f, 0f, -1f, i * 0.25f, 0.25f });
                w.Write(i < 3 ? new byte[] { 0, (byte)i } : new byte[] { 1, 0, 1 });
                if (i == 3) w.Write(0.25f);
                w.Write(1f);
            }
            w.Write(6); w.Write(new byte[] { 0, 1, 3, 1, 2, 3 });
            w.Write(1); s("tex\\skin.png");
            w.Write(2);
            for (int m = 0; m < 2; m++)
            {
                s(m == 0 ? "body" : "hair"); s("");
                f(new[] { 1f, 0.5f, 0.25f, 1f, 0f, 0f, 0f, 5f, 0.2f, 0.2f, 0.2f });
                w.Write((byte)1);
                f(new[] { 0f, 0f, 0f, 1f, 1f });
                w.Write(new byte[] { m == 0 ? (byte)0xFF : (byte)0, 0xFF, 0, (byte)m, 0 });
                s(""); w.Write(3);
            }
            w.Write(4);
            string[] bones = { "root", "knee", "foot", "footIK" };
            for (int b = 0; b < 4; b++)
            {
                s(bones[b]); s("");
                f(new[] { 0f, Math.Min(b, 2), 0f });
                w.Write((sbyte)(b == 0 || b == 3 ? -1 : b - 1));
                w.Write(0);
                w.Write((ushort)(b == 3 ? 0x20 : 0));
                f(new[] { 0f, 0f, 0f });
                if (b == 3)
                {
                    w.Write((sbyte)2); w.Write(40); w.Write(1f); w.Write(2);
                    w.Write(new byte[] { 1, 0, 0, 0 });
                }
            }
            w.Write(1);
            s("smile"); s(""); w.Write((byte)1); w.Write((byte)1); w.Write(2);
            w.Write((byte)0); f(new[] { 0f, 0.5f, 0f });
            w.Write((byte)3); f(new[] { 0.1f, 0f, 0f });
            w.Write(0); w.Write(0); w.Write(0);
        });
    }

    static byte[] BigEndian(int v)
    {
        return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
    }

    // A real 3x2 RGB PNG (filter 0 rows, zlib data, CRCs), every pixel the colour given.
    static byte[] Png(byte r, byte g, byte b)
    {
        Action<BinaryWriter, string, byte[]> chunk = (w, type, data) =>
        {
            var typed = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            w.Write(BigEndian(data.Length)); w.Write(typed);
            w.Write(BigEndian((int)AssetPack.GetCRC32(typed, 0, (uint)typed.Length)));
        };
        var raw = new byte[2 * 10];
        for (int i = 0; i < 20; i++) raw[i] = i % 10 == 0 ? (byte)0 : new[] { r, g, b }[(i % 10 - 1) % 3];
        return Bytes(w =>
        {
            w.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            chunk(w, "IHDR", BigEndian(3).Concat(BigEndian(2)).Concat(new byte[] { 8, 2, 0, 0, 0 }).ToArray());
            chunk(w, "IDAT", Zlib(raw));
            chunk(w, "IEND", new byte[0]);
        });
    }

    static byte[] Zlib(byte[] data)
    {
        var m = new MemoryStream();
        using (var z = new ZLibStream(m, CompressionLevel.Optimal))
        {
            z.Write(data, 0, data.Length);
        }
        return m.ToArray();
    }

    [Fact]
    public void PmxModelLoadsMeshMaterialsBonesMorphsAndSolvesIK()
    {
        Game.Begin(start: false);
        Provide("models/cube.pmx", Pmx(), "models/tex/skin.png", Png(255, 0, 0));
        MMDModel model = MMDLoader.LoadPmx("models/cube.pmx");

        Assert.Equal("mmd cube", model.gameObject.name);
        Mesh mesh = model.GetComponent<MeshFilter>().mesh;
        Assert.Equal(new Vector3(0, 2, 0), mesh.vertices[2]);
        Assert.Equal(new Vector2(0.25f, 0.75f), mesh.uv[1]);
        Assert.Equal(new Vector4(0.25f, 0.75f, 0, 0), mesh.tangents[3]);
        Assert.Equal(2f, mesh.colors[2].r);
        Assert.Equal(2, mesh.subMeshCount);
        Material[] mats = model.GetComponent<MeshRenderer>().materials;
        Assert.Equal(new[] { "body", "hair" }, mats.Select(m => m.name));
        Assert.Equal(new Vector4(1, 0.5f, 0.25f, 1), mats[0].GetVector("_DiffuseColor"));
        var tex = (Texture2D)mats[1].GetTexture("_MainTex");
        Assert.Same(tex, mats[0].GetTexture("_ToonTex"));
        Assert.Equal(3, tex.width);
        Assert.Equal(new Color(1, 0, 0, 1), tex.GetPixel(2, 1));
        Assert.Equal(TextureWrapMode.Repeat, tex.wrapModeU);
        Assert.Equal(TextureWrapMode.Repeat, tex.wrapModeV);

        Transform knee = Find(model.transform, "knee"), foot = Find(model.transform, "foot");
        Assert.Equal("knee__pivot", knee.parent.name);
        Assert.Equal("root", knee.parent.parent.name);
        Assert.Equal(new Vector3(0, 2, 0), foot.position);

        Assert.Equal("smile", model.Morphs.Single().name);
        Assert.True(model.SetMorph("smile", 0.75f));
        Assert.False(model.SetMorph("frown", 1f));
        // The IK switch (ikstate/footIK x >= 0.5: off) holds the chain; on, it brings the foot to the moved IK bone.
        model.transform.Find("footIK__pivot/footIK").localPosition = new Vector3(1, -1, 0);
        model.transform.Find("ikstate/footIK").localPosition = new Vector3(1, 0, 0);
        StandIn.Frame();
        Assert.Equal(new Vector3(0, 2, 0), foot.position);
        model.transform.Find("ikstate/footIK").localPosition = Vector3.zero;
        StandIn.Frame();

        Assert.Equal(new Vector4(1, 512, 1, 0), mats[1].GetVector("_VMorphsCount"));
        var morphTex = (Texture2D)mats[1].GetTexture("_VMorphTex");
        Assert.Equal(new Color(0.1f, 0, 0, 0), morphTex.GetPixel((int)mesh.uv2[3].y, 0));
        Assert.Equal(new Color(0, 0.5f, 0, 0), morphTex.GetPixel((int)mesh.uv2[0].y, 0));
        Assert.True((foot.position - new Vector3(1, 1, 0)).magnitude < 0.01f, "foot at " + foot.position);
    }

    [Fact]
    public void PmxOtherThanVersion2WithUtf16IsRefused()
    {
        Game.Begin(start: false);
        byte[] wrongMagic = Pmx();
        wrongMagic[0] = (byte)'Q';
        Provide("a.pmx", wrongMagic, "b.pmx", Pmx(version: 2.1f), "c.pmx", Pmx(textEncoding: 1));
        Assert.Null(MMDLoader.LoadPmx("a.pmx"));
        Assert.Null(MMDLoader.LoadPmx("b.pmx"));
        Assert.Null(MMDLoader.LoadPmx("c.pmx"));
        Assert.Null(MMDLoader.LoadPmx("missing.pmx"));
    }

    static void Sjis(BinaryWriter w, string text, int size)
    {
        var b = new byte[size];
        ShiftJis.GetBytes(text).CopyTo(b, 0);
        w.Write(b);
    }

    // A VMD: "センター" moves x 0 -> 3 and turns 0 -> 90 degrees about y over frames 0-30, the move eased by the
    // second key's Bezier (handles (1,0),(1,0)); "まばたき" 0 -> 1 over frames 0-45; a self-shadow key; "左足ＩＫ" off at 0, on at 30.
    static byte[] Vmd()
    {
        return Bytes(w =>
        {
            Sjis(w, "Vocaloid Motion Data 0002", 30);
            Sjis(w, "model", 20);
            w.Write(2);
            for (int k = 0; k < 2; k++)
            {
                Sjis(w, "センター", 15);
                w.Write(k * 30);
                float h = (float)Math.Sqrt(0.5);
                foreach (float x in new[] { 3f * k, 0, 0, 0, k * h, 0, k == 0 ? 1 : h }) w.Write(x);
                var interp = new byte[64];
                for (int c = 0; c < 4; c++)
                {
                    interp[c] = interp[4 + c] = 20;
                    interp[8 + c] = interp[12 + c] = 107;
                }
                if (k == 1)
                {
                    interp[0] = interp[8] = 127;
                    interp[4] = interp[12] = 0;
                }
                w.Write(interp);
            }
            w.Write(2);
            for (int k = 0; k < 2; k++)
            {
                Sjis(w, "まばたき", 15);
                w.Write(k * 45);
                w.Write((float)k);
            }
            w.Write(0); w.Write(0);
            w.Write(1); w.Write(0); w.Write((byte)1); w.Write(0.1f);
            w.Write(2);
            for (int k = 0; k < 2; k++)
            {
                w.Write(k * 30); w.Write((byte)1); w.Write(1);
                Sjis(w, "左足ＩＫ", 20);
                w.Write((byte)k);
            }
        });
    }

    static AnimationCurve Curve(VMDAnimation anim, string bone, string axis)
    {
        return (AnimationCurve)Field(((IDictionary)Field(anim, "m_boneCurves"))[bone], axis);
    }

    [Fact]
    public void VmdMotionGivesBezierResampledBoneCurvesMorphAndIKCurves()
    {
        Game.Begin(start: false);
        Provide("motion.vmd", Vmd());
        VMDAnimation anim = VmdLoader.Load("motion.vmd");

        Assert.Equal("motion.vmd", anim.Name);
        // Bezier point at t = 0.5: (P1 + 3 P2 + 3 P3 + P4) / 8 = (7/8, 1/8): x = 3/8 at 0.875 s (linear would be 2.625).
        Near(0.375f, Curve(anim, "センター", "posX").Evaluate(0.875f));
        Near(3f, Curve(anim, "センター", "posX").Evaluate(1f));
        Quaternion q = Quaternion.Euler(Curve(anim, "センター", "rotX").Evaluate(0.5f), Curve(anim, "センター", "rotY").Evaluate(0.5f), Curve(anim, "センター", "rotZ").Evaluate(0.5f));
        Near((float)Math.Sin(Math.PI / 8), q.y);
        Near((float)Math.Cos(Math.PI / 8), q.w);
        var morph = (AnimationCurve)((IDictionary)Field(anim, "m_morphCurves"))["まばたき"];
        Near(0.5f, morph.Evaluate(0.75f));
        var ik = (AnimationCurve)((IDictionary)Field(anim, "m_ikCurves"))["左足ＩＫ"];
        Near(1f, ik.Evaluate(0.5f));
        Near(0f, ik.Evaluate(1f));

        var model = new GameObject("model").transform;
        new GameObject("センター").transform.SetParent(model);
        Assert.Equal(1f, anim.CreateAnimationClip(model).length, 3);
        var morphs = new GameObject("morphs").transform;
        morphs.SetParent(model);
        new GameObject("まばたき").transform.SetParent(morphs);
        AnimationClip clip = anim.CreateAnimationClip(model);
        Assert.Equal("motion.vmd", clip.name);
        Assert.Equal(1.5f, clip.length, 3);
        Assert.Null(anim.CreateAnimationClip(null));
    }

    [Fact]
    public void VpdPoseGivesOneKeyPerBoneAndWrongMagicIsRefused()
    {
        Game.Begin(start: false);
        string vpd = "Vocaloid Pose Data file\r\n\r\nmodel.osm;\t\t// 親ファイル名\r\n1;\t\t// 総ポーズボーン数\r\n\r\n"
            + "Bone0{頭\r\n  0.5,1,-2;\t\t// trans x,y,z\r\n  0,0.7071068,0,0.7071068;\t\t// Quaternion x,y,z,w\r\n}\r\n";
        Provide("pose.vpd", ShiftJis.GetBytes(vpd), "bad.vpd", ShiftJis.GetBytes("Vocaloid Pose Data file\r\nno bones"),
            "motion.vmd", Vmd());
        VMDAnimation pose = VmdLoader.Load("pose.vpd");

        Assert.Equal(new[] { "頭" }, ((IDictionary)Field(pose, "m_boneCurves")).Keys.Cast<string>());
        Near(0.5f, Curve(pose, "頭", "posX").Evaluate(0f));
        Near(-2f, Curve(pose, "頭", "posZ").Evaluate(1f));
        Near(90f, Curve(pose, "頭", "rotY").Evaluate(0f));
        Assert.Equal(VmdLoader.LoadVpd("pose.vpd").Name, pose.Name);

        Assert.Null(VmdLoader.LoadVpd("bad.vpd"));
        Assert.Null(VmdLoader.LoadVpd("motion.vmd"));
        Assert.Null(VmdLoader.LoadVmd("pose.vpd"));
        Assert.Null(VmdLoader.LoadVmd(Encoding.ASCII.GetBytes("Vocaloid Motion Data file"), "old"));
        Assert.Null(VmdLoader.Load("missing.vmd"));
    }

    [Fact]
    public void XmlAnimationInterpolatesVec2AndFloatCurvesAndLoops()
    {
        string xml = "<animation loop=\"true\"><curve name=\"pos\" type=\"vec2\"><f t=\"0\" x=\"0\" y=\"0\"/><f t=\"1\" x=\"10\" y=\"-4\"/></curve>"
            + "<curve name=\"alpha\" type=\"float\"><f t=\"0.5\" v=\"1\"/><f t=\"1.5\" v=\"0\"/></curve></animation>";
        Provide("fx/fade.xml", Encoding.UTF8.GetBytes(xml), "fx/bad.xml", Encoding.UTF8.GetBytes("<anim/>"));
        var animations = new SharedAnimations();
        QuavoTo.Animation anim = animations.Load("fx/fade.xml");

        Assert.Equal(1500, anim.Length);
        Assert.Equal(new Vector2(2.5f, -1f), anim.GetCurve<Vector2>("pos").Get(250));
        Assert.Equal(new Vector2(10f, -4f), anim.GetCurve<Vector2>("pos").Get(1200));
        Assert.Equal(new Vector2(2.5f, -1f), anim.GetCurve<Vector2>("pos").Get(1750));
        Assert.Equal(1f, anim.GetCurve<float>("alpha").Get(100));
        Assert.Equal(0.5f, anim.GetCurve<float>("alpha").Get(1000));
        Assert.Null(anim.GetCurve<float>("pos"));
        Assert.Null(animations.Load("fx/bad.xml").GetCurve<float>("alpha"));
    }

    // The header keystream AssetPacks.cs derives from the seed (MSWS, w = 0x27 each call).
    static void Xor(byte seed, byte[] data)
    {
        Func<ulong, ulong> msws = x => { x *= x; x += 0x27 + 0xB5AD4ECEDA1CE2A9; return (x >> 32) | (x << 32); };
        ulong s = msws(seed);
        var k = new byte[68];
        for (int i = 0; i < 17; i++)
        {
            s = msws(s);
            BitConverter.GetBytes((uint)s).CopyTo(k, i * 4);
        }
        for (int i = 0; i < data.Length; i++) data[i] ^= k[i % 68];
    }

    // A GADP pack of the parts (each zlib-compressed when deflate), header XOR-encrypted with seed 77, meta lang=ja.
    static byte[] Gadp(bool deflate, ushort version, params string[] parts)
    {
        byte[][] packed = parts.Select(p => deflate ? Zlib(Encoding.UTF8.GetBytes(p)) : Encoding.UTF8.GetBytes(p)).ToArray();
        Action<BinaryWriter, string> str = (w, t) => { w.Write((ushort)t.Length); w.Write(Encoding.UTF8.GetBytes(t)); };
        byte[] header = Bytes(w =>
        {
            str(w, "voice");
            w.Write((uint)parts.Sum(p => p.Length)); w.Write(0u); w.Write((byte)(deflate ? 1 : 0)); w.Write((byte)0);
            w.Write((ushort)parts.Length);
            for (int i = 0, offset = 0; i < parts.Length; offset += packed[i].Length, i++)
            {
                w.Write(offset); w.Write(packed[i].Length); w.Write(parts[i].Length); w.Write(0);
            }
            w.Write((ushort)1); str(w, "lang"); str(w, "ja");
        });
        Xor(77, header);
        return Bytes(w =>
        {
            w.Write(Encoding.ASCII.GetBytes("GADP")); w.Write(version); w.Write((byte)1); w.Write((byte)0);
            w.Write(header.Length); w.Write((byte)1); w.Write((byte)77); w.Write((ushort)0);
            w.Write(header);
            foreach (var p in packed) w.Write(p);
        });
    }

    [Fact]
    public void AssetPackDecodesRawAndDeflateEntriesWithTheXorHeader()
    {
        var raw = new AssetPack();
        Assert.True(raw.Open(Gadp(false, 1, "hello ", "world")));
        Assert.Equal(AssetPack.TargetPlatform.UNIVERSAL, raw.targetPlatform);
        AssetPack.Header header = raw.ReadHeader();
        Assert.Equal("voice", header.name);
        Assert.Equal(11u, header.dataSize);
        Assert.Equal("ja", header.meta["lang"]);
        Assert.Equal("hello world", Encoding.UTF8.GetString(raw.ReadData()));

        var packed = new AssetPack();
        Assert.True(packed.Open(Gadp(true, 1, "a deflated line, a deflated line")));
        Assert.Equal(AssetPack.CompressionType.DEFLATE, packed.ReadHeader().dataCompression);
        Assert.Equal("a deflated line, a deflated line", Encoding.UTF8.GetString(packed.ReadData()));

        var written = new MemoryStream();
        Assert.True(AssetPack.Write(new BinaryWriter(written), "立ち絵/葵.png", Encoding.UTF8.GetBytes("aoi")));
        Assert.True(packed.Open(written.ToArray()));
        Assert.Equal("立ち絵/葵.png", packed.ReadHeader().name);
        Assert.Equal("aoi", Encoding.UTF8.GetString(packed.ReadData()));
    }

    [Fact]
    public void AssetPackRefusesOtherMagicNewerVersionsAndEntriesPastTheEnd()
    {
        var pack = new AssetPack();
        Assert.False(pack.Open(Encoding.ASCII.GetBytes("RIFF....WAVE")));
        Assert.Equal("not a gadp pack", pack.error);
        Assert.False(pack.Open(Gadp(false, 2, "x")));
        Assert.Equal("incompatible version", pack.error);

        byte[] cut = Gadp(false, 1, "hello ", "world");
        Assert.True(pack.Open(cut.Take(cut.Length - 3).ToArray()));
        Assert.Null(pack.ReadData());
        Assert.Equal("invalid data entry", pack.error);
        BitConverter.GetBytes(cut.Length).CopyTo(cut, 8);
        Assert.True(pack.Open(cut));
        Assert.Null(pack.ReadHeader());
        Assert.Equal("invalid header size", pack.error);
        BitConverter.GetBytes(4).CopyTo(cut, 8);
        Assert.True(pack.Open(cut));
        Assert.Null(pack.ReadHeader());
        Assert.Equal("Unable to read beyond the end of the stream.", pack.error);
    }

    [Fact]
    public void ZipPackMadeByZipUtilServesPlainAndPackedResources()
    {
        string dir = Path.Combine(Path.GetTempPath(), "quavoto-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "src", "sounds"));
        File.WriteAllText(Path.Combine(dir, "src", "manifest.xml"), "<manifest/>");
        File.WriteAllBytes(Path.Combine(dir, "src", "sounds", "line.gadp"), Gadp(true, 1, "line one"));
        File.WriteAllText(Path.Combine(dir, "src", "notes.tmp"), "left out");
        string zip = Path.Combine(dir, "pack.zip");
        ZipUtil.zip(Path.Combine(dir, "src"), zip, new List<string> { ".xml", ".gadp" });

        Type type = typeof(ResourcesProvider).Assembly.GetType("QuavoTo.ZipResProvider");
        ResourcesProvider.provider = (ResourcesProvider)Activator.CreateInstance(type, zip);
        Assert.Equal("<manifest/>", ResourcesProvider.LoadText("MANIFEST.xml"));
        Assert.Equal("line one", Encoding.UTF8.GetString(ResourcesProvider.LoadData("sounds/line.gadp")));
        Assert.Null(ResourcesProvider.LoadData("notes.tmp"));
        using (var stream = File.OpenRead(zip))
        {
            ResourcesProvider.provider = (ResourcesProvider)Activator.CreateInstance(type, (Stream)stream);
            Assert.Equal("<manifest/>", ResourcesProvider.LoadText("manifest.xml"));
        }
    }

    [Fact]
    public void TexturesLoadFromPngKtxDdsAndTgaBytes()
    {
        byte[] ktx = Bytes(w =>
        {
            w.Write(new byte[] { 0xAB, 0x4B, 0x54, 0x58, 0x20, 0x31, 0x31, 0xBB, 0x0D, 0x0A, 0x1A, 0x0A });
            foreach (int v in new[] { 0x04030201, 0x1401, 1, 0x1908, 0x8058, 0x1908, 4, 2, 0, 0, 1, 1, 0, 32 }) w.Write(v);
            for (int i = 0; i < 8; i++) w.Write(new byte[] { 0, 0, 255, 255 });
        });
        byte[] dds = Bytes(w =>
        {
            w.Write(Encoding.ASCII.GetBytes("DDS "));
            foreach (int v in new[] { 124, 0x1007, 4, 8, 0, 0, 1 }) w.Write(v);
            w.Write(new byte[44]);
            w.Write(32); w.Write(4); w.Write(Encoding.ASCII.GetBytes("DXT1"));
            w.Write(new byte[40]);
            w.Write(new byte[16]);
        });
        byte[] tga = new byte[] { 0, 0, 2, 0, 0, 0, 0, 0, 0, 0, 0, 0, 2, 0, 1, 0, 24, 0, 255, 0, 0, 0, 255, 0 };
        Provide("a.png", Png(0, 0, 255), "b.ktx", ktx, "c.dds", dds, "d.tga", tga, "e.png", new byte[] { 1, 2, 3 });
        var textures = new SharedTextures();

        Texture2D png = textures.Load("a.png");
        Assert.Equal(new[] { 3, 2 }, new[] { png.width, png.height });
        Assert.Equal(new Color(0, 0, 1, 1), png.GetPixel(0, 0));
        Texture2D k = textures.Load("b.ktx");
        Assert.Equal(new[] { 4, 2 }, new[] { k.width, k.height });
        Assert.Equal(TextureFormat.RGBA32, k.format);
        Assert.Equal(new Color(0, 0, 1, 1), k.GetPixel(3, 1));
        Texture2D d = textures.Load("c.dds");
        Assert.Equal(new[] { 8, 4 }, new[] { d.width, d.height });
        Assert.Equal(TextureFormat.DXT1, d.format);
        Texture2D t = textures.Load("d.tga");
        Assert.Equal(new[] { 2, 1 }, new[] { t.width, t.height });
        Assert.Equal(new Color(0, 1, 0, 1), t.GetPixel(1, 0));
        Assert.Equal("d.tga", t.name);
        Assert.Same(t, textures.Load("d.tga"));
        Assert.Null(textures.Load("e.png"));
        Assert.Null(textures.Load("missing.png"));
    }

    [Fact]
    public void SoundsLoadFromWavAndOggBytes()
    {
        byte[] wav = Bytes(w =>
        {
            w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + 800 * 4); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            w.Write(16); w.Write((short)1); w.Write((short)2); w.Write(8000); w.Write(8000 * 4); w.Write((short)4); w.Write((short)16);
            w.Write(Encoding.ASCII.GetBytes("data")); w.Write(800 * 4);
            for (int i = 0; i < 800; i++) { w.Write((short)16384); w.Write((short)-16384); }
        });
        byte[] ogg = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "data", "files", "jp.quavoto.drama", "sounds", "chime.ogg"));
        Provide("se/beep.wav", wav, "se/chime.ogg", ogg, "se/noise.mp3", new byte[] { 1, 2, 3, 4 });
        var sounds = new SharedSounds();

        AudioClip beep = sounds.Load("se/beep.wav");
        Assert.Equal(2, beep.channels);
        Assert.Equal(800, beep.samples);
        Assert.Equal(0.1f, beep.length, 4);
        var data = new float[2];
        beep.GetData(data, 10);
        Assert.Equal(new[] { 0.5f, -0.5f }, data);

        AudioClip chime = sounds.Load("se/chime.ogg");
        using (var vorbis = new NVorbis.VorbisReader(new MemoryStream(ogg), true))
        {
            Assert.Equal(vorbis.Channels, chime.channels);
            Assert.Equal(vorbis.SampleRate, chime.frequency);
            Assert.Equal(vorbis.TotalSamples, (long)chime.samples);
        }
        Assert.Null(sounds.Load("se/noise.mp3"));
    }
}
