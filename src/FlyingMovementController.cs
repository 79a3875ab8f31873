/*
 * Moves a flying enemy each frame by checking a set of boolean flags in Update, so that take-off,
 * patrol, obstacle climbing, chase, search and attack each run while their flag is set. Patrol and
 * search alternate between turning in place toward the current waypoint and flying straight until
 * it is within reach, then advance with wrap-around. The public Start*State methods and
 * StopEverything switch the flags, and TakeOff reports readiness through
 * FlyingObjectStatesController once cruise height is reached. Tilts on FlyingObjectAnimations
 * start and level at phase changes, and the figure-eight attack raises a shoot permission on the
 * states controller.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FlyingMovementController : MonoBehaviour
{
    /// <summary>
    /// Phases of the obstacle climb in AvoidObstacles: watch ahead, climb while the forward ray
    /// still hits, fly on while watching ahead and below, then wait until nothing is below before
    /// descending to cruise height.
    /// </summary>
    private enum AvoidingState
    {
        startChecking,
        foundObstacle,
        passingObstacle,
        aboveObject
    }

    private enum AttackState
    {
        down,
        straight,
        up
    };
    /// <summary>
    /// takeOffSpeed is also the climb rate of FlyUp when rising over an obstacle.
    /// </summary>
    [Header("Helicopter properties")]
    [Tooltip("The speed for taking off in m/s")]
    [SerializeField] private float takeOffSpeed;
    /// <summary>
    /// Added to the spawn height, and TakeOff stops at that sum: spawn y 2 and limit 20 give a
    /// cruise height of 22.
    /// </summary>
    [Tooltip("The flying height limit in m")]
    [SerializeField] private float takeOffDistanceLimit;
    /// <summary>
    /// Also the descent rate of FlyDown when returning to cruise height after an obstacle.
    /// </summary>
    [Tooltip("The speed for landing in m/s")]
    [SerializeField] private float landingSpeed;
    [Tooltip("The speed for flying in m/s")]
    [SerializeField] private float movementSpeed;
    /// <summary>
    /// Used as a Slerp fraction per second, not a fixed angular rate: each frame closes deltaTime ×
    /// rotationSpeed of the remaining angle, so a value of 2 at 60 fps closes about 3.3% per frame
    /// and turns slow down as they finish.
    /// </summary>
    [Tooltip("The speed for rotating while flying in m/s")]
    [SerializeField] private float rotationSpeed;

    [Header("Waypoints")]

    [Tooltip("Empty game objects in the scene for creating the flight path")]
    [SerializeField] private List<GameObject> waypointsList;
    /// <summary>
    /// Their local offsets are recorded in Start. During a search they are moved under
    /// searchingWaypointsParent with their world positions kept, so the pattern stays fixed in the
    /// world while the helicopter flies through it.
    /// </summary>
    [Tooltip("Empty game objects in the scene as children from the helicopter for creating the searching path")]
    [SerializeField] private List<GameObject> searchingWaypointsList;
    [Tooltip("Empty game object that will be used as an auxiliar parent for the searching waypoints when the helicopter enters in searching mode")]
    [SerializeField] private Transform searchingWaypointsParent;
    /// <summary>
    /// Local positions of the search waypoints, with the same indices as searchingWaypointsList,
    /// used to restore them under the helicopter.
    /// </summary>
    private Vector3[] searchingWaypointsPositionsArray;
    [Header("Avoiding objects")]
    [Tooltip("Empty game object in the edge of the helicopter, this will create the ray for detecting objects")]
    [SerializeField] private Transform pointToStartDetection;
    /// <summary>
    /// Length of the forward and downward rays in AvoidObstacles; the passing state looks 10 m
    /// further ahead.
    /// </summary>
    [Tooltip("How far do we want for start checking the objects")]
    [SerializeField] private float rangeToDetect;
    [Tooltip("Layers for detect with raycast")]
    [SerializeField] private LayerMask obstaclesLayerMask;
    [Header("Player target")]
    [Tooltip("The FPS Player transform component")]
    [SerializeField] private Transform playerTransform;
    [Tooltip("Empty game object, child of the helicopter that is used for creating the rotation while turning left/right")]
    [SerializeField] private Transform followObject;
    /// <summary>
    /// Point on the figure-eight that sits offsetFollow ahead in t; the helicopter looks at it so
    /// it faces along the path.
    /// </summary>
    private Vector3 followObjectPosition = Vector3.zero;
    /// <summary>
    /// Lower bound of the sin(t)·cos(t) window that raises one shot permission. The upper bound is
    /// set to 0.5 in Start, which is the largest value sin(t)·cos(t) = sin(2t)/2 can take.
    /// </summary>
    [Tooltip("When the helicopter is going to start shooting while flying in eight movement (normaly the values are between 0.25 and 0.5")]
    [SerializeField] private float minorXValueForShoot;
    private float maximumXValueForShoot;
    //Eight movement
    [Header("Eight movement")]
    [Tooltip("Size of the movement, the greater number, the bigger curve and larger flying movement for the helicopter")]
    [SerializeField] private float size = 10;
    /// <summary>
    /// size scales the figure-eight: the x offset is size·sin(t)·cos(t), within ±size/2, and the z
    /// offset is size·sin(t), within ±size, so size 10 spans 10 m by 20 m around the player.
    /// eightMovementSpeed advances t in radians per second, and one loop is 2π, about 6.3 s at 1.
    /// </summary>
    [Tooltip("The movement speed for the helicopter, is different from the global movement speed")]
    [SerializeField] private float eightMovementSpeed = 1;
    /// <summary>
    /// How far ahead in t, in radians, the look target sits.
    /// </summary>
    [SerializeField] private float offsetFollow = 1;
    /// <summary>
    /// Overwritten from the current y before each use, so the figure-eight is flown at whatever
    /// altitude the attack starts at.
    /// </summary>
    private float height = 20f;
    private bool rotateTowardsPlayer = true;
    private Transform _transform;
    private Vector3 eightPosition = Vector3.zero;
    /// <summary>
    /// Figure-eight parameter. It is not reset between attacks, so a new attack resumes the loop
    /// where the last one stopped.
    /// </summary>
    private float t;
    private FlyingObjectAnimations flyingObjectAnimations;
    /// <summary>
    /// Spawn position; its y is the floor for Landing and the base for the take-off limit.
    /// </summary>
    private Vector3 originalPosition;
    /// <summary>
    /// Position at the end of take-off; FlyDown returns to its y after an obstacle.
    /// </summary>
    private Vector3 flyingPosition;
    /// <summary>
    /// Index into waypointsList of the waypoint being approached; it wraps to 0 after the last one.
    /// </summary>
    private int waypointCounter;
    private int searchingWaypointCounter;

    /// <summary>
    /// Starts true so that take-off begins on the first Update.
    /// </summary>
    private bool startTakingOff = true;
    private bool startLanding;
    private bool startMoving;
    private bool startRotatingToPoint;

    private bool startCheckingObstacles;
    private AvoidingState avoidingState;
    private RaycastHit hit;
    /// <summary>
    /// Arrival radius for waypoints, compared squared to avoid a square root: 10 m means a squared
    /// distance of 100 or less.
    /// </summary>
    private float distanceToWaypoint = 10f;
    private FlyingObjectStatesController flyingObjectStatesController;
    private float originalDistanceTowardsPlayer;

    private bool startChasingPlayer;
    private bool startSearching;
    private bool startRotatingToSearchPoint;
    private bool setParent;

    /// <summary>
    /// firstMovementToEight keeps the attack in its approach phase, and getFirstPositionToEight
    /// makes the approach point be computed once. StartAttackState sets both, so each attack starts
    /// with a fresh approach.
    /// </summary>
    private bool firstMovementToEight = true;
    private bool startEightMovement;
    private bool getFirstPositionToEight = true;
    private Vector3 firstPositionToEight;

    private bool startAttacking;
    private int attackType;
    /// <summary>
    /// One-shot latch for the figure-eight: it is cleared when a shot window is hit and set again
    /// only through SetCanShoot.
    /// </summary>
    private bool canShoot = true;

    /// <summary>
    /// Previous frame's sin(t)·cos(t), so a shot is raised only while the value is rising.
    /// </summary>
    private float xValue;

    /// <summary>
    /// Local offsets must be read here, before any reparenting moves the search waypoints. Both
    /// GetComponent calls expect the companion components on the same GameObject.
    /// </summary>
    void Start()
    {
        originalPosition = transform.position;
        flyingObjectAnimations = GetComponent<FlyingObjectAnimations>();
        flyingObjectStatesController = GetComponent<FlyingObjectStatesController>();

        searchingWaypointsPositionsArray = new Vector3[searchingWaypointsList.Count];

        for (int i = 0; i < searchingWaypointsPositionsArray.Length; i++)
        {
            searchingWaypointsPositionsArray[i] = searchingWaypointsList[i].transform.localPosition;
        }
        xValue = 0;
        maximumXValueForShoot = 0.5f;
    }

    /// <summary>
    /// Flags are checked in a fixed order every frame, and several may be true at once; for
    /// instance, obstacle checking runs alongside patrol movement. The take-off, landing and
    /// reparenting flags are cleared before acting, so each fires once.
    /// </summary>
    private void Update()
    {
        if (startTakingOff)
        {
            startTakingOff = false;
            StartCoroutine("TakeOff");
        }

        if (startLanding)
        {
            startLanding = false;
            StartCoroutine("Landing");
        }

        if (startMoving)
        {
            MoveTowardsWaypoint();
        }

        if (startRotatingToPoint)
        {
            RotateToPoint(waypointsList[waypointCounter].transform.position,false,false);
        }

        if (startCheckingObstacles)
        {
            AvoidObstacles();
        }

        if (startChasingPlayer)
        {
            ChasePlayer();
        }

        if (startSearching)
        {
            SearchPlayer();
        }

        if (startRotatingToSearchPoint)
        {
            RotateToPoint(searchingWaypointsList[searchingWaypointCounter].transform.position,false,true);
        }

        if (setParent)
        {
            setParent = false;
            SetParentToSearchingWaypoints();
        }

        if (startEightMovement)
        {
            EightMovement();
        }

        if (startAttacking)
        {
            StartAttacking();
        }
    }

    /// <summary>
    /// Leaves startMoving as it is and resumes patrol by turning toward the current waypoint;
    /// RotateToPoint turns movement back on when the turn is done.
    /// </summary>
    public void StartFlightState()
    {
        startRotatingToPoint = true;
        startChasingPlayer = false;
        startRotatingToSearchPoint = false;
        startSearching = false;
        startAttacking = false;
    }

    /// <summary>
    /// ChasePlayer both moves and steers, so patrol movement and turning are switched off.
    /// </summary>
    public void StartChaseState()
    {
        startMoving = false;
        startRotatingToPoint = false;
        startChasingPlayer = true;
        startRotatingToSearchPoint = false;
        startSearching = false;
        startAttacking = false;
    }

    /// <summary>
    /// attackType 0 turns in place to face the player horizontally and 1 flies the figure-eight;
    /// StartAttacking does nothing for other values.
    /// </summary>
    public void StartAttackState(int attackType)
    {
        startMoving = false;
        startRotatingToPoint = false;
        startChasingPlayer = false;
        startRotatingToSearchPoint = false;
        startSearching = false;
        this.attackType = attackType;
        startAttacking = true;
        flyingObjectAnimations.StartFrontTilt();
        getFirstPositionToEight = true;
        firstMovementToEight = true;
    }

    /// <summary>
    /// Turns toward the current search waypoint first; when that turn finishes, RotateToPoint
    /// switches on SearchPlayer.
    /// </summary>
    public void StartSearchState()
    {
        startMoving = false;
        startRotatingToPoint = false;
        startRotatingToSearchPoint = true;
        startAttacking = false;
    }

    /// <summary>
    /// Also stops an obstacle climb in progress and puts the search waypoints back under the
    /// helicopter at their recorded offsets.
    /// </summary>
    public void StopEverything()
    {
        startMoving = false;
        startRotatingToPoint = false;
        startCheckingObstacles = false;
        startChasingPlayer = false;
        startRotatingToSearchPoint = false;
        startSearching = false;
        startAttacking = false;
        StopCoroutine("FlyUp");
        SetSearchingWaypointsToOriginalParent();
    }

    /// <summary>
    /// Climbs along the object's own up axis (Translate defaults to local space) with a back tilt
    /// until it reaches the spawn height plus the limit; a limit of 20 at 5 m/s takes about 4 s. It
    /// then records the cruise position, levels the model, enables obstacle checking and reports
    /// the start state.
    /// </summary>
    IEnumerator TakeOff()
    {
        flyingObjectAnimations.StartBackTilt();
        while (true)
        {
            transform.Translate(Vector3.up * takeOffSpeed * Time.deltaTime);
            yield return new WaitForEndOfFrame();
            if ((transform.position.y) >= (originalPosition.y + takeOffDistanceLimit))
            {
                flyingPosition = transform.position;
                flyingObjectAnimations.StopTilts();
                // Stopping by name affects only coroutines started with the string overload, which
                // is how Update starts this one.
                StopCoroutine("TakeOff");
                startCheckingObstacles = true;
                flyingObjectStatesController.SetStartState(true);
            }
        }
    }

    /// <summary>
    /// Descends at landingSpeed until y reaches the spawn height.
    /// </summary>
    IEnumerator Landing()
    {

        while (true)
        {
            transform.Translate(Vector3.down * landingSpeed * Time.deltaTime);
            yield return new WaitForEndOfFrame();
            if (transform.position.y <= (originalPosition.y))
            {
                StopCoroutine("Landing");
            }

        }
    }

    /// <summary>
    /// Has no end condition; it runs until AvoidObstacles or StopEverything stops it by name.
    /// </summary>
    IEnumerator FlyUp()
    {
        while (true)
        {
            transform.Translate(Vector3.up * takeOffSpeed * Time.deltaTime);
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Descends back to the cruise height recorded at the end of take-off.
    /// </summary>
    IEnumerator FlyDown()
    {
        while (true)
        {
            transform.Translate(Vector3.down * landingSpeed * Time.deltaTime);
            yield return new WaitForEndOfFrame();
            if (transform.position.y <= (flyingPosition.y))
            {
                StopCoroutine("FlyDown");
            }
        }
    }

    /// <summary>
    /// Flies straight along the current facing without steering, since RotateToPoint has already
    /// aimed it. On arrival the index advances (with three waypoints: 0, 1, 2, 0), and control
    /// passes back to turning, now toward the next waypoint.
    /// </summary>
    private void MoveTowardsWaypoint()
    {
        transform.Translate(Vector3.forward * movementSpeed * Time.deltaTime);

        if (Vector3.SqrMagnitude(waypointsList[waypointCounter].transform.position - transform.position) <= (distanceToWaypoint * distanceToWaypoint))
        {
            if (waypointCounter < (waypointsList.Count - 1))
            {
                waypointCounter++;
            }
            else { waypointCounter = 0; }
            flyingObjectAnimations.StopTilts();
            startMoving = false;
            startRotatingToPoint = true;
        }
    }

    /// <summary>
    /// When chasing, the target's height is ignored so that only yaw changes. The turn is finished
    /// once it is within 0.5°: patrol then resumes forward movement, chase leaves startMoving off
    /// because ChasePlayer moves itself, and search hands over to SearchPlayer. In each case the
    /// front tilt restarts.
    /// </summary>
    private void RotateToPoint(Vector3 pointPosition, bool chasing, bool searching)
    {
        var _direction = pointPosition - transform.position;
        if (chasing)
        {
            _direction.y = 0;
        }
        var _rotation = Quaternion.LookRotation(_direction);
        transform.rotation = Quaternion.Slerp(transform.rotation, _rotation, Time.deltaTime * rotationSpeed);

        float angle = Quaternion.Angle(transform.rotation, _rotation);
        if (angle < 0.5)
        {
            if (!searching)
            {
                startRotatingToPoint = false;
                startMoving = !chasing;
            }
            else
            {
                startRotatingToSearchPoint = false;
                startMoving = false;
                startSearching = true;
            }
          
            flyingObjectAnimations.StartFrontTilt();
        }
    }

    /// <summary>
    /// Runs alongside patrol and overrides its movement: a hit ahead pauses forward flight and
    /// starts FlyUp, and once the forward ray is clear the climb stops and forward flight resumes.
    /// </summary>
    private void AvoidObstacles()
    {
        // Draws the forward and downward rays in the Scene view for tuning.
        Debug.DrawRay(pointToStartDetection.position, pointToStartDetection.transform.forward * rangeToDetect, Color.blue);
        Debug.DrawRay(pointToStartDetection.position, -pointToStartDetection.transform.up * rangeToDetect, Color.blue);

        switch (avoidingState)
        {
            //COMPROBAR SI DELANTE HAY UN OBJETO
            case AvoidingState.startChecking:
                if (Physics.Raycast(pointToStartDetection.position, pointToStartDetection.transform.forward, out hit, rangeToDetect, obstaclesLayerMask))
                {
                    startMoving = false;
                    avoidingState = AvoidingState.foundObstacle;
                    StartCoroutine("FlyUp");
                }
                break;
            //SUBIR HASTA QUE DEJE DE ENCONTRAR EL OBJETO
            case AvoidingState.foundObstacle:
                if (!Physics.Raycast(pointToStartDetection.position, pointToStartDetection.transform.forward, out hit, rangeToDetect, obstaclesLayerMask))
                {
                    StopCoroutine("FlyUp");
                    avoidingState = AvoidingState.passingObstacle;
                    startMoving = true;
                }
                break;

            case AvoidingState.passingObstacle:
                //CAMBIA EL ESTADO A EMPEZAR A COMPROBAR
                if (Physics.Raycast(pointToStartDetection.position, pointToStartDetection.transform.forward, out hit, rangeToDetect + 10, obstaclesLayerMask))
                {
                    avoidingState = AvoidingState.startChecking;

                }
                //COMPRUEBA SI EL HELICOPTERO ESTA SOBRE EL OBJETO
                else if (Physics.Raycast(pointToStartDetection.position, -pointToStartDetection.transform.up, out hit, rangeToDetect, obstaclesLayerMask))
                {
                    avoidingState = AvoidingState.aboveObject;
                }

                break;
            case AvoidingState.aboveObject:

                Debug.Log("ABove object");
                //NO DETECTA QUE ESTA SOBRE EL OBJETO -> BAJA HASTA LA ANTERIOR ALTURA
                if (!Physics.Raycast(pointToStartDetection.position, -pointToStartDetection.transform.up, out hit, rangeToDetect, obstaclesLayerMask))
                {
                    StartCoroutine("FlyDown");
                    avoidingState = AvoidingState.startChecking;
                }
                break;
        }
    }

    /// <summary>
    /// Translates and turns in the same frame, so the chase traces a curve toward the player rather
    /// than a turn in place.
    /// </summary>
    private void ChasePlayer()
    {
        transform.Translate(Vector3.forward * movementSpeed * Time.deltaTime);
        RotateToPoint(playerTransform.position, true, false);

    }

    /// <summary>
    /// While the search waypoints are still children of the helicopter they would move with it, so
    /// the first frame only detaches them. After that the loop matches patrol: arrival, wrap-around
    /// and a hand-over to turning toward the next search waypoint.
    /// </summary>
    private void SearchPlayer()
    {
        if (searchingWaypointsList[0].transform.parent != this.transform)
        {
            transform.Translate(Vector3.forward * movementSpeed * Time.deltaTime);
            if (Vector3.SqrMagnitude(searchingWaypointsList[searchingWaypointCounter].transform.position - transform.position) <= (distanceToWaypoint * distanceToWaypoint))
            {
                if (searchingWaypointCounter < (searchingWaypointsList.Count - 1))
                {
                    searchingWaypointCounter++;
                }
                else { searchingWaypointCounter = 0; }
                flyingObjectAnimations.StopTilts();
                startMoving = false;
                startRotatingToSearchPoint = true;
            }
        }
        else
        {
            SetParentToSearchingWaypoints();
        }
    }

    public Transform GetPlayer()
    {
        return playerTransform;
    }

    /// <summary>
    /// worldPositionStays set to true keeps each waypoint where it is in the world.
    /// </summary>
    public void SetParentToSearchingWaypoints()
    {
        Debug.Log("PARENTS");
        for (int i = 0; i < searchingWaypointsList.Count; i++)
        {
            searchingWaypointsList[i].transform.SetParent(searchingWaypointsParent, true);
        }
    }

    /// <summary>
    /// Resetting the local offsets recentres the search pattern on the helicopter's current
    /// position for the next search.
    /// </summary>
    public void SetSearchingWaypointsToOriginalParent()
    {
        for (int i = 0; i < searchingWaypointsList.Count; i++)
        {
            searchingWaypointsList[i].transform.parent = this.transform;
            searchingWaypointsList[i].transform.localPosition = searchingWaypointsPositionsArray[i];
        }
    }

    /// <summary>
    /// Case 0 only yaws toward the player without moving; case 1 computes the approach point once
    /// per attack and then flies the figure-eight.
    /// </summary>
    private void StartAttacking()
    {
        switch (attackType)
        {
            case 0:
                Vector3 _direction = playerTransform.position - transform.position;
                _direction.y = 0;
                Quaternion quat = Quaternion.LookRotation(_direction);
                transform.rotation = Quaternion.Slerp(transform.rotation, quat, Time.deltaTime * rotationSpeed);
                break;
            case 1:
                if (getFirstPositionToEight)
                {
                    getFirstPositionToEight = false;
                    GetFirstPositionToEight();
                }
                EightMovement();
                break;
        }

    }

    /// <summary>
    /// Uses the curve formula at the current t and altitude, so the approach ends where the loop
    /// resumes. At t = 0 both offsets are 0, which puts the point directly on the player's x and z,
    /// the crossing of the eight.
    /// </summary>
    void GetFirstPositionToEight()
    {
        height = transform.position.y;
        firstPositionToEight = new Vector3(Mathf.Sin(t) * Mathf.Cos(t) * size + playerTransform.position.x, height, Mathf.Sin(t) * size + playerTransform.position.z);
    }

    /// <summary>
    /// The position is set directly each frame rather than translated, so speed along the curve
    /// depends on size and eightMovementSpeed, not movementSpeed.
    /// </summary>
    private void EightMovement()
    {
        height = transform.position.y;
        if (firstMovementToEight)
        {
            FirstMovementToEight();
        }
        else
        {
            t += eightMovementSpeed * Time.deltaTime;
            followObjectPosition = new Vector3
                   (
                   Mathf.Sin(t + offsetFollow) * Mathf.Cos(t + offsetFollow) * size + playerTransform.position.x,
                   height,
                   Mathf.Sin(t + offsetFollow) * size + playerTransform.position.z
                   );
            followObject.position = followObjectPosition;
            eightPosition = new Vector3
                (
                 Mathf.Sin(t) * Mathf.Cos(t) * size + playerTransform.position.x,
                 height,
                 Mathf.Sin(t) * size + playerTransform.position.z);
            //DETECTAR CUANDO SE JUNTAN
            float lastXValue = xValue;
            xValue = Mathf.Sin(t) * Mathf.Cos(t);
            // Raises one shot as sin(t)·cos(t) rises through the window: with minorXValueForShoot
            // at 0.25 this happens while 2t is between π/6 and π/2, that is, t between about 0.26
            // and 0.79 rad in each cycle.
            if (xValue > minorXValueForShoot && xValue < maximumXValueForShoot && lastXValue < xValue && canShoot)
            {
                canShoot = false;
                flyingObjectStatesController.canShoot = true;
            }
            // Sets the position first and then looks at the point ahead, so the facing follows the
            // path direction.
            transform.position = eightPosition;
            transform.LookAt(followObject);
        }

    }

    /// <summary>
    /// Steers straight at the approach point at movementSpeed. Within 5 m the loop takes over, and
    /// the remaining gap is closed in one frame by the direct position set.
    /// </summary>
    private void FirstMovementToEight()
    {
        transform.LookAt(firstPositionToEight);
        transform.Translate(Vector3.forward * movementSpeed * Time.deltaTime);
        if (Vector3.Distance(transform.position, firstPositionToEight) <= 5)
        {
            firstMovementToEight = false;
        }
    }

    /// <summary>
    /// The only way canShoot becomes true again after a shot window has fired.
    /// </summary>
    public void SetCanShoot(bool value)
    {
        canShoot = value;
    }

}
