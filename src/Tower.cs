/*
 * Fires projectiles on a fixed interval from a tower object. Update adds up frame time and calls
 * Shoot once the interval is reached. Shoot spawns projectile prefabs as children of the tower and
 * gives each one the tower's owner, speed and direction. Line and Cone aim at the nearest
 * Monster-tagged collider in range, while Cardinal and Circle spray evenly spaced shots whether or
 * not anything is nearby.
 */
using UnityEngine;

public class Tower : MonoBehaviour
{
    /// <summary>
    /// Scratch buffer for the overlap query, shared by every tower; only the first hitCount entries
    /// of a call are read, so leftovers from earlier calls don't matter.
    /// </summary>
    private static Collider2D[] colliders = new Collider2D[128];

    public enum ProjectilePattern
    {
        Line,
        Circle,
        Cardinal,
        Cone
    }

    public Player Owner;

    public string Location;

    public ProjectilePattern Pattern;

    public float ProjectileSpeed;

    public float ShootFrequency;

    public float Radius;

    public GameObject projectilePrefab;

    public const int NUM_CARDINAL_PROJECTILES = 8;

    public const int NUM_CIRCLE_PROJECTILES = 32;

    private float timer = 0f;

    private void Update()
    {
        timer += Time.deltaTime;
        if (timer >= ShootFrequency)
        {
            Shoot();
            // Resetting to zero drops any overshoot: with ShootFrequency 0.5 and a frame landing
            // at 0.52, the extra 0.02 s is lost rather than carried into the next interval.
            timer = 0f;
        }
    }

    private void Shoot()
    {
        switch (Pattern)
        {
        case ProjectilePattern.Line:
        case ProjectilePattern.Cone:
        {
            int hitCount = Physics2D.OverlapCircleNonAlloc(transform.position, Radius, colliders, 64);
            // With nothing in range no projectile is spawned, for Cone as well as Line.
            if (hitCount == 0)
            {
                break;
            }
            Projectile shot = Instantiate(projectilePrefab, transform).GetComponent<Projectile>();
            shot.Owner = Owner;
            shot.Speed = ProjectileSpeed;
            // Starts from the first hit, so if none of the hits is tagged Monster the shot is
            // aimed at that first collider anyway.
            GameObject target = colliders[0].gameObject;
            float closestDistance = float.MaxValue;
            for (int j = 0; j < hitCount; j++)
            {
                Collider2D collider2D = colliders[j];
                if (collider2D != null && collider2D.gameObject.CompareTag("Monster"))
                {
                    float distance = Vector2.Distance(collider2D.transform.position, transform.position);
                    if (distance < closestDistance)
                    {
                        closestDistance = distance;
                        target = collider2D.gameObject;
                    }
                }
            }
            // Normalizing makes Direction a unit vector whatever the target's distance.
            shot.Direction = (target.transform.position - transform.position).normalized;
            if (Pattern == ProjectilePattern.Cone)
            {
                Projectile rightShot = Instantiate(projectilePrefab, transform).GetComponent<Projectile>();
                rightShot.Speed = ProjectileSpeed;
                rightShot.Owner = Owner;
                // Side shots are the aim direction turned 20 degrees each way, forming a cone.
                rightShot.Direction = Quaternion.AngleAxis(-20f, Vector3.forward) * shot.Direction;
                Projectile leftShot = Instantiate(projectilePrefab, transform).GetComponent<Projectile>();
                leftShot.Speed = ProjectileSpeed;
                leftShot.Owner = Owner;
                leftShot.Direction = Quaternion.AngleAxis(20f, Vector3.forward) * shot.Direction;
            }
            break;
        }
        case ProjectilePattern.Cardinal:
        {
            for (int k = 0; k < NUM_CARDINAL_PROJECTILES; k++)
            {
                Projectile shot = Instantiate(projectilePrefab, transform).GetComponent<Projectile>();
                shot.Speed = ProjectileSpeed;
                shot.Owner = Owner;
                // Rotates up about the z axis in steps of 360/8 = 45 degrees, giving shots at 0,
                // 45, 90 and so on up to 315 degrees.
                shot.Direction = Quaternion.AngleAxis(360f * k / NUM_CARDINAL_PROJECTILES, Vector3.forward) * Vector3.up;
            }
            break;
        }
        case ProjectilePattern.Circle:
        {
            for (int i = 0; i < NUM_CIRCLE_PROJECTILES; i++)
            {
                Projectile shot = Instantiate(projectilePrefab, transform).GetComponent<Projectile>();
                shot.Speed = ProjectileSpeed;
                shot.Owner = Owner;
                // Same spread with 32 shots, each 360/32 = 11.25 degrees apart.
                shot.Direction = Quaternion.AngleAxis(360f * i / NUM_CIRCLE_PROJECTILES, Vector3.forward) * Vector3.up;
            }
            break;
        }
        }
    }
}
