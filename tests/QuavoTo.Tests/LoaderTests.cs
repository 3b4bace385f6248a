/*
 * Loads each resource type from small files written into a new temporary folder, which Provide
 * serves by installing an EditorResProvider pointed at it. The files come from builders here (Pmx,
 * Vmd, Pack and an inline DDS) or from the server's drama data through Served. Provide replaces
 * the process-wide ResourcesProvider.provider and EditorResProvider.m_urlPrefix, so the class
 * keeps the provider seen at construction, and Dispose puts both back after each test. Private
 * fields of loaded objects are read through Field, and most tests also check that broken,
 * wrong-version or missing files come back null or with an error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using QuavoTo;
using UnityEngine;
using Xunit;

/// <summary>
/// The loaders the game's tools and resources call (models, motions, 2D animations, packs, textures, sounds), each on
/// a small real file read through the game's own providers.
/// </summary>
public class LoaderTests : IDisposable
{
    /// <summary>
    /// Taken when xUnit constructs the class, which it does for each test, so Dispose restores
    /// whatever provider was active before the test.
    /// </summary>
    readonly ResourcesProvider m_saved = ResourcesProvider.provider;

    public void Dispose()
    {
        ResourcesProvider.provider = m_saved;
        // Cleared so that no later provider reads this test's folder.
        EditorResProvider.m_urlPrefix = null;
    }

    // The game started, and the files (name, bytes) in a new folder that the story editor's provider reads; returns the folder.
    static string Provide(params object[] nameAndBytes)
    {
        Game.Begin();
        // A GUID-named folder per call keeps tests from sharing files; the trailing slash lets
        // tests append a relative path with plain concatenation, as in dir + "bg/street.png".
        string dir = Path.Combine(Path.GetTempPath(), "quavoto-tests", Guid.NewGuid().ToString("N")) + "/";
        // Arguments come as name, bytes pairs; an odd count would fail at nameAndBytes[i + 1].
        for (int i = 0; i < nameAndBytes.Length; i += 2)
        {
            string path = Path.Combine(dir, (string)nameAndBytes[i]);
            // Creates nested folders such as models/tex before writing.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, (byte[])nameAndBytes[i + 1]);
        }
        EditorResProvider.m_urlPrefix = dir;
        ResourcesProvider.provider = new EditorResProvider();
        return dir;
    }

    // A file of the game-server stand-in's drama.
    static byte[] Served(string name)
    {
        return File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "data", "files", "jp.quavoto.drama", name));
    }

    static byte[] Bytes(Action<BinaryWriter> write)
    {
        // ToArray still works after the writer's dispose closes the stream, so the bytes are taken
        // outside the using.
        var m = new MemoryStream();
        using (var w = new BinaryWriter(m))
        {
            write(w);
        }
        return m.ToArray();
    }

    static object Field(object o, string name)
    {
        // Reads public or private instance fields by name; with a wrong name GetField returns null
        // and the GetValue call throws.
        return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(o);
    }

    static Transform Find(Transform t, string name)
    {
        // Depth-first: the node itself, then each child's subtree in order, returning the first
        // match or null.
        return t.name == name ? t : t.Cast<Transform>().Select(c => Find(c, name)).FirstOrDefault(c => c != null);
    }

    static void Near(float expected, float actual)
    {
        // Uses an absolute tolerance of 0.001 for curve values computed in floats.
        Assert.True(Math.Abs(expected - actual) < 1e-3f, "expected " + expected + ", got " + actual);
    }

    /// <summary>
    /// Code page 932 is Shift-JIS, the encoding the VMD and VPD builders below use for names and
    /// text.
    /// </summary>
    static Encoding ShiftJis { get { return CodePagesEncodingProvider.Instance.GetEncoding(932); } }

    // A PMX 2.0 model: 4 vertices (one BDEF2), 2 materials sharing a texture (material 0 as its toon, material 1 as
    // its main texture), bones root-knee-foot with an IK bone on the foot, a vertex morph "smile" (or no morph).
    static byte[] Pmx(float version = 2f, byte textEncoding = 0, bool morph = true)
    {
        return Bytes(w =>
        {
            // A text field is an Int32 byte count followed by UTF-16 bytes.
            Action<string> s = t => { var b = Encoding.Unicode.GetBytes(t); w.Write(b.Length); w.Write(b); };
            Action<float[]> f = v => { foreach (var x in v) w.Write(x); };
            w.Write(Encoding.ASCII.GetBytes("PMX "));
            w.Write(version);
            // textEncoding is the second byte here; Pmx(textEncoding: 1) changes only that byte,
            // for the refused variant.
            w.Write(new byte[] { 8, textEncoding, 0, 1, 1, 1, 1, 1, 1 });
            // Model name "cube", which becomes the object name "mmd cube"; the other three texts
            // are empty.
            s("cube"); s(""); s(""); s("");
            w.Write(4);
            for (int i = 0; i < 4; i++)
            {
                // Vertices 0-2 lie at (0, i, 0) and vertex 3 at (1, 0, 0); each has normal (0, 0,
                // -1) and u = i * 0.25, so vertex 2 is the (0, 2, 0) the test checks.
                f(new[] { i == 3 ? 1f : 0f, i == 3 ? 0f : i, 0f, 0f, 0f, -1f, i * 0.25f, 0.25f });
                // Vertices 0-2 each name the single bone index i; vertex 3 is the BDEF2 one, over
                // bones 0 and 1, with its 0.25 weight written next.
                w.Write(i < 3 ? new byte[] { 0, (byte)i } : new byte[] { 1, 0, 1 });
                if (i == 3) w.Write(0.25f);
                w.Write(1f);
            }
            // Six one-byte indices form two triangles, (0, 1, 3) and (1, 2, 3).
            w.Write(6); w.Write(new byte[] { 0, 1, 3, 1, 2, 3 });
            // The backslash path is resolved against the model's folder, where Provide puts
            // tex/skin.png.
            w.Write(1); s("tex\\skin.png");
            w.Write(2);
            for (int m = 0; m < 2; m++)
            {
                s(m == 0 ? "body" : "hair"); s("");
                f(new[] { 1f, 0.5f, 0.25f, 1f, 0f, 0f, 0f, 5f, 0.2f, 0.2f, 0.2f });
                w.Write((byte)1);
                f(new[] { 0f, 0f, 0f, 1f, 1f });
                w.Write(new byte[] { m == 0 ? (byte)0xFF : (byte)0, 0xFF, 0, (byte)m, 0 });
                // Each material covers 3 indices, so each draws one of the two triangles.
                s(""); w.Write(3);
            }
            w.Write(4);
            string[] bones = { "root", "knee", "foot", "footIK" };
            for (int b = 0; b < 4; b++)
            {
                s(bones[b]); s("");
                // Positions: root (0, 0, 0), knee (0, 1, 0), foot (0, 2, 0), and footIK on the
                // foot at (0, 2, 0).
                f(new[] { 0f, Math.Min(b, 2), 0f });
                // Knee is under root and foot under knee; root and footIK have no parent (-1).
                w.Write((sbyte)(b == 0 || b == 3 ? -1 : b - 1));
                w.Write(0);
                // Only footIK gets a nonzero flag word, and only footIK gets the IK data that
                // follows.
                w.Write((ushort)(b == 3 ? 0x20 : 0));
                f(new[] { 0f, 0f, 0f });
                if (b == 3)
                {
                    // The IK block targets bone 2, the foot, and ends with two links, bones 1 and
                    // 0, so the chain bends at the knee and the root.
                    w.Write((sbyte)2); w.Write(40); w.Write(1f); w.Write(2);
                    w.Write(new byte[] { 1, 0, 0, 0 });
                }
            }
            // Writes a morph count of 1, or 0 for the morph: false variant loaded as
            // models/plain.pmx.
            w.Write(morph ? 1 : 0);
            if (morph)
            {
                // Two offsets: vertex 0 up by 0.5 and vertex 3 by 0.1 along x.
                s("smile"); s(""); w.Write((byte)1); w.Write((byte)1); w.Write(2);
                w.Write((byte)0); f(new[] { 0f, 0.5f, 0f });
                w.Write((byte)3); f(new[] { 0.1f, 0f, 0f });
            }
            w.Write(0); w.Write(0); w.Write(0);
        });
    }

    [Fact]
    public void PmxModelLoadsMeshMaterialsBonesMorphsAndSolvesIKAndOtherPmxIsRefused()
    {
        byte[] wrongMagic = Pmx();
        wrongMagic[0] = (byte)'Q';
        // One folder holds the good model with its texture under models/, one variant per refusal
        // (wrong magic, version 2.1, text encoding 1) and a model without morphs.
        Provide("models/cube.pmx", Pmx(), "models/tex/skin.png", Served("images/ren.png"),
            "a.pmx", wrongMagic, "b.pmx", Pmx(version: 2.1f), "c.pmx", Pmx(textEncoding: 1), "models/plain.pmx", Pmx(morph: false));
        MMDModel model = MMDLoader.LoadPmx("models/cube.pmx");

        Assert.Equal("mmd cube", model.gameObject.name);
        Mesh mesh = model.GetComponent<MeshFilter>().mesh;
        Assert.Equal(new Vector3(0, 2, 0), mesh.vertices[2]);
        Material[] mats = model.GetComponent<MeshRenderer>().materials;
        Assert.Equal(new[] { "body", "hair" }, mats.Select(m => m.name));
        var tex = (Texture2D)mats[1].GetTexture("_MainTex");
        // Assert.Same shows that the one texture is loaded once and shared between one material's
        // main slot and the other's toon slot.
        Assert.Same(tex, mats[0].GetTexture("_ToonTex"));
        // The texture is a served 4x8 PNG and gets repeat wrapping on both axes.
        Assert.Equal(new[] { 4, 8 }, new[] { tex.width, tex.height });
        Assert.Equal(TextureWrapMode.Repeat, tex.wrapModeU);
        Assert.Equal(TextureWrapMode.Repeat, tex.wrapModeV);

        Transform knee = Find(model.transform, "knee"), foot = Find(model.transform, "foot");
        // Each bone sits under a "name__pivot" node, and world positions match the file, with the
        // foot at (0, 2, 0).
        Assert.Equal("knee__pivot", knee.parent.name);
        Assert.Equal(new Vector3(0, 2, 0), foot.position);

        Assert.Equal("smile", model.Morphs.Single().name);
        Assert.True(model.SetMorph("smile", 0.75f));
        // The IK switch (ikstate/footIK x >= 0.5: off) holds the chain; on, it brings the foot to the moved IK bone.
        model.transform.Find("footIK__pivot/footIK").localPosition = new Vector3(1, -1, 0);
        model.transform.Find("ikstate/footIK").localPosition = new Vector3(1, 0, 0);
        // A frame with the switch off leaves the foot where it was.
        StandIn.Frame();
        Assert.Equal(new Vector3(0, 2, 0), foot.position);
        model.transform.Find("ikstate/footIK").localPosition = Vector3.zero;
        // With the switch at zero, the next frame runs the solver.
        StandIn.Frame();

        var morphTex = (Texture2D)mats[1].GetTexture("_VMorphTex");
        // Vertex 3's uv2.y selects its column of the morph texture, which holds its offset (0.1,
        // 0, 0).
        Assert.Equal(new Color(0.1f, 0, 0, 0), morphTex.GetPixel((int)mesh.uv2[3].y, 0));
        Assert.True((foot.position - new Vector3(1, 1, 0)).magnitude < 0.01f, "foot at " + foot.position);

        // A model without morphs loads with an empty list, and each refused variant and the
        // missing file give null rather than throw.
        Assert.Empty(MMDLoader.LoadPmx("models/plain.pmx").Morphs);
        Assert.Null(MMDLoader.LoadPmx("a.pmx"));
        Assert.Null(MMDLoader.LoadPmx("b.pmx"));
        Assert.Null(MMDLoader.LoadPmx("c.pmx"));
        Assert.Null(MMDLoader.LoadPmx("missing.pmx"));
    }

    static void Sjis(BinaryWriter w, string text, int size)
    {
        var b = new byte[size];
        // The text is zero-padded to the fixed field size; text longer than size makes CopyTo
        // throw.
        ShiftJis.GetBytes(text).CopyTo(b, 0);
        w.Write(b);
    }

    // A VMD: "センター" moves x 0 -> 3 and turns 0 -> 90 degrees about y over frames 0-30, the move eased by the
    // second key's Bezier (handles (1,0),(1,0)); "まばたき" 0 -> 1 over frames 0-45 (last key first); a self-shadow key; "左足ＩＫ" off at 0, on at 30.
    static byte[] Vmd()
    {
        return Bytes(w =>
        {
            // Fixed-width header: a 30-byte signature and a 20-byte model name, then the bone key
            // count.
            Sjis(w, "Vocaloid Motion Data 0002", 30);
            Sjis(w, "model", 20);
            w.Write(2);
            for (int k = 0; k < 2; k++)
            {
                Sjis(w, "センター", 15);
                w.Write(k * 30);
                float h = (float)Math.Sqrt(0.5);
                // Key 0 is at rest; key 1 moves x to 3 with rotation (0, √0.5, 0, √0.5), a
                // 90-degree turn about y.
                foreach (float x in new[] { 3f * k, 0, 0, 0, k * h, 0, k == 0 ? 1 : h }) w.Write(x);
                var interp = new byte[64];
                for (int c = 0; c < 4; c++)
                {
                    // Every curve gets handles 20 and 107, which are symmetric about the middle,
                    // so the turn is half done at half time: 45 degrees at 0.5 s, whose quaternion
                    // y and w are sin and cos of π/8.
                    interp[c] = interp[4 + c] = 20;
                    interp[8 + c] = interp[12 + c] = 107;
                }
                if (k == 1)
                {
                    // Only key 1's x curve (bytes 0, 4, 8 and 12) gets the (1,0),(1,0) handles;
                    // they shape the span leading into that key.
                    interp[0] = interp[8] = 127;
                    interp[4] = interp[12] = 0;
                }
                w.Write(interp);
            }
            w.Write(2);
            // Frame 45 is written first, so the loader must order the keys; at 30 fps, 45 frames
            // are 1.5 s, and 0 to 1 gives 0.5 at 0.75 s and 0.25 at 0.375 s.
            for (int k = 1; k >= 0; k--)
            {
                Sjis(w, "まばたき", 15);
                w.Write(k * 45);
                w.Write((float)k);
            }
            // No camera or light keys, one self-shadow key, then two IK keys.
            w.Write(0); w.Write(0);
            w.Write(1); w.Write(0); w.Write((byte)1); w.Write(0.1f);
            w.Write(2);
            for (int k = 0; k < 2; k++)
            {
                // Each IK key holds a frame, a display byte and one entry named 左足ＩＫ, with k as
                // its enable byte.
                w.Write(k * 30); w.Write((byte)1); w.Write(1);
                Sjis(w, "左足ＩＫ", 20);
                w.Write((byte)k);
            }
        });
    }

    static AnimationCurve Curve(VMDAnimation anim, string bone, string axis)
    {
        // Bone curves sit in a private dictionary keyed by bone name, and each value holds one
        // AnimationCurve field per axis name.
        return (AnimationCurve)Field(((IDictionary)Field(anim, "m_boneCurves"))[bone], axis);
    }

    [Fact]
    public void VmdMotionAndVpdPoseGiveCurvesAndOtherFilesAreRefused()
    {
        string vpd = "Vocaloid Pose Data file\r\n\r\nmodel.osm;\t\t// 親ファイル名\r\n1;\t\t// 総ポーズボーン数\r\n\r\n"
            + "Bone0{頭\r\n  0.5,1,-2;\t\t// trans x,y,z\r\n  0,0.7071068,0,0.7071068;\t\t// Quaternion x,y,z,w\r\n}\r\n";
        Provide("motion.vmd", Vmd(), "pose.vpd", ShiftJis.GetBytes(vpd), "bad.vpd", ShiftJis.GetBytes("Vocaloid Pose Data file\r\nno bones"),
            "old.vmd", ShiftJis.GetBytes("Vocaloid Motion Data file"));
        VMDAnimation anim = VmdLoader.Load("motion.vmd");

        Assert.Equal("motion.vmd", anim.Name);
        // Bezier point at t = 0.5: (P1 + 3 P2 + 3 P3 + P4) / 8 = (7/8, 1/8): x = 3/8 at 0.875 s (linear would be 2.625).
        Near(0.375f, Curve(anim, "センター", "posX").Evaluate(0.875f));
        // At frame 30 (1 s), the move reaches its key value of 3.
        Near(3f, Curve(anim, "センター", "posX").Evaluate(1f));
        Quaternion q = Quaternion.Euler(Curve(anim, "センター", "rotX").Evaluate(0.5f), Curve(anim, "センター", "rotY").Evaluate(0.5f), Curve(anim, "センター", "rotZ").Evaluate(0.5f));
        Near((float)Math.Sin(Math.PI / 8), q.y);
        Near((float)Math.Cos(Math.PI / 8), q.w);
        var morph = (AnimationCurve)((IDictionary)Field(anim, "m_morphCurves"))["まばたき"];
        Near(0.5f, morph.Evaluate(0.75f));
        Near(0.25f, morph.Evaluate(0.375f));
        var ik = (AnimationCurve)((IDictionary)Field(anim, "m_ikCurves"))["左足ＩＫ"];
        // The IK curve holds 1 until the frame-30 key and 0 after it, stepping rather than
        // blending, so off reads as 1.
        Near(1f, ik.Evaluate(0.5f));
        Near(0f, ik.Evaluate(1f));

        // A bare hierarchy with a センター bone and a morphs/まばたき node gives the clip its binding
        // paths.
        var model = new GameObject("model").transform;
        new GameObject("センター").transform.SetParent(model);
        var morphs = new GameObject("morphs").transform;
        morphs.SetParent(model);
        new GameObject("まばたき").transform.SetParent(morphs);
        AnimationClip clip = anim.CreateAnimationClip(model);
        Assert.Equal("motion.vmd", clip.name);
        // The clip ends at the last key, frame 45, which is 1.5 s.
        Assert.Equal(1.5f, clip.length, 3);

        VMDAnimation pose = null;
        // The pose is loaded under a comma-decimal culture, so its dot decimals must still parse.
        Game.CommaDecimals(() => pose = VmdLoader.Load("pose.vpd"));
        Assert.Equal(new[] { "頭" }, ((IDictionary)Field(pose, "m_boneCurves")).Keys.Cast<string>());
        Near(0.5f, Curve(pose, "頭", "posX").Evaluate(0f));
        // The quaternion (0, 0.7071068, 0, 0.7071068) comes back as a y angle of 90 degrees.
        Near(90f, Curve(pose, "頭", "rotY").Evaluate(0f));

        // Each loader refuses the other's format, a pose without bones and a motion with the older
        // signature.
        Assert.Null(VmdLoader.LoadVpd("bad.vpd"));
        Assert.Null(VmdLoader.LoadVpd("motion.vmd"));
        Assert.Null(VmdLoader.LoadVmd("pose.vpd"));
        Assert.Null(VmdLoader.LoadVmd("old.vmd"));
        Assert.Null(VmdLoader.Load("missing.vmd"));
    }

    [Fact]
    public void XmlAnimationInterpolatesVec2AndFloatCurvesAndLoops()
    {
        // Keys are in seconds while Length and Get use milliseconds, and the XML comments must be
        // skipped.
        string xml = "<animation loop=\"true\"><curve name=\"pos\" type=\"vec2\"><f t=\"0\" x=\"0\" y=\"0\"/><!-- moves --><f t=\"1\" x=\"10\" y=\"-4\"/></curve>"
            + "<!-- fades --><curve name=\"alpha\" type=\"float\"><f t=\"0.5\" v=\"1\"/><f t=\"1.5\" v=\"0\"/></curve></animation>";
        Provide("fx/fade.xml", Encoding.UTF8.GetBytes(xml), "fx/bad.xml", Encoding.UTF8.GetBytes("<anim/>"),
            "fx/once.xml", Encoding.UTF8.GetBytes("<animation><curve name=\"alpha\" type=\"float\"><f t=\"1\" v=\"1\"/></curve></animation>"));
        var animations = new SharedAnimations();
        QuavoTo.Animation anim = null;
        Game.CommaDecimals(() => anim = animations.Load("fx/fade.xml"));

        // Length is the latest key over all curves: alpha's 1.5 s.
        Assert.Equal(1500, anim.Length);
        // 250 ms is a quarter of pos's 0-1 s span, so (10, -4) / 4 = (2.5, -1); at 1200 ms, past
        // the last key, pos holds (10, -4); looping wraps 1750 ms back to 250 ms.
        Assert.Equal(new Vector2(2.5f, -1f), anim.GetCurve<Vector2>("pos").Get(250));
        Assert.Equal(new Vector2(10f, -4f), anim.GetCurve<Vector2>("pos").Get(1200));
        Assert.Equal(new Vector2(2.5f, -1f), anim.GetCurve<Vector2>("pos").Get(1750));
        // Alpha runs from 1 to 0 over 0.5-1.5 s, so at 1 s it is halfway.
        Assert.Equal(0.5f, anim.GetCurve<float>("alpha").Get(1000));
        // Asking for a curve as the wrong type gives null, as does loading a file whose root is
        // not animation; a file without loop="true" does not loop.
        Assert.Null(anim.GetCurve<float>("pos"));
        Assert.Null(animations.Load("fx/bad.xml"));
        Assert.False(animations.Load("fx/once.xml").Looped);
    }

    // A pack as the asset tools write it (XOR-encrypted header): deflated, or raw in entries of 4 bytes.
    static byte[] Pack(string name, string text, bool deflate = true)
    {
        var m = new MemoryStream();
        // Raw packs are cut into 4-byte data entries, while deflated ones pass 0.
        Assert.True(AssetPack.Write(new BinaryWriter(m), name, Encoding.UTF8.GetBytes(text), null,
            deflate ? AssetPack.CompressionType.DEFLATE : AssetPack.CompressionType.RAW, dataSplitSize: deflate ? 0u : 4u));
        return m.ToArray();
    }

    [Fact]
    public void AssetPacksReadBackThroughTheProviderAndBrokenOnesSayWhy()
    {
        Provide("立ち絵/葵.gadp", Pack("立ち絵/葵.png", "aoi smiles"), "voice.gadp", Pack("voice", "hello world", deflate: false));
        // The text is asked for by its .png name and found in the .gadp of the same path; a pack
        // can also be read by its own name.
        Assert.Equal("aoi smiles", ResourcesProvider.LoadText("立ち絵/葵.png"));
        Assert.Equal("hello world", ResourcesProvider.LoadText("voice.gadp"));

        var pack = new AssetPack();
        byte[] cut = Pack("立ち絵/葵.png", "aoi smiles");
        Assert.True(pack.Open(cut));
        Assert.Equal("立ち絵/葵.png", pack.ReadHeader().name);
        // A file that is not a pack is refused at Open, with the reason left in error.
        Assert.False(pack.Open(Encoding.ASCII.GetBytes("RIFF....WAVE")));
        Assert.Equal("not a gadp pack", pack.error);
        // Byte 4 holds the version: 2 is refused and 1 puts it back.
        cut[4] = 2;
        Assert.False(pack.Open(cut));
        Assert.Equal("incompatible version", pack.error);
        cut[4] = 1;
        // A pack cut short by 3 bytes still opens; the error shows only when its data entry is
        // read.
        Assert.True(pack.Open(cut.Take(cut.Length - 3).ToArray()));
        Assert.Null(pack.ReadData());
        Assert.Equal("invalid data entry", pack.error);
        // Bytes 8-11 hold the header size. The whole file's length is too large, while 4 passes
        // but is too small, so reading the header runs past its end and the stream's own message
        // is kept.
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
    public void ZipPackMadeByZipUtilServesPlainAndPackedFiles()
    {
        string dir = Provide("src/manifest.xml", Encoding.UTF8.GetBytes("<manifest/>"), "src/sounds/line.gadp", Pack("line", "line one"),
            "src/notes.tmp", Encoding.UTF8.GetBytes("left out"), "a/same.txt", new byte[1], "b/same.txt", new byte[1]);
        // Only .xml and .gadp files go into pack.zip, so notes.tmp is left out and later loads as
        // null.
        ZipUtil.zip(dir + "src", dir + "pack.zip", new List<string> { ".xml", ".gadp" });
        // two folders of one parent keep their own names
        ZipUtil.zip(new List<string> { dir + "a", dir + "b" }, dir + "two.zip");
        using (var two = Ionic.Zip.ZipFile.Read(dir + "two.zip"))
        {
            Assert.Single(two, e => e.FileName.EndsWith("/a/same.txt"));
            Assert.Single(two, e => e.FileName.EndsWith("/b/same.txt"));
        }

        // ZipResProvider is created through reflection with the zip's path and then installed as
        // the provider.
        Type type = typeof(ResourcesProvider).Assembly.GetType("QuavoTo.ZipResProvider");
        ResourcesProvider.provider = (ResourcesProvider)Activator.CreateInstance(type, dir + "pack.zip");
        // MANIFEST.xml finds manifest.xml, so names match regardless of case, with paths taken
        // relative to src.
        Assert.Equal("<manifest/>", ResourcesProvider.LoadText("MANIFEST.xml"));
        Assert.Equal("line one", ResourcesProvider.LoadText("sounds/line.gadp"));
        Assert.Null(ResourcesProvider.LoadData("notes.tmp"));
    }

    [Fact]
    public void TexturesLoadFromAServedPngAndUnreadableOnesAreNull()
    {
        // An 8x8 DXT1 DDS with two of its four mip levels (4 blocks, then 1, of 8 bytes).
        var dds = new byte[128 + 40];
        Encoding.ASCII.GetBytes("DDS ").CopyTo(dds, 0);
        Encoding.ASCII.GetBytes("DXT1").CopyTo(dds, 84);
        // Writes each header field as an Int32 at its offset; the 40 bytes after the 128-byte
        // header hold the two levels' blocks, left zero.
        foreach (int[] field in new[] { new[] { 12, 8 }, new[] { 16, 8 }, new[] { 28, 2 }, new[] { 80, 4 } })
        {
            BitConverter.GetBytes(field[1]).CopyTo(dds, field[0]);
        }
        Provide("bg/room.png", Served("images/bg_room.png"), "bg/broken.png", new byte[] { 1, 2, 3 }, "bg/mipped.dds", dds);
        var textures = new SharedTextures();

        // Textures take their path as their name and are cached, so a second load returns the same
        // object.
        Texture2D room = textures.Load("bg/room.png");
        Assert.Equal(new[] { 9, 16 }, new[] { room.width, room.height });
        Assert.Equal("bg/room.png", room.name);
        Assert.Same(room, textures.Load("bg/room.png"));
        Assert.Null(textures.Load("bg/broken.png"));
        Texture2D mipped = textures.Load("bg/mipped.dds");
        // Two mip levels in the file give a mipmapCount of 2.
        Assert.Equal(new[] { 8, 8, 2 }, new[] { mipped.width, mipped.height, mipped.mipmapCount });
        Assert.Null(textures.Load("bg/missing.png"));
    }

    [Fact]
    public void TexturesRetryAndReloadCanvasIncludesSaveBackAndMetaReadsDotDecimals()
    {
        string dir = Provide("bg/room.png", Served("images/aoi_normal.png"),
            "main.xml", Encoding.UTF8.GetBytes("<canvas w=\"1080\" h=\"1920\"><include path=\"parts.xml\"/><node name=\"Room\" x=\"1.5\"/></canvas>"),
            "parts.xml", Encoding.UTF8.GetBytes("<canvas><node name=\"Aoi\"/></canvas>"));
        var textures = new SharedTextures();
        // A failed load is not remembered: once the file exists, the same path loads.
        Assert.Null(textures.Load("bg/street.png"));
        File.WriteAllBytes(dir + "bg/street.png", Served("images/bg_street.png"));
        Assert.NotNull(textures.Load("bg/street.png"));

        Texture2D room = textures.Load("bg/room.png");
        File.WriteAllBytes(dir + "bg/room.png", Served("images/bg_room.png"));
        // ReloadResource rereads the file, so the next Load gives the 9-pixel-wide room image;
        // KeepAlive keeps the first texture reachable until then.
        textures.ReloadResource("bg/room.png");
        Assert.Equal(9, textures.Load("bg/room.png").width);
        GC.KeepAlive(room);

        // in a comma-decimal culture: an included canvas's nodes read, and written back as the canvas's own; meta decimals
        Game.CommaDecimals(() =>
        {
            // The included canvas's nodes follow the canvas's own, and ToXml writes them so that
            // the saved file reads back the same list.
            var canvas = new CanvasData();
            Assert.True(canvas.Load("main.xml"));
            Assert.Equal(new[] { "Room", "Aoi" }, canvas.Nodes.Select(n => n.id));
            File.WriteAllText(dir + "saved.xml", canvas.ToXml());
            Assert.True(canvas.Load("saved.xml"));
            Assert.Equal(new[] { "Room", "Aoi" }, canvas.Nodes.Select(n => n.id));
            Assert.Equal(1.5f, canvas.Nodes[0].x);
            // ResourceMeta parses its string with dot decimals whatever the culture.
            Assert.Equal(1.5f, new ResourceMeta(new Dictionary<string, string> { { "scale", "1.5" } }).GetFloat("scale"));
        });
    }

    [Fact]
    public void SoundsLoadFromTheServedOggAndUnreadableOnesAreNull()
    {
        Provide("se/chime.ogg", Served("sounds/chime.ogg"), "se/noise.mp3", new byte[] { 1, 2, 3, 4 });
        var sounds = new SharedSounds();

        AudioClip chime = sounds.Load("se/chime.ogg");
        // The served ogg is mono and about 0.3 s long; bytes that decode as nothing give null, as
        // does a missing file.
        Assert.Equal(1, chime.channels);
        Assert.Equal(0.3f, chime.length, 2);
        Assert.Null(sounds.Load("se/noise.mp3"));
        Assert.Null(sounds.Load("se/missing.ogg"));
    }
}
