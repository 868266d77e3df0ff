/*
 * Rotates this object while the left mouse button is held, turning horizontal drag into yaw and
 * vertical drag into pitch, both scaled by sensitivity.
 */
using UnityEngine;

public class Look : MonoBehaviour {
    
    private Vector3 Last;
    public float sensitivity = 1.0f;

   

    void Update() {
		/* воспользуемся вводом Unity для выяснения перемещения мыши по обеим осям */

		if (Input.GetMouseButtonDown(0)) 
		{
			Last = Input.mousePosition;
		}
		if (Input.GetMouseButton(0)) 
		{
			Vector3 delta = (Last - Input.mousePosition) * sensitivity; 
			Vector3 euler = new Vector3(transform.localEulerAngles.y + delta.x, transform.localEulerAngles.x - delta.y, 
				transform.localEulerAngles.z + delta.z);
			// euler holds yaw in x and pitch in y, so they are swapped back here.
			transform.localEulerAngles = new Vector3(euler.y, euler.x, euler.z);
			Last = Input.mousePosition;
		}

	}
   
}
