using System.Collections.Generic;

namespace QuavoTo
{
    /// <summary>
    /// One command of a story script. CommandParser numbers the commands 1..N in script order.
    /// </summary>
    public abstract class Command
    {
        public int Id { get; set; }

        /// <summary>Runs a command that the thread has no own handling for (a choice label jumps to its block).</summary>
        public virtual void Execute(CommandEngine engine)
        {
        }
    }

    public enum COMMAND_STATUS
    {
        INITED,
        READY_TO_PLAY,
        PLAYING,
        WAITING,
        TERMINATING,
        TERMINATED,
        END
    }

    /// <summary>
    /// A module that turns script commands into scene state (ModuleBase implements it).
    /// CommandThreadV1 asks the registered responders in GetOrder() order until one applies the command.
    /// </summary>
    public interface CommandResponder
    {
        bool ApplyCommandToState(string name, List<string> args, SceneStateManager.State state, CommandEngine engine);
        int GetOrder();
        void Force(bool playing);
    }
}
