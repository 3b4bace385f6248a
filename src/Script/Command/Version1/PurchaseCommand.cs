/*
 * Holds the key from a "purchase(key)" line; the thread only steps past it.
 */
namespace QuavoTo.V1
{
    public class PurchaseCommand : CommandV1
    {
        public float Time;
        public string key;

        public override string ToString()
        {
            string s = "ID : " + Id + " ";
            s += "PURCHASE " + key;
            return s;
        }
    }
}
