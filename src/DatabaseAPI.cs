/*
 * An empty component that APIHandler looks up on its own object.
 */
using UnityEngine;

public class DatabaseAPI : MonoBehaviour {
}
