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
        static Game g_game;
        static ContentManager g_content;
        static Dictionary<string, object> g_namedServices = new Dictionary<string, object>();
        static EventDispatcher g_eventDispatcher = new EventDispatcher();

        public static Viewport Viewport { get; set; }

        public static EventDispatcher EventDispatcher
        {
            get { return g_eventDispatcher; }
        }

        /// <summary>
        /// Starts a fresh set of named services and events for this game.
        /// </summary>
        public static void EnableNamedServices(Game game)
        {
            g_game = game;
            g_namedServices = new Dictionary<string, object>();
            g_eventDispatcher = new EventDispatcher();
        }

        public static void RegisterContentFolder(string folder)
        {
            g_content = new ContentManager(g_game.Services, folder);
        }

        /// <summary>
        /// Names must be unique: a second service under the same name throws.
        /// </summary>
        public static void AddService(string name, object service)
        {
            g_namedServices.Add(name, service);
        }

        public static T GetService<T>()
        {
            return (T)g_game.Services.GetService(typeof(T));
        }

        public static T GetService<T>(string name)
        {
            return (T)g_namedServices[name];
        }

        public static T LoadContent<T>(string asset)
        {
            return g_content.Load<T>(asset);
        }
    }
}
