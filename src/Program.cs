/*
 * Program entry point: creates one game, runs it, then disposes it.
 */
namespace JumpNFight
{
    static class Program
    {
        static void Main(string[] args)
        {
            // The using block disposes the game once Run returns or throws.
            using (var game = new JumpNFightGame())
                game.Run();
        }
    }
}
