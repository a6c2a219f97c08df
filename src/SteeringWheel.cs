/*
 * Places the wheel horizontally at 30% of the camera's viewport width, at its local z depth, and
 * keeps its own y and z.
 */
using UnityEngine;

public class SteeringWheel : MonoBehaviour {
	public Transform wheelTransform;

	void Start () {
		// Set fixed distance
		Vector3 wheelPosition = GetComponent<Camera>().ViewportToWorldPoint(new Vector3(0.3f, 0, wheelTransform.localPosition.z));
		wheelTransform.position = new Vector3(wheelPosition.x, wheelTransform.position.y, wheelTransform.position.z);
	}
}
