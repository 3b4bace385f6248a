/*
 * One displayed text line with an optional speaker. The thread sends NickName and Text to
 * responders, and ToString shows "NARRATOR" when NickName is empty.
 */
namespace QuavoTo.V1
{
    public class ContentCommand : CommandV1
    {
        public string NickName;
        public string Text;

        public override string ToString()
        {
            string s = "ID : " + Id + " ";
            if (string.IsNullOrEmpty(NickName))
                s += "NARRATOR:";
            else
                s += NickName + ":";
            s += Text;
            return s;
        }

        public override void Execute(CommandEngine engine)
        {

        }
    }
}
