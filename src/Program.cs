namespace QuavoTo
{
    // The start: what Unity's player and the game's scenes would do.
    public static class Program
    {
        public static void Main(string[] args)
        {
        }
    }
}
