/*
 * Holds mutable static tuning values that the simulation shares. They cover the respawn delay,
 * floating crate-message motion and lifetime, projectile lifetimes, the land-mine activation delay
 * and an idle-player timer.
 */
using System;
using Microsoft.Xna.Framework;

namespace JumpNFight.Simulation
{
    static class Configuration
    {
        public static double PlayerRespawnTime = 3;
        public static Vector2 CrateMessageVelocity = new Vector2(0, -50);
        public static float CrateMessageLifetime = 3; //in seconds
        public static float GrenadeLifetime = 2f;
        public static float DiscLifetime = 10f;
        public static float LandMineLifetime = 3600f;
        public static TimeSpan LandMineTimer = TimeSpan.FromSeconds(1);
        public static TimeSpan IdlePlayerTimer = TimeSpan.FromSeconds(5);
    }
}
