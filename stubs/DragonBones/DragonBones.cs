// Stand-in for the DragonBones Unity runtime (the parts CanvasManager calls): the factory reads the skeleton's JSON
// (armatures, slots, skins, animations) and the atlas's JSON; an armature holds that data and its animation states,
// whose time advances with the player's frames and which report "complete" events. Nothing is drawn or deformed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace DragonBones
{
    public delegate void ListenerDelegate<T>(string type, T eventObject);

    public enum AnimationFadeOutMode
    {
        None,
        SameLayer,
        SameGroup,
        SameLayerAndGroup,
        All,
        Single
    }

    public class DragonBonesData
    {
        public string name;
        public float frameRate;
        public readonly Dictionary<string, ArmatureData> armatures = new Dictionary<string, ArmatureData>();
    }

    public class ArmatureData
    {
        public string name;
        public readonly List<SlotData> slots = new List<SlotData>();
        public readonly Dictionary<string, SkinData> skins = new Dictionary<string, SkinData>();
        public readonly Dictionary<string, AnimationData> animations = new Dictionary<string, AnimationData>();
    }

    public class SlotData
    {
        public string name;
        public int displayIndex;
    }

    public class SkinData
    {
        public string name;
        public readonly Dictionary<string, List<DisplayData>> displays = new Dictionary<string, List<DisplayData>>();

        public List<DisplayData> GetDisplays(string slotName)
        {
            List<DisplayData> list;
            return displays.TryGetValue(slotName, out list) ? list : null;
        }
    }

    public class DisplayData
    {
        public string name;
    }

    public class AnimationData
    {
        public string name;
        public float duration;  // seconds
        public int playTimes;   // 0: loops for ever
    }

    public class TextureAtlasData
    {
        public string name;
        public string imagePath;
        public uint width;
        public uint height;
        public float scale;
        public bool _disposeEnabled;
    }

    public class UnityTextureAtlasData : TextureAtlasData
    {
        public Material texture;
    }

    public class EventObject
    {
        public string type;
        public Armature armature;
        public AnimationState animationState;
    }

    public class AnimationConfig
    {
        public AnimationFadeOutMode fadeOutMode;
        public int playTimes;
        public int layer;
        public bool resetToPose;
        public string name;
        public string animation;
        public string group;

        public void Clear()
        {
            fadeOutMode = AnimationFadeOutMode.SameLayerAndGroup;
            playTimes = -1;
            layer = 0;
            resetToPose = true;
            name = "";
            animation = "";
            group = "";
        }
    }

    public class AnimationState
    {
        internal float time;
        internal bool completed;

        public string name;
        public string group;
        public int layer;
        public int playTimes;
        public float totalTime;
        public float weight = 1.0f;
        public bool isPlaying { get; internal set; }
        public bool isCompleted { get { return completed; } }

        // Time within the current loop.
        public float currentTime
        {
            get { return totalTime <= 0f || (playTimes > 0 && time >= totalTime * playTimes) ? totalTime : time % totalTime; }
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    public class Animation
    {
        private readonly Armature m_armature;
        private readonly List<AnimationState> m_states = new List<AnimationState>();

        internal Animation(Armature armature)
        {
            m_armature = armature;
        }

        public bool HasAnimation(string animationName)
        {
            return m_armature.armatureData.animations.ContainsKey(animationName);
        }

        public List<AnimationState> GetStates()
        {
            return m_states;
        }

        /// <summary>
        /// With no name, this stub plays the first animation listed for the armature. The
        /// DragonBones runtime instead resumes the last animation state or plays the armature's
        /// default animation.
        /// </summary>
        public AnimationState Play(string animationName = null, int playTimes = -1)
        {
            AnimationConfig config = new AnimationConfig();
            config.Clear();
            config.playTimes = playTimes;
            config.animation = animationName ?? m_armature.armatureData.animations.Keys.FirstOrDefault();
            return PlayConfig(config);
        }

        public AnimationState PlayConfig(AnimationConfig config)
        {
            AnimationData data;
            if (config.animation == null || !m_armature.armatureData.animations.TryGetValue(config.animation, out data))
            {
                return null;
            }
            string group = config.group ?? "";
            // The stub drops the states being replaced at once. The runtime fades them out over
            // the config's fade time and keeps updating them while they fade.
            switch (config.fadeOutMode)
            {
                case AnimationFadeOutMode.SameLayer: m_states.RemoveAll(s => s.layer == config.layer); break;
                case AnimationFadeOutMode.SameGroup: m_states.RemoveAll(s => s.group == group); break;
                case AnimationFadeOutMode.SameLayerAndGroup: m_states.RemoveAll(s => s.layer == config.layer && s.group == group); break;
                case AnimationFadeOutMode.All:
                case AnimationFadeOutMode.Single: m_states.Clear(); break;
            }
            AnimationState state = new AnimationState();
            state.name = string.IsNullOrEmpty(config.name) ? data.name : config.name;
            state.group = group;
            state.layer = config.layer;
            state.playTimes = config.playTimes < 0 ? data.playTimes : config.playTimes;
            state.totalTime = data.duration;
            state.isPlaying = true;
            m_states.Add(state);
            return state;
        }

        public AnimationState GotoAndStopByProgress(string animationName, float progress = 0f)
        {
            AnimationState state = Play(animationName, 1);
            if (state != null)
            {
                state.time = state.totalTime * Mathf.Clamp01(progress);
                state.Stop();
            }
            return state;
        }

        internal void AdvanceTime(float passedTime)
        {
            foreach (AnimationState state in m_states.ToArray())
            {
                if (!state.isPlaying)
                {
                    continue;
                }
                state.time += passedTime;
                if (state.playTimes > 0 && state.time >= state.totalTime * state.playTimes)
                {
                    state.time = state.totalTime * state.playTimes;
                    state.completed = true;
                    state.isPlaying = false;
                    m_armature.Dispatch("complete", state);
                }
            }
        }
    }

    public class Slot
    {
        public string name;
        public int displayIndex;
    }

    public class Armature
    {
        private readonly List<Slot> m_slots;
        internal ListenerDelegate<EventObject> listeners;

        internal Armature(ArmatureData data)
        {
            armatureData = data;
            name = data.name;
            animation = new Animation(this);
            m_slots = data.slots.Select(s => new Slot { name = s.name, displayIndex = s.displayIndex }).ToList();
        }

        public string name { get; private set; }
        public ArmatureData armatureData { get; private set; }
        public Animation animation { get; private set; }

        public List<Slot> GetSlots()
        {
            return m_slots;
        }

        public void AdvanceTime(float passedTime)
        {
            animation.AdvanceTime(passedTime);
        }

        internal void Dispatch(string type, AnimationState state)
        {
            if (listeners != null)
            {
                listeners(type, new EventObject { type = type, armature = this, animationState = state });
            }
        }
    }

    public class UnityArmatureComponent : MonoBehaviour
    {
        public Armature armature { get; internal set; }

        public Animation animation { get { return armature.animation; } }

        public void AddEventListener(string type, ListenerDelegate<EventObject> listener)
        {
            armature.listeners += (t, e) =>
            {
                if (t == type)
                {
                    listener(t, e);
                }
            };
        }

        private void Update()
        {
            if (armature != null)
            {
                armature.AdvanceTime(Time.deltaTime);
            }
        }
    }

    public class UnityFactory
    {
        public static readonly UnityFactory factory = new UnityFactory();

        private readonly Dictionary<string, DragonBonesData> m_data = new Dictionary<string, DragonBonesData>();

        private static List<object> List(Dictionary<string, object> raw, string key)
        {
            object v;
            return raw != null && raw.TryGetValue(key, out v) && v is List<object> ? (List<object>)v : new List<object>();
        }

        private static string Str(Dictionary<string, object> raw, string key, string fallback)
        {
            object v;
            return raw.TryGetValue(key, out v) && v != null ? Convert.ToString(v, CultureInfo.InvariantCulture) : fallback;
        }

        private static float Num(Dictionary<string, object> raw, string key, float fallback)
        {
            object v;
            return raw.TryGetValue(key, out v) && v != null ? Convert.ToSingle(v, CultureInfo.InvariantCulture) : fallback;
        }

        // The DragonBones JSON format: armature[] with slot[], skin[].slot[].display[] and animation[] (duration in frames).
        public DragonBonesData ParseDragonBonesData(Dictionary<string, object> rawData, string name = null, float scale = 1.0f)
        {
            if (rawData == null || List(rawData, "armature").Count == 0)
            {
                return null;
            }
            DragonBonesData data = new DragonBonesData();
            data.name = name ?? Str(rawData, "name", "");
            data.frameRate = Num(rawData, "frameRate", 24f);
            foreach (Dictionary<string, object> rawArmature in List(rawData, "armature").OfType<Dictionary<string, object>>())
            {
                ArmatureData armature = new ArmatureData();
                armature.name = Str(rawArmature, "name", "");
                float frameRate = Num(rawArmature, "frameRate", data.frameRate);
                foreach (Dictionary<string, object> rawSlot in List(rawArmature, "slot").OfType<Dictionary<string, object>>())
                {
                    armature.slots.Add(new SlotData { name = Str(rawSlot, "name", ""), displayIndex = (int)Num(rawSlot, "displayIndex", 0f) });
                }
                foreach (Dictionary<string, object> rawSkin in List(rawArmature, "skin").OfType<Dictionary<string, object>>())
                {
                    SkinData skin = new SkinData();
                    skin.name = Str(rawSkin, "name", "default");
                    foreach (Dictionary<string, object> rawSlot in List(rawSkin, "slot").OfType<Dictionary<string, object>>())
                    {
                        skin.displays[Str(rawSlot, "name", "")] = List(rawSlot, "display").OfType<Dictionary<string, object>>()
                            .Select(d => new DisplayData { name = Str(d, "name", "") }).ToList();
                    }
                    armature.skins[skin.name] = skin;
                }
                foreach (Dictionary<string, object> rawAnimation in List(rawArmature, "animation").OfType<Dictionary<string, object>>())
                {
                    AnimationData animation = new AnimationData();
                    animation.name = Str(rawAnimation, "name", "");
                    animation.duration = frameRate > 0f ? Num(rawAnimation, "duration", 1f) / frameRate : 0f;
                    animation.playTimes = (int)Num(rawAnimation, "playTimes", 1f);
                    armature.animations[animation.name] = animation;
                }
                data.armatures[armature.name] = armature;
            }
            return data;
        }

        public void AddDragonBonesData(DragonBonesData data, string name = null)
        {
            m_data[name ?? data.name] = data;
        }

        /// <summary>
        /// The textureAtlas argument and the atlas's regions are ignored, so texture stays null.
        /// Nothing is stored in the factory, whereas the runtime keeps the texture and registers
        /// the atlas data.
        /// </summary>
        public TextureAtlasData ParseTextureAtlasData(Dictionary<string, object> rawData, object textureAtlas, string name = null, float scale = 1.0f)
        {
            UnityTextureAtlasData atlas = new UnityTextureAtlasData();
            atlas.name = name ?? Str(rawData, "name", "");
            atlas.imagePath = Str(rawData, "imagePath", "");
            atlas.width = (uint)Num(rawData, "width", 0f);
            atlas.height = (uint)Num(rawData, "height", 0f);
            atlas.scale = scale;
            return atlas;
        }

        // Null when the data or the armature is not known (an empty armature name takes the first).
        public UnityArmatureComponent BuildArmatureComponent(string armatureName, string dragonBonesName = "", string skinName = "", string textureAtlasName = "", GameObject gameObject = null, bool isUGUI = false)
        {
            DragonBonesData data;
            if (!m_data.TryGetValue(dragonBonesName ?? "", out data))
            {
                data = string.IsNullOrEmpty(dragonBonesName) ? m_data.Values.FirstOrDefault() : null;
            }
            ArmatureData armatureData = null;
            if (data != null && !data.armatures.TryGetValue(armatureName ?? "", out armatureData) && string.IsNullOrEmpty(armatureName))
            {
                armatureData = data.armatures.Values.FirstOrDefault();
            }
            if (armatureData == null)
            {
                Debug.LogWarning("DragonBones: no armature " + armatureName + " in " + dragonBonesName);
                return null;
            }
            GameObject go = gameObject ?? new GameObject(armatureData.name);
            UnityArmatureComponent component = go.AddComponent<UnityArmatureComponent>();
            component.armature = new Armature(armatureData);
            return component;
        }

        /// <summary>
        /// disposeData is ignored and nothing is disposed; only the stub's table of skeleton data
        /// is emptied, while the runtime also drops its atlas data.
        /// </summary>
        public void Clear(bool disposeData = true)
        {
            m_data.Clear();
        }
    }

    public static class UnityFactoryHelper
    {
        // The atlas image's Resources path: the JSON's folder (below Resources/) and the image name without extension.
        public static string GetTextureAtlasImagePath(string textureAtlasJSONPath, string textureAtlasImageName)
        {
            string path = textureAtlasJSONPath.Replace('\\', '/');
            int index = path.LastIndexOf("Resources/", StringComparison.Ordinal);
            if (index >= 0)
            {
                path = path.Substring(index + "Resources/".Length);
            }
            index = path.LastIndexOf('/');
            string image = index >= 0 ? path.Substring(0, index + 1) + textureAtlasImageName : textureAtlasImageName;
            index = image.LastIndexOf('.');
            return index > image.LastIndexOf('/') ? image.Substring(0, index) : image;
        }

        public static Material GenerateMaterial(string shaderName, string materialName, Texture texture)
        {
            Material material = new Material(Shader.Find(shaderName));
            material.name = materialName;
            material.mainTexture = texture;
            return material;
        }
    }
}
