/*
 * Tilts a child model by stepping its Euler angles one degree per frame in coroutines, and levels
 * it again on request. Pitch tilts count x up from 0 or down from 360, and roll tilts do the same
 * on z. The direction flags record which tilt was applied last, so ReturnToOriginalRotation knows
 * which way to count back. The public Start methods and StopTilts start the coroutines by name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FlyingObjectAnimations : MonoBehaviour
{
    [SerializeField]
    [Tooltip("The helicopter object transform, the one that contains the animation")]
    private Transform helicopterTransform;
    [Tooltip("Maximum angle value (degrees) for the front tilt animation (while flying in straight line)")]
    [SerializeField]
    private float frontTiltDegrees;
    [Tooltip("Maximum angle value (degrees) for the back tilt animation (while taking off")]
    [SerializeField]
    private float backTiltDegrees;
    [Tooltip("Maximum angle value (degrees) for the sides tilt animation (while moving left or right")]
    [SerializeField]
    private float sidesTiltDegrees;

    /// <summary>
    /// Set by the tilt coroutines, each of which clears its opposite, and cleared together when
    /// levelling ends; they choose decrement or increment in ReturnToOriginalRotation.
    /// </summary>
    private bool frontTilt;
    private bool backTilt;
    private bool leftTilt;
    private bool rightTilt;

    private bool startFrontTilt;
    private bool startBackTilt;
    private bool startLeftTilt;
    private bool startRightTilt;

    private bool returnToOriginalRotation;

    void Update()
    {
        if (startFrontTilt)
        {
            startFrontTilt = false;
            StartCoroutine("FrontTilt");
        }
        if (startBackTilt)
        {
            startBackTilt = false;
            StartCoroutine("BackTilt");
        }
        if (startLeftTilt)
        {
            startLeftTilt = false;
            StartCoroutine("LeftTilt");
        }
        if (startRightTilt)
        {
            startRightTilt = false;
            StartCoroutine("RightTilt");
        }
        if (returnToOriginalRotation)
        {
            returnToOriginalRotation = false;
            StartCoroutine("ReturnToOriginalRotation");
        }
    }

    public void StartFrontTilt()
    {
        StartCoroutine("FrontTilt");
    }
    public void StartBackTilt()
    {
        StartCoroutine("BackTilt");
    }
    public void StartLeftTilt()
    {
        StartCoroutine("LeftTilt");
    }
    public void StartRightTilt()
    {
        StartCoroutine("RightTilt");
    }
    public void StopTilts()
    {
        StartCoroutine("ReturnToOriginalRotation");
    }

    /// <summary>
    /// Counts x down from 360, which is the same as 0, one degree per frame, so the tilt lasts a
    /// number of frames rather than seconds: a backTiltDegrees of 15 ends at 345 after 15 frames. Y
    /// and Z come from a snapshot taken when the tilt starts.
    /// </summary>
    IEnumerator BackTilt()
    {
        int counter = 360;
        backTilt = true;
        frontTilt = false;
        Vector3 vehicleEulerAngles = helicopterTransform.eulerAngles;
        while (true)
        {
            helicopterTransform.eulerAngles = new Vector3(counter, vehicleEulerAngles.y, vehicleEulerAngles.z);
            if (counter <= (360 - backTiltDegrees))
            {
                StopCoroutine("BackTilt");
            }
            else { counter--; }
            yield return new WaitForEndOfFrame();

        }
    }

    /// <summary>
    /// Counts x up from 0; the int counter is compared to a float, so a limit of 10.5 stops at 11.
    /// </summary>
    IEnumerator FrontTilt()
    {
        int counter = 0;
        frontTilt = true;
        backTilt = false;
        while (true)
        {
            helicopterTransform.eulerAngles = new Vector3(counter, helicopterTransform.eulerAngles.y, helicopterTransform.eulerAngles.z);
            if (counter >= frontTiltDegrees)
            {
                StopCoroutine("FrontTilt");
            }
            else { counter++; }
            yield return new WaitForEndOfFrame();

        }
    }

    /// <summary>
    /// Rolls z up from 0 to sidesTiltDegrees; RightTilt mirrors this by counting down from 360.
    /// </summary>
    IEnumerator LeftTilt()
    {
        int counter = 0;
        leftTilt = true;
        rightTilt = false;
        while (true)
        {
            helicopterTransform.eulerAngles = new Vector3(helicopterTransform.eulerAngles.x, helicopterTransform.eulerAngles.y, counter);
            if (counter >= sidesTiltDegrees)
            {
                StopCoroutine("LeftTilt");
            }
            else { counter++; }
            yield return new WaitForEndOfFrame();

        }
    }

    IEnumerator RightTilt()
    {
        int counter = 360;
        rightTilt = true;
        leftTilt = false;
        while (true)
        {
            helicopterTransform.eulerAngles = new Vector3(helicopterTransform.eulerAngles.x, helicopterTransform.eulerAngles.y, counter);
            if (counter <= (360 - sidesTiltDegrees))
            {
                StopCoroutine("RightTilt");
            }
            else { counter--; }
            yield return new WaitForEndOfFrame();

        }
    }

    /// <summary>
    /// Each frame moves x and z one degree back toward 0, in the direction chosen by the flags: 345
    /// after a back tilt climbs to 360, which reads back as 0 and ends. An axis with no flag set,
    /// or at 1° or less, snaps to 0. When both axes are level, all flags clear.
    /// </summary>
    IEnumerator ReturnToOriginalRotation()
    {
        bool stopX = false;
        bool stopY = false;
        bool stopZ = false;
        while (true)
        {
            Vector3 currentAngles = helicopterTransform.eulerAngles;
            if ((currentAngles.x > 1) && frontTilt)
            {
                currentAngles.x--;
            }
            else if ((currentAngles.x > 1) && backTilt)
            {
                currentAngles.x++;
            }
            else { stopX = true;
                currentAngles.x = 0;
            }

            if ((currentAngles.z > 1) && leftTilt)
            {
                currentAngles.z--;
            }
            else if ((currentAngles.z > 1) && rightTilt)
            {
                currentAngles.z++;
            }
            else { stopZ = true;
                currentAngles.z = 0;
            }
            helicopterTransform.eulerAngles = currentAngles;
            if (stopX && stopZ)
            {
                frontTilt = false;
                backTilt = false;
                leftTilt = false;
                rightTilt = false;
                StopCoroutine("ReturnToOriginalRotation");
            } 
          
            yield return new WaitForEndOfFrame();

        }
    }

    /// <summary>
    /// Read by FlyingObjectAttack, which subtracts the body's pitch from the turret angle.
    /// </summary>
    public float GetFrontTiltDegrees()
    {
        return frontTiltDegrees;
    }
}
