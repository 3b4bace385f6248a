/*
 * Represents a parsed "@name func(args)" line. The V1 thread forwards Name, FuncName and Args to
 * responders as a "character" command, so Execute is empty and ToString prints "ID : n @Name
 * FuncName(a,b)".
 */
using System.Collections.Generic;

namespace QuavoTo.V1
{
    public class CharacterCommand : CommandV1
    {
        public string Name;
        public string FuncName;
        public List<string> Args;
        public override void Execute(CommandEngine engine)
        {
        }

        public override string ToString()
        {
            string s = "ID : " + Id + " ";
            s += "@" + Name + " " + FuncName + "(";
            int count = 0;
            foreach(string a in Args)
            {
                if (count > 0)
                    s += ",";
                s += a;
                ++count;
            }
            s += ")";
            return s;
        }
    }
}
