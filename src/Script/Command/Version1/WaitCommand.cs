/*
 * A wait of Time seconds, or a wait for input from "wait_input"; the thread waits only live, after
 * applying state.
 */
namespace QuavoTo.V1
{
    public class WaitCommand : CommandV1
    {
        public float Time;
        public bool WaitForInput;

        public override string ToString()
        {
            string s = "ID : " + Id + " ";
            s += "WAIT " + Time;
            if (WaitForInput)
                s += " (WAIT FOR INPUT)";
            return s;
        }
    }
}
