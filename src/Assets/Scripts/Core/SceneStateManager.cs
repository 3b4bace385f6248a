/*
 * Keeps the scene's state as typed records in two holders, a permanent one and an immediate one,
 * and hands them to registered modules that turn them into effects on a CommandEngine. Callers
 * read and change records through GetState. ApplyState then walks the modules in sorted order,
 * passing each one the target state and the applied state. Modules are registered statically, so
 * they can exist before Start runs Init, which rebuilds both states and re-initialises every
 * module. JSON save goes through State, and on load each module reads back its own record types.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

namespace QuavoTo
{
    public class SceneStateManager : SingletonMonoBehaviour<SceneStateManager>
    {
        //データをシリアライズするために状態ごとに値を持たせて持ち運ぶ
        //インスタンスの状態は以下の2通り
        //Permanent : 常にDeifaultに戻り, 過去状態の影響を受けない. (画面エフェクトなど)
        //Immediate : 常にNull.Defaultに戻り, 過去の状態の影響を受ける. (選択肢など)
        public class StateHolder
        {
            public string name { get; private set; }
            Dictionary<Type, StatePrototype> m_data;

            /// <summary>
            /// Creates the record of type T on first request, so each type has exactly one instance
            /// per holder and reads never return null.
            /// </summary>
            public T Get<T>() where T : StatePrototype, new()
            {
                var type = typeof(T);

                if (!m_data.ContainsKey(type))
                    m_data.Add(type, new T());

                return (T)m_data[type];
            }

            public StateHolder(string name)
            {
                this.name = name;
                m_data = new Dictionary<Type, StatePrototype>();
            }

            /// <summary>
            /// Writes one JSON property per stored record, keyed by its GetName; the trailing comma
            /// is trimmed, so an empty holder gives "{}".
            /// </summary>
            public string ToJson()
            {
                List<string> names = new List<string>();
                string text = "{";

                foreach (var item in m_data)
                {
                    string n = item.Value.GetName();

                    names.Add(n);
                    text += $"\"{n}\":" + JsonHelper.ToJson(item.Value) + ",";
                }
                return text.TrimEnd(',') + "}";
            }

            /// <summary>
            /// Expects this holder's name at the JSON root and T's name inside it; if either key is
            /// missing, the stored record is left unchanged.
            /// </summary>
            public void FromJson<T>(string text) where T : SceneStateManager.StatePrototype, new()
            {
                LitJson.JsonData data = JsonHelper.FromJson(text);

                if (!data.Keys.Contains(name))
                    return;
                data = data[name];

                var t = new T();

                if (!data.Keys.Contains(t.GetName()))
                    return;

                if (!m_data.ContainsKey(typeof(T)))
                    m_data.Add(typeof(T), t);

                string json = data[t.GetName()].ToJson();
                m_data[typeof(T)] = JsonHelper.FromJson<T>(json);
            }
        }

        public class State
        {
            public StateHolder permanent;
            public StateHolder immediate;

            //getterの名前を略したいので.Get省略
            public T Permanent<T>() where T : StatePrototype, new() { return permanent.Get<T>(); }
            public T Immediate<T>() where T : StatePrototype, new() { return immediate.Get<T>(); }

            public string ToJson()
            {
                string text = $"{{\"{permanent.name}\":" + permanent.ToJson() +
                    $",\"{immediate.name}\":" + immediate.ToJson() + "}";
                return text;
            }

            /// <summary>
            /// A holder cannot know which record types to build, so each registered module reads
            /// its own types back from the text.
            /// </summary>
            public void FromJson(string t)
            {
                foreach (var item in m_modules)
                    item.StateFromJSON(t, this);
            }

            /// <summary>
            /// Swaps in an empty holder, so every immediate record falls back to a new default on
            /// its next Get.
            /// </summary>
            public void ClearImmediate()
            {
                immediate = new StateHolder("immediate");
            }

            public State()
            {
                permanent = new StateHolder("permanent");
                ClearImmediate();
            }
        }

        public interface StatePrototype
        {
            //JSON用
            string GetName();
        }

        internal static List<Module> m_modules;
        public interface Module
        {
            void Init();
            bool IsReady();
            int GetOrder();
            void ApplyState(CommandEngine engine, State state, State applied);
            void StateFromJSON(string json, State state);
        }

        /// <summary>
        /// A module that is already registered is ignored. Each new module is initialised, then the
        /// list is re-sorted ascending by GetOrder, so modules with orders 5, 1 and 3 are applied
        /// as 1, 3, 5.
        /// </summary>
        public static void RegisterModule(Module module)
        {
            if (m_modules == null)
                m_modules = new List<Module>();

            if (m_modules.Contains(module))
                return;

            m_modules.Add(module);
            module.Init();
            m_modules.Sort((a, b) => a.GetOrder() - b.GetOrder());
        }

        public static void UnregisterModule(Module module)
        {
            if (m_modules == null)
                return;
            m_modules.Remove(module);
        }

        static State m_currentState;
        static State m_appliedState;
        static bool m_requestedApply;

        void Start()
        {
            Init();
        }

        public static void Init()
        {
            m_appliedState = new State();
            ResetState();

            if (m_modules == null)
                return;
            foreach (var item in m_modules)
                item.Init();
        }

        public static void ResetState()
        {
            m_currentState = new State();
        }

        public static State GetState()
        {
            return m_currentState;
        }

        public static State GetAppliedState()
        {
            return m_appliedState;
        }

        //busy : m_modulesのフレームで処理が終了する必要のない処理で
        //       終了させる必要があるか判定する.
        public static bool Busy()
        {
            if (m_modules == null)
                return false;

            foreach (var item in m_modules)
            {
                if (!item.IsReady())
                    return true;
            }
            return false;
        }

        public static void RequestApply()
        {
            m_requestedApply = true;
        }

        public static bool IsApplyRequested()
        {
            return m_requestedApply;
        }

        public static void ApplyState(CommandEngine engine)
        {
            // Only the current state's immediate holder is cleared afterwards; permanent records
            // are kept.
            ApplyState(engine, m_currentState);

            //イベント移行時に前ステートのイベントが発動しないように
            //イベント直後にクリアしてみる
            m_currentState.ClearImmediate();
        }

        public static void ApplyState(CommandEngine engine, State state)
        {
            // Returns without effect if any argument or the applied state is missing, which is the
            // case before Init has run; the request flag then stays set.
            if (engine == null || state == null || m_appliedState == null)
                return;

            Busy();

            if (m_modules != null)
                foreach (var item in m_modules)
                    item.ApplyState(engine, state, m_appliedState);

            m_requestedApply = false;
        }

        /// <summary>
        /// Applying a fresh State first takes every module through the default values before the
        /// current state is applied again.
        /// </summary>
        public static void ReapplyState(CommandEngine engine)
        {
            ApplyState(engine, new State());
            ApplyState(engine, m_currentState);
        }
    }
}
