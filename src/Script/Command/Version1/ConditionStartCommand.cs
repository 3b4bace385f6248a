/*
 * Model objects for an if block: a ConditionStartCommand, then one ConditionCommand per branch,
 * each followed by its body, and one ConditionEndCommand. The parser links that end to the start
 * and to every branch, and the thread evaluates the branches at the start and jumps between them
 * by Id.
 */
using System.Collections.Generic;

namespace QuavoTo.V1
{
    public class ConditionStartCommand : CommandV1
    {
        public ConditionEndCommand conditionEnd;
        public List<ConditionCommand> conditions = new List<ConditionCommand>();

        public override string ToString()
        {
            string s = "ID : " + Id + " ";
            s += "CONDITION START";
            return s;
        }
    }

    public class ConditionEndCommand : CommandV1
    {
        /// <summary>
        /// The parser sets this to true for every if block; the thread then resets the scene state
        /// when it passes the end.
        /// </summary>
        public bool Clear;

        public override string ToString()
        {
            string s = "ID : " + Id + " ";
            s += "CONDITION END";
            if (Clear)
                s += "(CLEAR)";
            return s;
        }
    }

    public class ConditionCommand : CommandV1
    {
        /// <summary>
        /// Expression text from "if(...)" or "else(...)"; a bare else holds "1".
        /// </summary>
        public string Expression;
        public ConditionEndCommand conditionEnd;
        public override string ToString()
        {
            string s = "ID : " + Id + " ";
            s += "CONDITION : " + Expression + " ";
            return s;
        }

        /// <summary>
        /// With an engine present, asks GameManager to jump to the first command of this branch's
        /// body.
        /// </summary>
        public override void Execute(CommandEngine engine)
        {
            if (engine == null)
                return;
            GameManager.Instance.JumpCommand(Id + 1);
        }
    }
}
