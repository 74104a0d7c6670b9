/*
 * Gives a light haptic pulse whenever a brick starts colliding with an object on layer 10.
 */
using DallaVo;
using DallaVo.Catapult;
using DallaVo.Catapult.Views;
using UnityEngine;

public class Brick : MonoBehaviour
{
    Rigidbody rigidbody;

    private void OnCollisionEnter(Collision collision)
    {
        if(collision.gameObject.layer == 10)
        {
            HapticFeedback.ImpactVibrate(HapticFeedback.ImpactStyle.Light);
        }
    }

  
}
