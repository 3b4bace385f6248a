/*
 * Model objects for a choice block. The parser emits a ChoiceStartCommand, then one ChoiceCommand
 * per option with that option's body after it, then a ChoiceEndCommand. It links the start and
 * every option to the shared end, and the thread jumps between them by Id.
 */
using System.Collections.Generic;

namespace QuavoTo.V1
{
    public class ChoiceStartCommand : CommandV1
    {
        /// <summary>
        /// Set when the "choice" line's arguments include "objects". The thread then picks an
        /// option by a click on a canvas object whose hit-test name equals the option Text.
        /// </summary>
        public bool useObjects;
        public bool looped;
        public ChoiceEndCommand choiceEnd;
        public List<ChoiceCommand> choices = new List<ChoiceCommand>();

        public override string ToString()
        {
            string s = "ID : " + Id + " ";
            s += "CHOICE START";
            return s;
        }
    }

    public class ChoiceEndCommand : CommandV1
    {
        public bool Clear;

        public override string ToString()
        {
            string s = "ID : " + Id + " ";
            s += "CHOICE END";
            if (Clear)
                s += "(CLEAR)";
            return s;
        }
    }

    public class ChoiceCommand : CommandV1
    {
        public string Text;
        public string Key;
        /// <summary>
        /// The thread jumps to this end when execution falls through to this option, since that
        /// means the previous option's body has finished.
        /// </summary>
        public ChoiceEndCommand choiceEnd;
        public override string ToString()
        {
            string s = "ID : " + Id + " ";
            s += "CHOICE : " + Text + " ";
            s += "KEY : " + Key;
            return s;
        }

        /// <summary>
        /// With an engine present, asks GameManager to jump to Id + 1, the first command of this
        /// option's body.
        /// </summary>
        public override void Execute(CommandEngine engine)
        {
            if (engine == null)
                return;
            GameManager.Instance.JumpCommand(Id + 1);
        }
    }

    public class ChoiceRestartCommand : CommandV1
    {
        /// <summary>
        /// The innermost still-open ChoiceStartCommand before this line, found by the parser; null
        /// when the line is outside any choice block.
        /// </summary>
        public ChoiceStartCommand choiceStart;
        public override string ToString()
        {
            string s = "ID : " + Id + " ";
            s += "CHOICE RESTART";
            return s;
        }
    }
}
