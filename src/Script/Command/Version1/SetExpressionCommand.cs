/*
 * Holds a set_expression argument, which the thread assigns into the loaded save data's
 * expressions when it is reached live.
 */
namespace QuavoTo.V1
{
    public class SetExpressionCommand : CommandV1
    {
        public string Expression;
        public override string ToString()
        {
            string s = "ID : " + Id + " ";
            s += "SET EXPRESSION : " + Expression + " ";
            return s;
        }
    }
}
