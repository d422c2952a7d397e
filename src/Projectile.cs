/*
 * Mirrors projectiles reported over the network. A static list holds every live projectile, each
 * with its own BodyInterpolator fed by position packets. Update decodes a packet and then creates
 * or moves a projectile, destroys it, or on a hit sticks it into the NPC it struck. Interpolate
 * must run each frame to move projectiles and drop those that stop receiving updates. Destroyed
 * projectiles compare equal to null in Unity, and whichever loop reaches them prunes them.
 */
using System.Collections.Generic;
using UnityEngine;

using Welremex;
using NPC;

public class Projectile : MonoBehaviour
{
    private static readonly List<Projectile> ProjectileCollection = new List<Projectile>();

    /// <summary>
    /// Cached transform that Interpolate writes each frame.
    /// </summary>
    private Transform _transform;

    private int ID;

    /// <summary>
    /// Expects updates about every 0.1 seconds.
    /// </summary>
    private BodyInterpolator interpolator = new BodyInterpolator(0.1f);

    public void UpdatePosition (Vector3 position, Vector3 direction)
    {
        interpolator.AddUpdate(new Vector3Double(position), Quaternion.LookRotation(direction, Vector3.up));
    }

    public static void Update (ByteReader data)
    {
        // The header is the weapon type and update kind as bytes, then the 32-bit projectile ID;
        // the rest of the packet depends on the update kind.
        WeaponType type = (WeaponType)data.ReadU8();
        WeaponUpdateType updateType = (WeaponUpdateType)data.ReadU8();
        int ID = data.ReadS32();

        switch (updateType)
        {
        case WeaponUpdateType.Position:
            Projectile foundProjectile;
            var position = data.ReadVector3Single();
            var direction = data.ReadVector3Single();

            if (TryGetProjectileByID(ID, out foundProjectile))
            {
                foundProjectile.UpdatePosition(position, direction);            
            }
			else
			{
                // A position update for an unknown ID creates the projectile.
                Create(type, ID, position, direction);
			}

            break;
        case WeaponUpdateType.Destroy:
            if (TryGetProjectileByID(ID, out foundProjectile))
            {
                // Destroys only the GameObject; its list entry becomes null and is pruned later.
                Destroy(foundProjectile.gameObject);
            }

            break;
        case WeaponUpdateType.Hit:
            if (TryGetProjectileByID(ID, out foundProjectile))
            {
                // Taken out of the list first, so Interpolate no longer moves it or times it out
                // once it is stuck.
                RemoveProjectileByID(ID);

                var AttachedID = (NPCIdentifier)data.ReadS32();
                // For a valid target, parents the projectile to its nearest bone at the hit
                // position; otherwise destroys the projectile.
                if (AttachedID.IsValid)
                {
                    var Position = data.ReadVector3Single();
                    AttachedID.ParentToClosestPart(foundProjectile.transform, Position);
                }
                else
                {
                    Destroy(foundProjectile.gameObject);
                }
            }

            break;
        };
    }

    public static void Create (WeaponType type, int ID, Vector3 position, Vector3 direction)
    {
        GameObject usedPrefab = null;

        switch (type)
        {
            // Only arrows have a prefab and firing sound here.
            case WeaponType.Arrow: usedPrefab = Instantiate(GameManager.Instance.Arrow); AudioManager.Play(position, "bowShoot"); break;
        };

        Projectile projectileScript = usedPrefab.GetComponent<Projectile>();
        projectileScript._transform = projectileScript.transform;
        projectileScript.ID = ID;
        projectileScript.UpdatePosition(position, direction);
        // Filling all three history slots with the same pose holds the first frames still at the
        // spawn point instead of blending from the zeroed defaults.
        projectileScript.UpdatePosition(position, direction);
        projectileScript.UpdatePosition(position, direction);
        ProjectileCollection.Add(projectileScript);
    }

    public static void Interpolate ()
    {
        Projectile projectile;
        var time = Welremex.Time.SecondsSinceStartDouble;

        for (int i = ProjectileCollection.Count - 1; i >= 0; i--)
        {
            projectile = ProjectileCollection[i];
            if (projectile == null) { ProjectileCollection.RemoveAt(i); continue; }

            // More than five update periods without a packet, which is 0.5 seconds at 0.1,
            // destroys the projectile.
            if (projectile.interpolator.ApplyInterpolation(time, projectile._transform) > 5f)
            {
                Destroy(projectile.gameObject);
                ProjectileCollection.RemoveAt(i);
                continue;
            }
        }
    }

    /// <summary>
    /// Scans from the end, pruning destroyed entries along the way, and returns the first match it
    /// finds.
    /// </summary>
    private static bool TryGetProjectileByID(int ID, out Projectile projectile)
    {
        projectile = null;
        for (int i = ProjectileCollection.Count - 1; i >= 0; i--)
        {
            projectile = ProjectileCollection[i];
            if (projectile == null) { ProjectileCollection.RemoveAt(i); continue; }
            if (projectile.ID == ID)
            {
                return true;
            }
        }
        return false;
    }

	private static void RemoveProjectileByID(int ID)
	{
		// Removes only one entry with the ID and also prunes any destroyed entries passed over.
		for (int i = ProjectileCollection.Count - 1; i >= 0; i--)
		{
            var projectile = ProjectileCollection[i];
            if (projectile == null)
			{
				ProjectileCollection.RemoveAt(i);
				continue;
			}
			if (projectile.ID == ID)
			{
				ProjectileCollection.RemoveAt(i);
				return;
			}
		}
	}
}
