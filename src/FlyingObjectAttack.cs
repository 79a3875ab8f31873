/*
 * Provides sight checks, aiming and shooting for the helicopter's turret, taking bullets from a
 * BulletPooling component on the same object. IsInSight and AimToPlayer turn the turret and
 * raycast toward the player, returning true only when the first collider hit on layerMask is
 * tagged Player. Shoot aims the spawn point at a randomly offset point near the player,
 * ShootForEight fires along a fixed turret pitch, and each places and activates one pooled bullet.
 * Fire and bullet rates are only exposed through getters.
 */
using UnityEngine;

public class FlyingObjectAttack : MonoBehaviour
{
    /// <summary>
    /// Also the ray length of IsInSight; drawn as a yellow gizmo sphere.
    /// </summary>
    [SerializeField]
    [Tooltip("Maximum value in m for listening the player and start chasing him")]
    [Header("Hearing trigger values")]
    private float listenerRange;
    /// <summary>
    /// Ray length of AimToPlayer; drawn as a red gizmo sphere.
    /// </summary>
    [SerializeField]
    [Tooltip("Maximum value in m for start attacking the player")]
    private float attackRange;
    [Tooltip("When the player walks towards the helicopter, this distance indicates when the helicopter should start searching him (so the player can't hide below without beign noticed)")]
    [SerializeField]
    private float rangeToSearch;
    [Header("Shooting elements")]
    [Tooltip("Transform from the turret gun game object")]
    [SerializeField]
    private Transform turrenGunTransform;

    [SerializeField]
    [Tooltip("Transform from the empty game object that shows where to instantiate the bullets")]
    private Transform bulletInstantiationTransform;
    /// <summary>
    /// Added to the player's y to get the aim height in AimToPlayer.
    /// </summary>
    [SerializeField]
    private float heightOffset;
    [Tooltip("Layer mask that indicates which layer should be taken into account for the raycasts")]
    [SerializeField]
    private LayerMask layerMask;
    /// <summary>
    /// Bounds, in local degrees, for the turret pitch computed in AimToPlayer.
    /// </summary>
    [Tooltip("The minimum rotation value (in degrees) that the turret can rotate while aiming the player")]
    [SerializeField]
    private float minmumTurretRotation;
    [SerializeField]
    [Tooltip("The maximum rotation value (in degrees) that the turret can rotate while aiming the player")]
    private float maximumTurretRotation;
    [Tooltip("The number of bullets per each time the helicopter shoots towards the player")]
    [Header("Normal attack")]
    [SerializeField]
    private float numberOfBulletsPerFire;
    [Tooltip("Time between shoots.")]
    [SerializeField]
    private float fireRate;
    [SerializeField]
    [Tooltip("Time between bullets")]
    private float bulletRate;
    /// <summary>
    /// Converted in Shoot to a miss distance that grows with range.
    /// </summary>
    [Tooltip("The inaccuracy degree value that the helicopter can get to fail while shooting directly the player")]
    [SerializeField]
    private float inaccuracyDegree;
    /// <summary>
    /// Moved to the aim point on each shot so the bullet spawn point can look at it.
    /// </summary>
    [SerializeField]
    [Tooltip("The transform component from an empty game object that works as an auxiliar for the inaccuracy degrees")]
    private Transform ghostObject;

    [Header("Eight movement attack")]
    [SerializeField]
    [Tooltip("The number of bullets per each time the helicopter shoots towards the player (it should be higher than the normal attack)")]
    private float numberOfBulletsPerFireForEight;
    [SerializeField]
    [Tooltip("Time between shoots.")]
    private float fireRateForEight;
    [SerializeField]
    [Tooltip("Time between bullets (can be lower than normal attack)")]
    private float bulletRateForEight;
    /// <summary>
    /// Fixed local pitch given to the turret in ShootForEight, which does not aim at the player.
    /// </summary>
    [SerializeField]
    [Tooltip("The angle value (in degrees) to move the turret manually and aim to a certain direction")]
    private float turretAngles;

    private RaycastHit hit;
    private FlyingObjectAnimations flyingObjectAnimations;
    private float frontTiltDegrees;
    private BulletPooling bulletPooling;
    [Header("For testing only")]
    private bool startAiming;
    private bool startShooting;

