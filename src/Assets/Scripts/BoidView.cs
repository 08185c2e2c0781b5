/*
 * A component that holds the Boid an object shows.
 */
using UnityEngine;

public class BoidView : MonoBehaviour {

	public Boid boid;
}
