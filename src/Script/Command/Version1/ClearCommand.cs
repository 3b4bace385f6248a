/*
 * Marks a "clear" line; the thread resets the scene state when it reaches it, even while
 * replaying.
 */
namespace QuavoTo.V1
{
    public class ClearCommand : CommandV1
    {
        public override string ToString()
        {
            string s = "ID : " + Id + " ";
            s += "CLEAR";
            return s;
        }
    }
}
