using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using XDL.Framework.Messaging;

namespace XDL.Framework
{
    /// <summary>
    /// Static access to the game's services: typed ones through Game.Services, named ones
    /// (weapon systems, particle systems) through a dictionary, plus content and events.
    /// </summary>
    public static class GameServices
    {
        static Game m_game;
        static ContentManager m_content;
        static Dictionary<string, object> m_namedServices = new Dictionary<string, object>();

        public static Viewport Viewport { get; set; }

        public static EventDispatcher EventDispatcher { get; private set; } = new EventDispatcher();

        /// <summary>
        /// Starts a fresh set of named services and events for this game.
        /// </summary>
        public static void EnableNamedServices(Game game)
        {
            m_game = game;
            m_namedServices = new Dictionary<string, object>();
            EventDispatcher = new EventDispatcher();
        }

        public static void RegisterContentFolder(string folder)
        {
            m_content = new ContentManager(m_game.Services, folder);
        }

        /// <summary>
        /// Names must be unique: a second service under the same name throws.
        /// </summary>
        public static void AddService(string name, object service)
        {
            m_namedServices.Add(name, service);
        }

        public static T GetService<T>()
        {
            return (T)m_game.Services.GetService(typeof(T));
        }

        public static T GetService<T>(string name)
        {
            return (T)m_namedServices[name];
        }

        public static T LoadContent<T>(string asset)
        {
            return m_content.Load<T>(asset);
        }
    }
}
