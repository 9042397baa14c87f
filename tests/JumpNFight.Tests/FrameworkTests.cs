/*
 * Unit tests that pin down the framework's timing, messaging, path finding and fixed-size update
 * collection. Each test drives its object through public calls and checks the results update by
 * update. Each test builds its own object under test. Small test doubles stand in for a dispatcher
 * client, a tile map described by strings, and an update client that counts down.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using XDL.Framework;
using XDL.Framework.Collections;
using XDL.Framework.Messaging;
using XDL.Framework.OpenSteer;
using Xunit;

namespace JumpNFight.Tests
{
    public class TimerTests
    {
        /// <summary>
        /// Timer uses only the 0.1 s elapsed time. 0.1 s is exactly 1,000,000 ticks, so three steps
        /// add up to exactly 0.3 s.
        /// </summary>
        static readonly GameTime Tenth = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.1));

        [Fact]
        public void SignalsOnlyOnTheUpdateInWhichItsTimeHasPassed()
        {
            var timer = new Timer(TimeSpan.FromSeconds(0.25));
            // Two steps of 0.1 s against 0.25 s give 0.2 / 0.25 = 0.8. The third step reaches 0.3
            // >= 0.25, signals and stops the timer.
            timer.Update(Tenth);
            timer.Update(Tenth);
            Assert.False(timer.IsSignaled);
            Assert.Equal(0.8f, timer.NormalizedAge, 3);
            timer.Update(Tenth);
            Assert.True(timer.IsSignaled);
            Assert.False(timer.IsActive);
            timer.Update(Tenth);
            // The next Update clears the signal even though the timer is no longer active.
            Assert.False(timer.IsSignaled);

            timer.Reset(TimeSpan.FromSeconds(0.1));
            Assert.False(timer.IsSignaled);
            timer.Update(Tenth);
            Assert.True(timer.IsSignaled);
        }

        [Fact]
        public void StartEveryFrameKeepsCountingAndStartAfterTheSignalBeginsAgain()
        {
            var timer = new Timer(TimeSpan.FromSeconds(0.3), false);
            timer.Update(Tenth);
            // Created with start false, the timer ignores Update until it is started.
            Assert.False(timer.IsActive);
            for (int i = 0; i < 3; i++)
            {
                // Only the first Start resets. The later calls find the timer running and leave
                // its age alone, so the third step signals.
                timer.Start();
                timer.Update(Tenth);
            }
            Assert.True(timer.IsSignaled);

            // After the signal the timer is inactive, so Start begins a new countdown from zero.
            timer.Start();
            Assert.False(timer.IsSignaled);
            Assert.Equal(0, timer.NormalizedAge);
            timer.Update(Tenth);
            // Stopped after 0.1 s of 0.3 s, so further updates neither age it nor signal.
            timer.Stop();
            timer.Update(Tenth);
            timer.Update(Tenth);
            Assert.False(timer.IsSignaled);
        }
    }

    public class EventDispatcherTests
    {
        class Client : IEventDispatcherClient
        {
            public int ID { get; set; }
            public List<int> Received = new List<int>();
            public Action<int> OnEvent = msg => { };

            /// <summary>
            /// Records the message, then runs OnEvent, which one test uses to post a reply from
            /// inside delivery.
            /// </summary>
            public bool ProcessEvent(GameTime gameTime, int msgId, EventArgs e)
            {
                Received.Add(msgId);
                OnEvent(msgId);
                return true;
            }
        }

        [Fact]
        public void DeliversOnUpdateToTheTargetIDOnlyAndLeavesEventsPostedMeanwhileForTheNextUpdate()
        {
            var dispatcher = new EventDispatcher();
            var player = new Client() { ID = 0 };
            var world = new Client() { ID = 500 };
            dispatcher.RegisterClient(player);
            dispatcher.RegisterClient(world);
            player.OnEvent = msg => dispatcher.PostEvent(500, msg + 1, null);

            dispatcher.PostEvent(0, 1001, null);
            // No client holds ID 7, so this event reaches neither client.
            dispatcher.PostEvent(7, 1, null);
            Assert.Empty(player.Received);
            dispatcher.Update(new GameTime());
            Assert.Equal(new[] { 1001 }, player.Received);
            Assert.Empty(world.Received);
            // The 1002 that player posted during the first Update arrives only on this second one.
            dispatcher.Update(new GameTime());
            Assert.Equal(new[] { 1002 }, world.Received);
        }

        [Fact]
        public void RegisteringAnIDAgainReplacesItAndUnregisteredOrClearedClientsGetNothing()
        {
            var dispatcher = new EventDispatcher();
            var first = new Client() { ID = 5000 };
            var second = new Client() { ID = 5000 };
            dispatcher.RegisterClient(first);
            // Both clients share ID 5000. The second registration replaces the first, so
            // unregistering first afterwards leaves second registered.
            dispatcher.RegisterClient(second);
            dispatcher.UnregisterClient(first);
            dispatcher.PostEvent(5000, 1, null);
            dispatcher.Update(new GameTime());
            Assert.Empty(first.Received);
            Assert.Single(second.Received);

            dispatcher.PostEvent(5000, 2, null);
            // Clear drops both the pending event and the registrations, so second is registered
            // again and receives nothing new.
            dispatcher.Clear();
            dispatcher.RegisterClient(second);
            dispatcher.Update(new GameTime());
            Assert.Single(second.Received);
        }
    }

    public class PathFinderTests
    {
        /// <summary>
        /// 'X' is a wall, a digit is the cost of entering that cell, '.' costs 1.
        /// </summary>
        class Map : IMap
        {
            string[] m_rows;
            public Map(params string[] rows) { m_rows = rows; }
            public int Width { get { return m_rows[0].Length; } }
            public int Height { get { return m_rows.Length; } }
            public bool IsWalkable(Vector2i pos) { return m_rows[pos.Y][pos.X] != 'X'; }
            /// <summary>
            /// A digit maps to its value, so '9' costs 9 to enter.
            /// </summary>
            public int GetCost(Vector2i pos) { char c = m_rows[pos.Y][pos.X]; return char.IsDigit(c) ? c - '0' : 1; }
        }

        [Fact]
        public void GoesAroundWallsFromTheCellAfterTheStartToTheGoal()
        {
            var finder = new PathFinder(new Map(
                "....",
                ".XX.",
                "...."));
            var path = finder.GetPath(new Vector2i(1, 0), new Vector2i(1, 2));
            // The path leaves out the start and ends at the goal. Going left past the walls at
            // (1,1) and (2,1) takes these 4 cells; going right takes 6.
            Assert.Equal(new[] { new Vector2i(0, 0), new Vector2i(0, 1), new Vector2i(0, 2), new Vector2i(1, 2) }, path);
        }

        [Fact]
        public void TakesTheCheaperWayEvenWhenItIsLonger()
        {
            var finder = new PathFinder(new Map(
                ".9.",
                "...",
                "..."));
            var path = finder.GetPath(new Vector2i(0, 0), new Vector2i(2, 0));
            // Going straight through (1,0) costs 9 + 1 = 10. Going round through row 1 enters four
            // cells of cost 1, for a total of 4.
            Assert.Equal(4, path.Count);
            Assert.DoesNotContain(new Vector2i(1, 0), path);
        }

        [Fact]
        public void GivesNoPathToAWallAnEnclosedCellOrTheStartItself()
        {
            var finder = new PathFinder(new Map(
                ".X.",
                "XX.",
                "..."));
            // (0,0) is shut in by walls at (1,0), (0,1) and (1,1). The next cases are (1,1), which
            // is itself a wall, then the start as goal, then (3,0), which lies outside the 3-wide
            // map.
            Assert.Empty(finder.GetPath(new Vector2i(2, 2), new Vector2i(0, 0)));
            Assert.Empty(finder.GetPath(new Vector2i(2, 2), new Vector2i(1, 1)));
            Assert.Empty(finder.GetPath(new Vector2i(2, 2), new Vector2i(2, 2)));
            Assert.Empty(finder.GetPath(new Vector2i(2, 2), new Vector2i(3, 0)));
        }
    }

    public class UpdatableArrayTests
    {
        class Countdown : UpdatableArray<int>.Client
        {
            public List<int> Seen = new List<int>();
            /// <summary>
            /// Records the value, decrements it, and keeps the item while it is still above zero,
            /// so a value n lasts n updates.
            /// </summary>
            public bool Update(GameTime gameTime, ref int item) { Seen.Add(item); return --item > 0; }
            public void Copy(ref int item, ref int targetItem) { targetItem = item; }
        }

        [Fact]
        public void DropsWhatItsClientEndsKeepsTheRestInOrderAndIgnoresAddsPastItsCapacity()
        {
            var client = new Countdown();
            var array = new UpdatableArray<int>(3, client);
            array.Add(1);
            array.Add(3);
            array.Add(2);
            // Capacity is 3, so the fourth Add, of 9, is ignored.
            array.Add(9);
            array.Update(new GameTime());
            Assert.Equal(new[] { 1, 3, 2 }, client.Seen);

            client.Seen.Clear();
            array.Add(5);
            // After the first update the array held 2 and 1, because 1 was dropped; then 5 was
            // appended. Now 2, 1 and 5 become 1, 0 and 4, leaving 1 and 4.
            array.Update(new GameTime());
            Assert.Equal(new[] { 2, 1, 5 }, client.Seen);

            client.Seen.Clear();
            array.Update(new GameTime());
            Assert.Equal(new[] { 1, 4 }, client.Seen);

            client.Seen.Clear();
            array.Clear();
            array.Update(new GameTime());
            Assert.Empty(client.Seen);
        }
    }
}
