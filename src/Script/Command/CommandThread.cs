using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuavoTo
{
    /// <summary>
    /// Base of the script players (CommandThreadV1): the parsed commands, the current command id, the play status,
    /// and the wait for the player's input with its auto and fast-forward modes. The version's class runs the commands.
    /// </summary>
    public abstract class CommandThread : MonoBehaviour
    {
        protected List<Command> m_commands = new List<Command>();

        bool m_auto;
        bool m_fast;
        float m_waitPerChar;
        float m_waitMin;

        public List<Command> Commands { get { return m_commands; } }
        public int CommandId { get; set; }
        public CommandEngine Engine { get; protected set; }
        public bool IsPaused { get; set; }
        public COMMAND_STATUS STATUS { get; set; }
        public bool IsReadyToPlay { get { return STATUS == COMMAND_STATUS.READY_TO_PLAY; } }
        public bool IsTerminated { get { return STATUS == COMMAND_STATUS.TERMINATED; } }

        public virtual void Init(CommandEngine engine, string text, int commandId)
        {
            Engine = engine;
            CommandId = commandId;
            IsPaused = false;
            STATUS = COMMAND_STATUS.INITED;
        }

        /// <summary>The player's tap.</summary>
        public abstract void Next();
        /// <summary>Starts playing at commandId (earlier commands rebuild the scene silently).</summary>
        public abstract void Load(int commandId);
        /// <summary>Makes commandId the next command.</summary>
        public abstract void Jump(int commandId);
        /// <summary>Lets a thread that is READY_TO_PLAY play.</summary>
        public abstract void Run();
        public abstract void Pause();
        public abstract void Resume();
        /// <summary>Asks the thread to end (TERMINATING); it is TERMINATED once its run has stopped.</summary>
        public abstract void Terminate();

        /// <summary>Auto mode: a waiting line goes on after waitMin + waitPerChar x its length.</summary>
        public void StartAuto(float waitPerChar, float waitMin)
        {
            m_auto = true;
            m_fast = false;
            m_waitPerChar = waitPerChar;
            m_waitMin = waitMin;
        }

        /// <summary>Fast-forward: a waiting line goes on at once.</summary>
        public void StartAutoDebug()
        {
            m_fast = true;
            m_auto = false;
        }

        public void StopAuto()
        {
            m_auto = false;
            m_fast = false;
        }

        /// <summary>The command with that id, null past the end of the list.</summary>
        public Command GetCommand(int id, List<Command> commands)
        {
            if (commands == null || id < 1 || id > commands.Count)
                return null;
            Command c = commands[id - 1];
            return c.Id == id ? c : commands.Find(x => x.Id == id);
        }

        /// <summary>
        /// Waits for the player: STATUS is WAITING until Next() sets PLAYING; auto and fast-forward go on by themselves
        /// (not while paused); ends at once when the thread is terminating.
        /// </summary>
        protected IEnumerator WaitInput()
        {
            if (STATUS == COMMAND_STATUS.TERMINATING)
                yield break;
            STATUS = COMMAND_STATUS.WAITING;
            V1.ContentCommand content = GetCommand(CommandId, m_commands) as V1.ContentCommand;
            int length = content != null && content.Text != null ? content.Text.Length : 0;
            float waited = 0f;
            while (STATUS == COMMAND_STATUS.WAITING)
            {
                if (!IsPaused)
                {
                    if (m_fast)
                    {
                        STATUS = COMMAND_STATUS.PLAYING;
                        break;
                    }
                    if (m_auto)
                    {
                        waited += Time.deltaTime;
                        if (waited >= m_waitMin + m_waitPerChar * length)
                        {
                            STATUS = COMMAND_STATUS.PLAYING;
                            break;
                        }
                    }
                }
                yield return null;
            }
        }

        /// <summary>
        /// Ends a terminating thread wherever its run waits (a choice, a scene not yet playing), so that
        /// the callers waiting for IsTerminated go on.
        /// </summary>
        protected void Update()
        {
            if (STATUS == COMMAND_STATUS.TERMINATING)
            {
                StopAllCoroutines();
                STATUS = COMMAND_STATUS.TERMINATED;
            }
        }
    }
}
