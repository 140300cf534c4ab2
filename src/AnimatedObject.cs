/*
 * Turns the object 2 degrees about its y axis each frame while demo.RotationEnalbed is true,
 * writing the new Euler angles into the stored rotation.
 */
using UnityEngine;

public class AnimatedObject : MonoBehaviour
{
    Quaternion _startRotation;

    void Start ()
    {
        _startRotation = this.gameObject.transform.rotation;
    }

    // Update is called once per frame
    void Update ()
    {
        if (demo.RotationEnalbed)
        {
            Vector3 euler = this.gameObject.transform.rotation.eulerAngles;

            euler.y += 2;

            _startRotation.eulerAngles = euler;
            this.gameObject.transform.rotation = _startRotation;
        }
    }
}
