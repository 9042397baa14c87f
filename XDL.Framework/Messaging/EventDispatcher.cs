using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace XDL.Framework.Messaging
{
    public interface IEventDispatcherClient
    {
        int ID { get; }
        bool ProcessEvent(GameTime gameTime, int msgId, EventArgs e);
    }

    /// <summary>
    /// Queues events by target ID and delivers them on Update. One client per ID: registering
    /// again replaces it. Events for an unknown ID are dropped.
    /// </summary>
    public class EventDispatcher
    {
        struct PendingEvent
        {
            public int TargetID;
            public int MsgID;
            public EventArgs Args;
        }

        Dictionary<int, IEventDispatcherClient> m_clients = new Dictionary<int, IEventDispatcherClient>();
        List<PendingEvent> m_pending = new List<PendingEvent>();
        List<PendingEvent> m_delivering = new List<PendingEvent>();

        public void RegisterClient(IEventDispatcherClient client)
        {
            m_clients[client.ID] = client;
        }

        public void UnregisterClient(IEventDispatcherClient client)
        {
            IEventDispatcherClient registered;
            if (m_clients.TryGetValue(client.ID, out registered) && registered == client)
                m_clients.Remove(client.ID);
        }

        public void PostEvent(int targetId, int msgId, EventArgs e)
        {
            m_pending.Add(new PendingEvent() { TargetID = targetId, MsgID = msgId, Args = e });
        }

        /// <summary>
        /// Delivers what was posted before this call; events posted by handlers wait for the
        /// next Update.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            var delivering = m_pending;
            m_pending = m_delivering;
            m_delivering = delivering;

            foreach (var e in delivering)
            {
                IEventDispatcherClient client;
                if (m_clients.TryGetValue(e.TargetID, out client))
                    client.ProcessEvent(gameTime, e.MsgID, e.Args);
            }
            delivering.Clear();
        }

        public void Clear()
        {
            m_pending.Clear();
            m_clients.Clear();
        }
    }
}
