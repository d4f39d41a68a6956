/*
 * Spins the object every physics step by direction times speed.
 */
using UnityEngine;

public class RotateObject : MonoBehaviour {
    public float speed;
    public Vector3 direction;

    void FixedUpdate () {
        transform.Rotate (direction * Time.deltaTime * speed);
    }
}
