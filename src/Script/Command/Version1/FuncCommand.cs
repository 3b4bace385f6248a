/*
 * A script line of the form "name(args)", or any line that matched no keyword. The thread passes
 * Name and Args to the first accepting responder, so Execute does nothing; ToString prints "ID : n
 * Name(a,b)".
 */
using System.Collections.Generic;

namespace QuavoTo.V1
{ 
    public class FuncCommand : CommandV1
    {
        public string Name;
        public List<string> Args;

        public override void Execute(CommandEngine engine)
        {
        }

        public override string ToString()
        {
            string s = "ID : " + Id + " ";
            s += Name + "(";
            int count = 0;
            foreach (string a in Args)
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
