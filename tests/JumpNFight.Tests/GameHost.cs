using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JumpNFight.Simulation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using XDL.Framework;
using XDL.Framework.Input;
using XDL.Framework.Screens;
using Xunit;

namespace JumpNFight.Tests
{
    /// <summary>
    /// The real game, started for one frame on a thread of its own (its GL context lives
    /// there); tests run their steps on that thread and drive it frame by frame.
    /// </summary>
    public sealed class GameHost : IDisposable
    {
        readonly BlockingCollection<Action> m_work = new BlockingCollection<Action>();
        readonly Thread m_thread;
        internal JumpNFightGame Game;
        internal GameScreen[] FirstFrameScreens;

        public GameHost()
        {
            m_thread = new Thread(() =>
            {
                foreach (var action in m_work.GetConsumingEnumerable())
                    action();
                Game.Dispose();
            });
            m_thread.Start();
            Run(() =>
            {
                Game = new JumpNFightGame();
                Game.RunOneFrame();
                FirstFrameScreens = ((ScreenManager)Game.Services.GetService(typeof(ScreenManager))).GetScreens();
            });
        }

        public void Run(Action action)
        {
            var done = new TaskCompletionSource();
            m_work.Add(() =>
            {
                try { action(); done.SetResult(); }
                catch (Exception e) { done.SetException(e); }
            });
            done.Task.GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            m_work.CompleteAdding();
            m_thread.Join();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameHost>
    {
    }

    /// <summary>
    /// Drives the game as JumpNFightGame.Update does: events first, then the screens, on a
    /// clock of fixed 1/60 s frames.
    /// </summary>
    [Collection("Game")]
    public abstract class GameTest
    {
        static TimeSpan g_clock = TimeSpan.FromSeconds(100);
        protected static readonly TimeSpan Frame = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);
        readonly GameHost m_host;

        protected GameTest(GameHost host)
        {
            m_host = host;
        }

        internal JumpNFightGame Game { get { return m_host.Game; } }
        internal ScreenManager Screens { get { return (ScreenManager)Game.Services.GetService(typeof(ScreenManager)); } }
        internal World World { get { return GameServices.GetService<World>(); } }
        internal Player Player1 { get { return World.Players[0]; } }
        internal static GameTime Now { get { return new GameTime(g_clock, Frame); } }

        protected void OnGame(Action action)
        {
            m_host.Run(action);
        }

        protected static void Step(JumpNFightGame game, double seconds)
        {
            var screens = (ScreenManager)game.Services.GetService(typeof(ScreenManager));
            for (int i = 0; i < seconds * 60; i++)
            {
                g_clock += Frame;
                GameServices.EventDispatcher.Update(Now);
                screens.Update(Now);
            }
        }

        /// <summary>
        /// Steps with the walkers the spawn patterns send taken out, so that only what the test
        /// placed meets the player.
        /// </summary>
        protected void StepWithoutWalkers(double seconds)
        {
            for (int i = 0; i < seconds * 20; i++)
            {
                World.NPCs.RemoveAll(n => n.NPCType != Simulation.NPCBase.TYPE_FLYINGBADGUY);
                Step(Game, 0.05);
            }
        }

        /// <summary>
        /// Steps frame by frame until the condition holds, for at most the given time.
        /// </summary>
        protected bool StepUntil(System.Func<bool> condition, double seconds)
        {
            for (int i = 0; i < seconds * 60 && !condition(); i++)
                Step(Game, 1 / 60.0);
            return condition();
        }

        internal T Top<T>() where T : GameScreen
        {
            return (T)Screens.GetScreens().Last(s => s is T);
        }

        /// <summary>
        /// Hands the keys to the topmost screen as one frame's new press.
        /// </summary>
        internal static InputState Press(params Keys[] keys)
        {
            return new InputState() { CurrentKeyboardState = new KeyboardState(keys) };
        }

        internal static InputState Hold(params Keys[] keys)
        {
            return new InputState() { CurrentKeyboardState = new KeyboardState(keys), LastKeyboardState = new KeyboardState(keys) };
        }

        internal void Select(MenuScreen screen, string text)
        {
            ((MenuItem)screen.Controls.First(c => c.Text.StartsWith(text))).Select();
        }

        /// <summary>
        /// Back to the title menu whatever the test left, as GameplayScreen returns to it.
        /// </summary>
        internal Screens.MainMenuScreen ToTitle()
        {
            foreach (var screen in Screens.GetScreens())
                Screens.RemoveScreen(screen);
            World.Stop();
            Screens.AddScreen(new BackgroundScreen());
            Screens.AddScreen(new Screens.MainMenuScreen());
            return Top<Screens.MainMenuScreen>();
        }

        /// <summary>
        /// PLAY from the title menu, then Enter joins player 1 at the left spawn.
        /// </summary>
        internal Screens.GameplayScreen StartPlaying()
        {
            Select(ToTitle(), "PLAY");
            Step(Game, 3);
            var gameplay = Top<Screens.GameplayScreen>();
            gameplay.HandleInput(Now, Press(Keys.Enter));
            Step(Game, 0.2);
            return gameplay;
        }

        static int g_nextWalkerID = 100000;

        /// <summary>
        /// A walker placed at (x, y) pixels; the row 14 floor has its centre at y = 464.
        /// </summary>
        internal BadGuy AddWalker(float x, float y, bool runningRight, bool isSuper = false)
        {
            var walker = new BadGuy(g_nextWalkerID++, Game, isSuper) { IsRunningRight = runningRight };
            walker.Moveable.Teleport(new Vector2(x, y));
            World.NPCs.Add(walker);
            return walker;
        }

        internal void PlacePlayer(float x, float y, bool runningRight)
        {
            Player1.Moveable.Teleport(new Vector2(x, y));
            Player1.Moveable.Velocity = Vector2.Zero;
            Player1.IsRunningRight = runningRight;
        }
    }
}
