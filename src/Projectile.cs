/*
 * Moves its object in a straight line along Direction at Speed each frame, scaled by the frame's
 * time.
 */
using UnityEngine;

public class Projectile : MonoBehaviour
{
    public Player Owner;

    public float Speed;

    public Vector3 Direction;

    private void Update()
    {
        transform.position += Direction * Speed * Time.deltaTime;
    }
}
