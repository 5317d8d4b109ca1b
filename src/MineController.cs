/*
 * A one-shot mine: the first entering collider with a rigidbody is thrown upward, an explosion is
 * attached to its root, and the mine destroys itself.
 */
using UnityEngine;


public class MineController : MonoBehaviour{

	public GameObject _Explosion;
	bool _Exploded;

	void OnTriggerEnter(Collider other){
		if (other.rigidbody == null || _Exploded) return;
		_Exploded = true;
		other.rigidbody.AddForce(Vector3.up*5000);
		GameObject explosion = Instantiate (_Explosion, transform.position + Vector3.up, Quaternion.identity) as GameObject;
		explosion.transform.parent = other.transform.root;
		Destroy (gameObject);
	}

}
