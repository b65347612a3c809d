/*
 * Entry point that runs a single Upload pass; arguments are ignored.
 */
namespace IPosUpdater
{
    public class Program
    {
        public static void Main(string[] args)
        {
            new Uploader().Upload();
        }
    }
}
