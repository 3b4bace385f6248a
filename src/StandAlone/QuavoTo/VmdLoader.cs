/*
 * Parses text pose data (VPD) and binary motion data (VMD), read through ResourcesProvider, into a
 * VMDAnimation; Load picks the parser from the header magic. Records are grouped by bone or morph
 * name. FramesToBoneCurves turns each bone's frames into position curves and Euler rotation
 * curves, inserting sampled keys where a segment uses Bezier interpolation. Tangents are
 * straight-line slopes, and one-key bone curves are padded to two. IK on/off records become
 * near-stepped curves, and camera, light and shadow records are skipped.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace QuavoTo
{
	public class VmdLoader
	{
        /// <summary>
        /// Each Bezier segment is split into this many steps, so seven extra keys go between two
        /// frames.
        /// </summary>
        private const int InterpolationSamples = 8;
        /// <summary>
        /// Tangent mode value written into every linearized keyframe.
        /// </summary>
        private const int LinearTangentMode = 21;

        private static readonly string VpdMagic = "Vocaloid Pose Data file";
        private static readonly string VmdMagic = "Vocaloid Motion Data 0002";


        #region VMDFrame structures etc.

        private class VMDFrame
        {
            public uint utime;
            public float time;
            /// <summary>
            /// Position x, y, z at indices 0 to 2, then the rotation quaternion x, y, z, w at 3 to
            /// 6.
            /// </summary>
            public float[] posRot = new float[7];
            /// <summary>
            /// 64 bytes for VMD frames and null for VPD frames, which IsLinear then treats as
            /// linear.
            /// </summary>
            public byte[] interpolation;

            public Quaternion rot { get { return new Quaternion(posRot[3], posRot[4], posRot[5], posRot[6]); } }

            /// <summary>
            /// Reads Bezier handle ab (0 or 1) for channel type (0 to 2 position, 3 rotation): x
            /// comes from byte ab*8+type and y from ab*8+4+type, both scaled by 1/127. For example,
            /// handle 0 of channel 1 uses bytes 1 and 5.
            /// </summary>
            public Vector2 GetTangent(int type, int ab)
            {
                return new Vector2(
                    interpolation[ab * 8 + type],
                    interpolation[ab * 8 + 4 + type]
                    ) / 127.0f;
            }

            /// <summary>
            /// When both handles lie on the diagonal (x equal to y) the Bezier is a straight line,
            /// so no extra samples are needed.
            /// </summary>
            public bool IsLinear(int type)
            {
                if (interpolation == null)
                    return true;

                byte x0 = interpolation[0 + type];
                byte y0 = interpolation[4 + type];
                byte x1 = interpolation[8 + type];
                byte y1 = interpolation[12 + type];

                return x0 == y0 && x1 == y1;
            }
        }
        private class MorphFrame
        {
            public float time;
            public float value;
        }

        #endregion

        /// <summary>
        /// Files without the VPD magic go to LoadVmd, which returns null unless the VMD magic
        /// matches; a missing file also gives null.
        /// </summary>
        public static VMDAnimation Load(string path)
        {
            byte[] data = ResourcesProvider.LoadData(path);
            if (data == null)
                return null;

            if(CheckMagic(data, VpdMagic))
                return LoadVpd(data, path);
            else
                return LoadVmd(data, path);
        }

        public static VMDAnimation LoadVpd(string path)
        {
            byte[] data = ResourcesProvider.LoadData(path);
            if (data == null)
                return null;

            return LoadVpd(data, path);
        }

        /// <summary>
        /// After the first two semicolons, each '{' starts a bone whose name runs to the next
        /// carriage return. A position line of at least three comma-separated numbers follows, then
        /// a rotation line of at least four, each ending in a semicolon. Parsing stops quietly at
        /// the first bone that breaks this shape and keeps the bones read so far.
        /// </summary>
        public static VMDAnimation LoadVpd(byte[] data, string name)
        {
            if (!CheckMagic(data, VpdMagic))
                return null;

            string content = ShiftJISToString(data);
            if (content == null)
                return null;

            int idx = content.IndexOf(';');
            if (idx < 0)
                return null;

            idx = content.IndexOf(';', idx + 1);
            if (idx < 0)
                return null;

            VMDAnimation anim = new VMDAnimation(name);

            idx = content.IndexOf('{', idx);
            while (idx > 0)
            {
                idx++;
                int end = content.IndexOf('\r', idx);
                if (end < 0)
                    break;

                string boneName = content.Substring(idx, end - idx);
                idx = end;

                end = content.IndexOf(';', idx);
                if (end < 0)
                    break;

                // The position text starts at the carriage return after the name; float.Parse
                // accepts that leading line-break whitespace.
                string[] posSplit = content.Substring(idx, end - idx).Split(',');
                if (posSplit.Length < 3)
                    break;

                idx = content.IndexOf('\r', end);
                if (idx < 0)
                    break;
                end = content.IndexOf(';', idx);
                if (end < 0)
                    break;
                string[] rotSplit = content.Substring(idx, end - idx).Split(',');
                if (rotSplit.Length < 4)
                    break;

                // A pose is a single frame, so each bone curve gets one key, which
                // AddDummyKeyframe doubles.
                List<VMDFrame> frames = new List<VMDFrame>();
                var frame = new VMDFrame();
                frames.Add(frame);
                for (int i = 0; i < 3; i++)
                    frame.posRot[i] = float.Parse(posSplit[i], CultureInfo.InvariantCulture);
                for (int i = 0; i < 4; i++)
                    frame.posRot[i + 3] = float.Parse(rotSplit[i], CultureInfo.InvariantCulture);

                // Dictionary.Add throws if the same bone name appears twice.
                anim.m_boneCurves.Add(boneName, FramesToBoneCurves(frames));

                idx = content.IndexOf('{', idx);
            }

            return anim;
        }

        public static VMDAnimation LoadVmd(string path)
        {
            byte[] data = ResourcesProvider.LoadData(path);
            if (data == null)
                return null;

            return LoadVmd(data, path);
        }

        /// <summary>
        /// Reads in order: a 30-byte header, a 20-byte model name, bone frames, morph frames,
        /// camera and light records, then optionally shadow and IK records. Counts are
        /// little-endian Int32 values, and ReadInt32 or ReadSingle past the end of the data throws.
        /// </summary>
        public static VMDAnimation LoadVmd(byte[] data, string name)
        {
            if (!CheckMagic(data, VmdMagic))
                return null;

            VMDAnimation anim = new VMDAnimation(name);

            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            {
                reader.ReadBytes(30); // VMD + null paddings + "0002"

                // model name
                ReadString(reader, 20);


                // Body animations

                Dictionary<string, List<VMDFrame>> boneFrames = new Dictionary<string, List<VMDFrame>>();
                // Each bone record is 111 bytes: a 15-byte name, a frame number, seven floats and
                // 64 interpolation bytes.
                int numFrames = reader.ReadInt32();
                for (int i = 0; i < numFrames; i++)
                {
                    string boneName = ReadString(reader, 15);

                    List<VMDFrame> frameList;
                    if (!boneFrames.TryGetValue(boneName, out frameList))
                    {
                        frameList = new List<VMDFrame>();
                        boneFrames.Add(boneName, frameList);
                    }

                    VMDFrame fr = new VMDFrame();

                    fr.utime = reader.ReadUInt32();
                    // Frame numbers become seconds at 30 frames per second, e.g. frame 45 becomes
                    // 1.5.
                    fr.time = fr.utime * (1.0f / 30.0f);
                    for (int j = 0; j < fr.posRot.Length; j++)
                        fr.posRot[j] = reader.ReadSingle();
                    fr.interpolation = reader.ReadBytes(64);

                    frameList.Add(fr);
                }
                // extract body animation curves from frames
                foreach(var k in boneFrames)
                {
                    // One bone's frames may arrive out of order; FramesToBoneCurves sorts them.
                    anim.m_boneCurves.Add(k.Key, FramesToBoneCurves(k.Value));
                }


                // Morph animations

                Dictionary<string, List<MorphFrame>> morphFrames = new Dictionary<string, List<MorphFrame>>();
                int numMorphs = reader.ReadInt32();
                for (int i = 0; i < numMorphs; i++)
                {
                    string morphName = ReadString(reader, 15);

                    List<MorphFrame> frameList;
                    if (!morphFrames.TryGetValue(morphName, out frameList))
                    {
                        frameList = new List<MorphFrame>();
                        morphFrames.Add(morphName, frameList);
                    }

                    MorphFrame fr = new MorphFrame();
                    // Morph records are 23 bytes: a 15-byte name, a frame number and a weight.
                    fr.time = reader.ReadUInt32() * (1.0f / 30.0f);
                    fr.value = reader.ReadSingle();

                    frameList.Add(fr);
                }
                // extract morph curves from frames
                foreach (var m in morphFrames)
                {
                    var curve = new AnimationCurve();

                    // sort keyframes by time
                    m.Value.Sort((x, y) => x.time.CompareTo(y.time));
                    Keyframe[] keyframes = new Keyframe[m.Value.Count];
                    for (int j = 0; j < m.Value.Count; j++)
                    {
                        var vf = m.Value[j];
                        keyframes[j] = new Keyframe(vf.time, vf.value);
                    }

                    // Morph records carry no interpolation data, so morph curves get straight
                    // segments only; a single-key morph curve is not padded with AddDummyKeyframe.
                    LinearizeTangents(keyframes);

                    curve.keys = keyframes;
                    anim.m_morphCurves.Add(m.Key, curve);
                }


                // camera animations ignored

                int numCameras = reader.ReadInt32();
                if (numCameras > 0)
                {
                    // Skipped as fixed records of 61 bytes each; a zero or negative count moves
                    // nothing.
                    reader.BaseStream.Position += numCameras * 61;
                }


                // light animations ignored
                int numLights = reader.ReadInt32();
                if (numLights > 0)
                {
                    reader.BaseStream.Position += numLights * 28;
                }

                // IK state
                if (reader.BaseStream.Position + 8 >= reader.BaseStream.Length)
                    return anim;
                int numShadows = reader.ReadInt32(); // self shadow animations ignored
                // Shadow records are skipped at 9 bytes each.
                reader.BaseStream.Position += numShadows * 9;
                int numIKStates = reader.ReadInt32();
                if(numIKStates > 0)
                {
                    // Each IK record holds a frame number, a visibility flag, then a count of
                    // 21-byte entries, each a 20-byte IK name and an enabled flag.
                    for(int i = 0; i < numIKStates; ++i)
                    {
                        float frameTime = reader.ReadUInt32() * (1.0f / 30.0f);
                        reader.ReadBoolean(); //Show
                        int numIks = reader.ReadInt32();
                        for (int j = 0; j < numIks; ++j)
                        {
                            var ikName = ReadString(reader, 20);
                            var enabled = reader.ReadBoolean();
                            if (!anim.m_ikCurves.TryGetValue(ikName, out AnimationCurve curve))
                            {
                                anim.m_ikCurves.Add(ikName, curve = new AnimationCurve());
                                // An IK first seen disabled after the first frame gets a leading
                                // key of 0 at time zero, so it reads as enabled before that frame.
                                if (!enabled && frameTime > (1.0f/60.0f)) // not the first frame and not enabled
                                    curve.AddKey(0, 0);
                            }
                            // Values are inverted: enabled is stored as 0 and disabled as 1. On a
                            // state change, a key holding the previous value goes a tenth of a
                            // frame before the new key, giving a near-step. For example, disabled
                            // until frame 30 then enabled gives keys (about 0.9967, 1) and (1.0,
                            // 0).
                            if(curve.keys.Length != 0 && (curve.keys[curve.keys.Length - 1].value < 0.5f) != enabled)
                            {
                                // do to one curve one value so that no smooth blending occurs
                                curve.AddKey(frameTime - 1.0f/30.0f/10.0f, enabled ? 1 : 0);
                            }
                            curve.AddKey(frameTime, enabled ? 0 : 1);
                        }
                    }
                }
            }

            return anim;
        }

        /// <summary>
        /// Sets both tangents of each segment to its slope, e.g. keys (0, 0) and (0.5, 10) get
        /// slope 20. An inner key thus takes its out tangent from the next segment and its in
        /// tangent from the previous one; keys with equal times give a zero divisor.
        /// </summary>
        private static void LinearizeTangents(Keyframe[] keyframes)
        {
            for (int i = 1; i < keyframes.Length; i++)
            {
                keyframes[i - 1].outTangent = keyframes[i].inTangent
                    = (keyframes[i].value - keyframes[i - 1].value)
                    / (keyframes[i].time - keyframes[i - 1].time);
                keyframes[i - 1].tangentMode = keyframes[i].tangentMode
                    = LinearTangentMode;
            }
        }

        /// <summary>
        /// Same as LinearizeTangents, but the slope takes the shorter way around the circle via
        /// GetLinearTangentForRotation.
        /// </summary>
        private static void LinearizeRotTangents(Keyframe[] keyframes)
        {
            for (int i = 1; i < keyframes.Length; i++)
            {
                keyframes[i - 1].outTangent = keyframes[i].inTangent
                    = GetLinearTangentForRotation(keyframes[i - 1], keyframes[i]);
                keyframes[i - 1].tangentMode = keyframes[i].tangentMode
                    = LinearTangentMode;
            }
        }

        /// <summary>
        /// transform VMDFrame list into BoneCurves, containing AnimationCurves for position and rotation.
        /// </summary>
        /// <param name="bf"></param>
        /// <returns></returns>
        private static VMDAnimation.BoneCurves FramesToBoneCurves(List<VMDFrame> bf)
        {
            // sort keyframes by time
            bf.Sort((x, y) => (int)(x.utime - y.utime));

            // Channels without samples keep null curves, which AddCurves skips; a non-empty frame
            // list yields samples for every channel.
            var boneCurves = new VMDAnimation.BoneCurves();

            for (int i = 0; i < 3; i++)
            {
				List<KeyValuePair<float, float>> values = SampleFloatCurve(bf, i);

                if (values.Count == 0)
                    continue;

				Keyframe[] keyframes = new Keyframe[values.Count];
				int j = 0;
				foreach (var v in values)
				{
					keyframes[j++] = new Keyframe(
                        v.Key,
                        v.Value);
				}
                LinearizeTangents(keyframes);
                // Linearizing runs first, and the padding then resets the two facing tangents to
                // zero.
                AddDummyKeyframe(ref keyframes);
                var curve = new AnimationCurve(keyframes);

                switch (i)
				{
					case 0:
						boneCurves.posX = curve;
						break;
					case 1:
						boneCurves.posY = curve;
						break;
					case 2:
						boneCurves.posZ = curve;
						break;
				}
				
            }

            // Rotation is sampled as quaternions and split into Euler angles per key, so each
            // curve holds the 0 to 360 degree values of Quaternion.eulerAngles.
            var rot = SampleRotCurve(bf);
            if (rot.Count > 0)
            {
                var keyframesX = new Keyframe[rot.Count];
                var keyframesY = new Keyframe[rot.Count];
                var keyframesZ = new Keyframe[rot.Count];
                for (int j = 0; j < rot.Count; ++j)
                {
                    var v = rot[j];
                    var euler = v.Value.eulerAngles;
                    keyframesX[j] = new Keyframe(v.Key, euler.x);
                    keyframesY[j] = new Keyframe(v.Key, euler.y);
                    keyframesZ[j] = new Keyframe(v.Key, euler.z);
                }
                LinearizeRotTangents(keyframesX);
                LinearizeRotTangents(keyframesY);
                LinearizeRotTangents(keyframesZ);
                AddDummyKeyframe(ref keyframesX);
                AddDummyKeyframe(ref keyframesY);
                AddDummyKeyframe(ref keyframesZ);

                boneCurves.rotX = new AnimationCurve(keyframesX);
                boneCurves.rotY = new AnimationCurve(keyframesY);
                boneCurves.rotZ = new AnimationCurve(keyframesZ);
			}


            return boneCurves;
        }

		/// <summary>
		/// Returns (time, value) pairs for channel idx: one per frame, plus seven Bezier samples
		/// before any frame whose interpolation for this channel is not linear. The handles come
		/// from the later frame of each segment, and each sample's x and y are mapped between the
		/// two frames' times and values.
		/// </summary>
		private static List<KeyValuePair<float, float>> SampleFloatCurve(List<VMDFrame> vmdFrames, int idx)
		{
			List<KeyValuePair<float, float>> result = new List<KeyValuePair<float, float>>();
			for(int i=0; i<vmdFrames.Count; ++i)
			{
				var vmdFrame = vmdFrames[i];
				result.Add(new KeyValuePair<float, float>(
					vmdFrame.time,
					vmdFrame.posRot[idx]));
                if (i + 1 < vmdFrames.Count && !vmdFrames[i + 1].IsLinear(idx))
                {
                    // need extra keyframes for bezier curves
                    var nextFrame = vmdFrames[i + 1];
                    var bezierHandle1 = nextFrame.GetTangent(idx, 0);
                    var bezierHandle2 = nextFrame.GetTangent(idx, 1);
                    for (int j = 1; j < InterpolationSamples; ++j)
                    {
                        var CP = SampleBezier(bezierHandle1, bezierHandle2, j / (float)InterpolationSamples);
                        result.Add(new KeyValuePair<float, float>(
                            Mathf.Lerp(vmdFrame.time, nextFrame.time, CP.x),
                            Mathf.Lerp(vmdFrame.posRot[idx], nextFrame.posRot[idx], CP.y)));
                    }
                }
			}
			return result;
		}

        /// <summary>
        /// Samples like SampleFloatCurve, but uses channel 3 interpolation and Slerp between the
        /// two quaternions for the in-between values.
        /// </summary>
        private static List<KeyValuePair<float, Quaternion>> SampleRotCurve(List<VMDFrame> vmdFrames)
        {
            var result = new List<KeyValuePair<float, Quaternion>>();
            for (int i = 0; i < vmdFrames.Count; ++i)
            {
                var vmdFrame = vmdFrames[i];
                result.Add(new KeyValuePair<float, Quaternion>(
                    vmdFrame.time,
                    vmdFrame.rot));
                if (i + 1 < vmdFrames.Count && !vmdFrames[i + 1].IsLinear(3))
                {
                    // need extra keyframes for bezier curves
                    var nextFrame = vmdFrames[i + 1];
                    var bezierHandle1 = nextFrame.GetTangent(3, 0);
                    var bezierHandle2 = nextFrame.GetTangent(3, 1);
                    for (int j = 1; j < InterpolationSamples; ++j)
                    {
                        var CP = SampleBezier(bezierHandle1, bezierHandle2, j / (float)InterpolationSamples);
                        result.Add(new KeyValuePair<float, Quaternion>(
                            Mathf.Lerp(vmdFrame.time, nextFrame.time, CP.x),
                            Quaternion.Slerp(vmdFrame.rot, nextFrame.rot, CP.y)));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Builds a curve straight from frame values with flat tangents and no Bezier samples; an
        /// empty list gives an empty curve.
        /// </summary>
        private static AnimationCurve FramesToCurve(List<VMDFrame> vmdFrames, int idx)
        {
            AnimationCurve curve = new AnimationCurve();

            if (vmdFrames.Count == 0)
                return curve;

            // don't use bezier curves, as those don't work when animations are blended together etc.
            Keyframe[] keyframes = new Keyframe[vmdFrames.Count];
            int j = 0;
            foreach (var v in vmdFrames)
            {
                keyframes[j++] = new Keyframe(v.time, v.posRot[idx],
                    0f,
                    0f);
            }

            curve.keys = keyframes;

            return curve;
        }

        /// <summary>
        /// Evaluates a cubic Bezier from (0, 0) to (1, 1) through the two handles at parameter t by
        /// repeated Lerp. x maps time and y maps value, so samples are not evenly spaced in time.
        /// With handles (0.5, 0) and (0.5, 1) at t = 0.25 it returns about (0.297, 0.156), which
        /// between (0, 0) and (1, 10) places a key at time 0.297 with value 1.5625.
        /// </summary>
        private static Vector2 SampleBezier(Vector2 bezierHandleA, Vector2 bezierHandleB, float t)
        {
            var P1 = Vector2.zero;
            var P2 = bezierHandleA;
            var P3 = bezierHandleB;
            var P4 = new Vector2(1, 1);

            var C1 = Vector2.Lerp(P1, P2, t);
            var C2 = Vector2.Lerp(P2, P3, t);
            var C3 = Vector2.Lerp(P3, P4, t);

            var D1 = Vector2.Lerp(C1, C2, t);
            var D2 = Vector2.Lerp(C2, C3, t);

            return Vector2.Lerp(D1, D2, t);
        }

        #region read/write basics

        private static string ReadString(BinaryReader reader, int count)
        {
            // Reads a fixed-width field and decodes it, so the stream advances by count bytes
            // whatever the string length.
            return ShiftJISToString(reader.ReadBytes(count));
        }

        /// <summary>
        /// Decodes the bytes up to the first zero as Shift-JIS (code page 932 via
        /// CodePagesEncodingProvider) and drops line feeds; returns an empty string when the first
        /// byte is zero.
        /// </summary>
        private static string ShiftJISToString(byte[] bytes)
        {
            if (bytes[0] == 0)
                return "";

            int numChars = 0;
            for (; numChars < bytes.Length; ++numChars)
            {
                if (bytes[numChars] == 0)
                    break;
            }

            byte[] characters = new byte[numChars];
            for (int i = 0; i < numChars; ++i)
                characters[i] = bytes[i];

            characters = Encoding.Convert(CodePagesEncodingProvider.Instance.GetEncoding(932), Encoding.UTF8, characters);
            return Encoding.UTF8.GetString(characters).Replace("\n", "");
        }

        /// <summary>
        /// Compares the leading bytes with the magic's characters one by one, which matches byte
        /// for byte only for the ASCII magic strings used here.
        /// </summary>
        private static bool CheckMagic(byte[] data, string magic)
        {
            if (data.Length < magic.Length)
                return false;

            for (int i = 0; i < magic.Length; ++i)
            {
                if (data[i] != magic[i])
                    return false;
            }
            return true;
        }
        #endregion

        #region Unity specific utils
        /// <summary>
        /// Adds 360 once to a negative angle, e.g. -20 becomes 340.
        /// </summary>
        static float Mod360(float angle)
        {
            if (angle < 0)
            {
                return angle + 360;
            }

            return angle;
        }

        /// <summary>
        /// Slope along the shorter rotation, divided by the time gap. From 350 to 10 degrees the
        /// raw difference -340 wraps to 20. From 10 to 350 the difference 340 is at least 180, so
        /// it becomes -20.
        /// </summary>
        static float GetLinearTangentForRotation(Keyframe from_keyframe, Keyframe to_keyframe)
        {
            float toDegrees = Mod360(to_keyframe.value);
            float fromDegrees = Mod360(from_keyframe.value);
            float delta = Mod360(toDegrees - fromDegrees);

            if (delta >= 180)
                delta -= 360;

            return delta / (to_keyframe.time - from_keyframe.time);
        }

        /// <summary>
        /// Set a single keyframe to 2 keyframes with the same value in place.
        /// </summary>
        /// <param name="keyframes"></param>
        static void AddDummyKeyframe(ref Keyframe[] keyframes)
        {
            // A one-key curve gets a copy of that key 1/60000 second later, with flat facing
            // tangents and equal values; empty and longer arrays are left unchanged.
            if (keyframes.Length == 1)
            {
                Keyframe[] newKeyframes = new Keyframe[2]
                {
                    keyframes[0],
                    keyframes[0],
                };

                newKeyframes[1].time += 1.0f / 60000.0f;

                newKeyframes[0].outTangent = 0;
                newKeyframes[1].inTangent = 0;

                keyframes = newKeyframes;
            }
        }
        #endregion
    }
}