    private void Start()
    {
        flyingObjectAnimations = GetComponent<FlyingObjectAnimations>();
        bulletPooling = GetComponent<BulletPooling>();
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, listenerRange);
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, attackRange);
    }

    /// <summary>
    /// The ray direction is the turret's current forward turned at most 10·deltaTime radians toward
    /// the player, computed before LookAt snaps the turret. Returns true only when the first hit on
    /// layerMask within listenerRange is tagged Player, so any other collider in between blocks
    /// sight.
    /// </summary>
    public bool IsInSight(Vector3 playerPosition)
    {
        Vector3 _direction = playerPosition - turrenGunTransform.position;
        Vector3 newDirection = Vector3. RotateTowards(turrenGunTransform.forward, _direction, 10 * Time.deltaTime, 0.5f);
        turrenGunTransform.LookAt(playerPosition);
        Debug.DrawRay(turrenGunTransform.transform.position, newDirection * listenerRange, Color.red);
        if (Physics.Raycast(turrenGunTransform.transform.position, newDirection, out hit, listenerRange, layerMask))
        {
            if (hit.collider.CompareTag("Player"))
            {
                return true;
            }
            else { return false; }
        }
        else return false;
    }

    /// <summary>
    /// Pitch is atan(height difference / straight-line distance) in degrees: 10 m above the aim
    /// point and 40 m away gives about 14°. The front tilt angle is subtracted before clamping, and
    /// the hit test then works like IsInSight but over attackRange.
    /// </summary>
    public bool AimToPlayer(Vector3 playerPosition)
    {
        float heightOffsetDistance = (transform.position.y) - (playerPosition.y + heightOffset);
        float distanceTowards = Vector3.Distance(transform.position, playerPosition);
        float rotationAmount = Mathf.Atan(heightOffsetDistance / distanceTowards);
        float degreeAngle = 180 * rotationAmount / Mathf.PI;


        frontTiltDegrees = flyingObjectAnimations.GetFrontTiltDegrees();
        float angleToMove = degreeAngle - frontTiltDegrees;
        angleToMove = Mathf.Clamp(angleToMove, minmumTurretRotation, maximumTurretRotation);
        turrenGunTransform.localEulerAngles = new Vector3(angleToMove, turrenGunTransform.localRotation.y, turrenGunTransform.localRotation.z);

        Vector3 _direction = playerPosition - turrenGunTransform.position;

        Debug.DrawRay(turrenGunTransform.position, _direction * attackRange, Color.magenta);
        if (Physics.Raycast(turrenGunTransform.position, _direction, out hit, attackRange, layerMask))
        {
            Debug.Log("RAYCAST TAG: " + hit.collider.tag);
            if (hit.collider.CompareTag("Player"))
            {
                return true;
            }
            else { return false; }
        }
        else return false;
    }

    public void Shoot(Vector3 playerPosition)
    {
        float _distanceTowards = Vector3.Distance(playerPosition, transform.position);
        // Miss distance is range·tan(inaccuracy): 30 m and 5° give about 2.6 m.
        float _angle = inaccuracyDegree * Mathf.PI / 180;
        float newDistance = _distanceTowards * Mathf.Tan(_angle);
        Vector3 newPosition = playerPosition;
        // The int overload of Random.Range excludes its upper bound, so world x and y each get −d,
        // 0 or +d, giving nine aim points, one of them dead centre.
        Vector3 randomPosition = new Vector3(newDistance * Random.Range(-1, 2), newDistance * Random.Range(-1, 2), 0);
        newPosition += randomPosition;
        // The ghost faces the helicopter and the spawn point faces the ghost; the bullet then
        // copies the spawn point's pose.
        ghostObject.position = newPosition;
        ghostObject.LookAt(transform);
        bulletInstantiationTransform.LookAt(ghostObject);

       
        Vector3 _newDirection = newPosition - bulletInstantiationTransform.position;
        Debug.DrawRay(bulletInstantiationTransform.position, _newDirection * attackRange, Color.yellow);
       
        GameObject bullet = bulletPooling.GetBullet(); 
        // A null bullet from the pool means no shot on this call.
        if (bullet != null)
        {
            bullet.transform.position = bulletInstantiationTransform.position;
            bullet.transform.rotation = bulletInstantiationTransform.rotation;
            bullet.SetActive(true);
        }
      
    }

    /// <summary>
    /// Fires straight along the spawn point's forward after setting the turret pitch, so aiming
    /// comes only from the helicopter's pose on the figure-eight.
    /// </summary>
    public void ShootForEight()
    {
        turrenGunTransform.localEulerAngles = new Vector3(turretAngles, turrenGunTransform.rotation.y, turrenGunTransform.rotation.z);

        Debug.DrawRay(bulletInstantiationTransform.position, bulletInstantiationTransform.forward * attackRange, Color.yellow);
        GameObject bullet = bulletPooling.GetBullet();
        if (bullet != null)
        {
            bullet.transform.position = bulletInstantiationTransform.position;
            bullet.transform.rotation = bulletInstantiationTransform.rotation;
            bullet.SetActive(true);
        }
    }

    /// <summary>
    /// Tuning values are only exposed here; nothing in this class schedules shots.
    /// </summary>
    public float GetListenerRange()
    {
        return listenerRange;
    }

    public float GetAttackRange()
    {
        return attackRange;
    }

    public float GetNumberOfBulletsPerFire()
    {
        return numberOfBulletsPerFire;
    }

    public float GetRangeToSearch()
    {
        return rangeToSearch;
    }

    public float GetFireRate()
    {
        return fireRate;
    }

    public float GetBulletRate()
    {
        return bulletRate;
    }

    public float GetNumberOfBulletsPerFireEight()
    {
        return numberOfBulletsPerFireForEight;
    }

    public float GetFireRateForEight()
    {
        return fireRateForEight;
    }

    public float GetBulletRateForEight()
    {
        return bulletRateForEight;
    }
}
