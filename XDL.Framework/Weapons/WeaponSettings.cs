/*
 * Declares weapon data: a damage kind, the IWeapon contract that fires for an owner ID from a
 * position along a direction, and the settings record each weapon exposes.
 */
using System;
using Microsoft.Xna.Framework;

namespace XDL.Framework.Weapons
{
    public enum DamageType
    {
        Normal,
        Fire
    }

    public interface IWeapon
    {
        WeaponSettings Settings { get; }
        void Fire(int ownerID, Vector3 position, Vector3 direction);
    }

    /// <summary>
    /// Content type of a weapon: ReloadTime is in seconds.
    /// </summary>
    public class WeaponSettings
    {
        public string Name;
        public float ReloadTime;
        public float RecoilForce;
        public TimeSpan FireAnimationDuration;
        public bool ContinousFire;
        public int Damage;
        public DamageType DamageType;
        public float Radius;
    }
}
