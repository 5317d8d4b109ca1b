using UnityEngine;

public class Motorcycle_Controller : MonoBehaviour
{
	public static bool accelerate, brake, left, right, leftORright;
	public float _Power = 1000, _BrakePower = 1500, _TiltPower = 2000;
	bool _WheelsFree;

	// The wheels are held until the countdown says GO.
	public void UnFreezeWheels ()
	{
		_WheelsFree = true;
	}

	// The bike faces +x: accelerate pushes it forward, brake back; left tips it back, right forward.
	void Update ()
	{
		if (!_WheelsFree)
			return;
		if (accelerate)
			rigidbody.AddForce (Vector3.right * _Power);
		if (brake)
			rigidbody.AddForce (Vector3.right * -_BrakePower);
		if (left)
			rigidbody.AddTorque (Vector3.forward * _TiltPower);
		if (right)
			rigidbody.AddTorque (Vector3.forward * -_TiltPower);
	}
}
